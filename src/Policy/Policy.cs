/*
 * Parses a JSON policy document into an ordered list of policy items and selects the first item
 * that applies. FromBytes reads the same bytes twice. DataContractJsonSerializer builds the typed
 * items, and a loose dynamic parse supplies each item's "filter" object by position. It then
 * appends the catch-all item. Apply asks each item in list order to apply itself and stops at the
 * first success. ToString writes the list back to JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration.DebugFlags;
using log4net;
using System.Text;

namespace Belrabex.Utilities.Policy
{
	[DataContract]
    public class Policy
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (Policy));
		
		[DataMember(Name = "policies", IsRequired = true)]
		public List<PolicyItem> Policies;

		public Policy()
		{
			Policies = new List<PolicyItem>();
		}

		public static Policy FromBytes(byte[] policy, IBlackBoard blackBoard = null)
		{
            DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.DumpPolicy, () =>
            {
                Log.DebugFormat("Dump of policy: {0}", Encoding.UTF8.GetString(policy));
            });

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            dynamic deserialized = serializer.Deserialize<object>(Encoding.UTF8.GetString(policy));
            dynamic ps = deserialized["policies"];
            var jsonSerializer = new DataContractJsonSerializer(typeof(Policy));
		    var stream = new MemoryStream(policy);
		    var result = jsonSerializer.ReadObject(stream) as Policy;
		    
            if (result != null)
            {
		        foreach (var p in result.Policies.Select((item, index) => new { Item = item, Index = index }))
		        {
                    var pol = p.Item;
                    // The list index pairs each typed item with the same array element in the
                    // dynamic parse, which yields plain string-keyed dictionaries. Both parses
                    // must therefore see the items in the same order.
                    pol.Filters = ps[p.Index]["filter"];
		        }
			    Log.DebugFormat("Parsed policy with {0} settings. Raw policy settings: {1}", result.Policies.Count,  string.Join(", ", result.Policies.Select(p => p.Name)));
				// It is added last, so Apply picks it only when no parsed item matches.
				result.Policies.Add(new EmptyPolicyDefaultFreePolicyItem());
			}
			return result;
		}

		public static Policy FromString(string policy, IBlackBoard blackBoard = null)
		{
			return FromBytes(Encoding.UTF8.GetBytes(policy), blackBoard);
		}

		public override string ToString()
		{
			var serializer = new DataContractJsonSerializer(typeof(Policy), new[] { typeof(EmptyPolicyDefaultFreePolicyItem) },
				int.MaxValue, false, new JsonSurrogate(), false);
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, this);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public PolicyItem Apply(IBlackBoard blackBoard, List<string> adgroups)
		{
			// This returns null when no item matches, which can happen for a Policy that FromBytes
			// did not build.
			return Policies.FirstOrDefault(p => p.TryApply(blackBoard, adgroups));
		}
    }
}

/*
 * Holds one named policy, made of a member-group filter and a list of setting values, and pushes
 * those values onto the blackboard's policy settings when the filter matches. TryApply evaluates
 * the filter as a LISP-style AST against the user's member groups. On a match, it unlocks and
 * commits every blackboard setting this item does not name. For each named setting, it sets
 * writability, converts and stores the value, rewrites the not-defined value and commits.
 * Reflection reaches the generic interface methods because each setting's value type is known only
 * at runtime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using Belrabex.Utilities.BlackBoard;
using log4net;

namespace Belrabex.Utilities.Policy
{
	[DataContract]
    public class PolicyItem
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (PolicyItem));

		[DataMember(Name = "name", IsRequired = true)] 
		public string Name;
		
		[DataMember(Name = "settings", IsRequired = true)]
		public List<PolicySettingsItem> Settings;
		
		[DataMember(Name = "filter", IsRequired = true)]
		public Dictionary<string, object> Filters;

		public PolicyItem()
		{
			Settings = new List<PolicySettingsItem>();
		}

		protected virtual bool FiltersMatch(IEnumerable<string> membergroups)
		{
		    try
		    {
                // Any failure here or during evaluation is logged and counts as no match. This
                // includes a null Filters or a result that is not a bool.
                var dict = Filters.ToDictionary(kv => kv.Key, kv => kv.Value);
		        var op = LISPASTInterpreter.Op.FromAST(dict);
                var comparisons = new Dictionary<string, object> { {"userMemberGroups", membergroups }};
                return (bool)LISPASTInterpreter.Lisp.ExecuteAST(op, comparisons);
		    }
		    catch(Exception ex) {
		        Log.Error("Failed to match filter", ex);
                return false;
		    }
		}

		public bool TryApply(IBlackBoard blackBoard, List<string> membergroups)
		{
			if (FiltersMatch(membergroups))
			{
				var policyBaseType = typeof(IPolicySettingAdmin<>);
				var valueType = typeof(IPolicySetting<>);
                var ps = CommonHeimdalData.BlackBoard.PolicyKeys.GetSettings(blackBoard);

				Log.DebugFormat("Applying policy {0} to member groups {1}", Name, string.Join(", ", membergroups));
				LogUnknownSettings(ps);

				// Settings with no blackboard counterpart are skipped. A failure on one setting is
				// logged and the loop continues, so settings committed earlier stay committed.
				foreach (var s in Settings.Where(s => ps.ContainsKey(s.Name)))
				{
					try
					{
						var p = ps[s.Name];

						p.BaseAdminView.SetWritable(s.Writable);

						// The first generic argument of the concrete setting type becomes the
						// value type. For example, a setting generic over bool gives
						// IPolicySettingAdmin<bool>.
						var settingType = p.GetType().GetGenericArguments().First();
						var generic = policyBaseType.MakeGenericType(settingType);

						ApplySetting(generic, p, s, settingType, valueType);
						// Writes the setting's own _policynotdefinedvalue back through
						// SetPolicyNotDefinedValue, so the blackboard holds it too.
						ApplyDefaultValue(generic, p);

						p.BaseAdminView.SetPolicyDisabledResourceKey(CommonHeimdalData.PolicyDisabledResourceKey);
						p.Commit();
					}
					catch (Exception ex)
					{
						Log.Warn("Failed to apply policy: " + s.Name, ex);
					}
				}

				Log.DebugFormat("Final unlocked Settings: {0}", string.Join("|", Settings.Select(s => "[" + s.Name + "-" + s.Writable + "-" + s.Value + "]")));

				return true;
			}
			return false;
		}

		private static void ApplyDefaultValue(Type generic, IPolicy p) {
			var defVal = GetDefaultValue(p);
			generic.GetMethod("SetPolicyNotDefinedValue").Invoke(p, new[] {defVal});
		}

		private static object GetDefaultValue(IPolicy p) {
			const string field = "_policynotdefinedvalue";
			const System.Reflection.BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;

			// If the concrete type has no such private field, fi is null and GetValue throws,
			// which TryApply catches.
			var fi = p.GetType().GetField(field, flags);
			return fi.GetValue(p);
		}

		private static void ApplySetting(Type generic, IPolicy p, PolicySettingsItem s, Type settingType, Type valueType) {
			// A null value leaves the current value untouched, so only writability and the
			// not-defined value change.
			if (s.Value != null) {
				var settingInterface = valueType.MakeGenericType(settingType);
				var convert = settingInterface.GetMethod("Convert");
				var policySetting = convert.Invoke(p, new[] {s.Value});

				generic.GetMethod("SetPolicyValue").Invoke(p, new[] {policySetting});
			}
		}

		private void LogUnknownSettings(Dictionary<string,IPolicy> ps)
		{
			var missingSettings = ps.Where(kv => !Settings.Any(s => s.Name.Equals(kv.Key))).ToList();

			if (missingSettings.Any())
			{
				Log.DebugFormat("Policy settings that will not be message: {0}", string.Join(", ", missingSettings.Select(p => p.Key)));
				foreach (var p in missingSettings.Select(p => p.Value))
				{
					// Settings this item does not name are made writable and committed, whatever
					// state they were in before.
					if (!p.Writable)
						p.BaseAdminView.SetWritable(true);
					p.Commit();
				}
			}
		}
	}
}

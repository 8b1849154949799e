/*
 * Defines a catch-all policy item named "empty" that turns on five feature settings, each
 * writable. Its filter check always returns true, so it matches any member groups.
 * Policy.FromBytes appends it after the parsed items, so Policy.Apply reaches it only when no
 * earlier item matches.
 */
using System.Collections.Generic;
using static Belrabex.Utilities.CommonHeimdalData.BlackBoard;

namespace Belrabex.Utilities.Policy
{
	public class EmptyPolicyDefaultFreePolicyItem : PolicyItem
	{
		public EmptyPolicyDefaultFreePolicyItem()
		{
			Settings = new List<PolicySettingsItem>() {
				CreateSetting(PolicyKeys.ScanningFeature.ToString(), true, true),
				CreateSetting(PolicyKeys.PatchingFeature.ToString(), true, true),
				CreateSetting(PolicyKeys.MalwareDetectionFeature.ToString(), true, true),
				CreateSetting(PolicyKeys.MalwareTrafficDetection.ToString(), true, true),
				CreateSetting(PolicyKeys.SecDNSFeature.ToString(), true, true),
			};
			Name = "empty";
		}

		private static PolicySettingsItem CreateSetting(string name, object value, bool writable)
		{
			return new PolicySettingsItem() {Name = name, Value = value, Writable = writable};
		}

		protected override bool FiltersMatch(IEnumerable<string> membergroups) {
			return true;
		}
	}
}

/*
 * Tests policy settings that live on a black board. Each setting has a not-defined default, takes
 * a policy value only when its constraints accept it, and reads a user value only while it is
 * writable. A policy document runs each policy's filter against the user's groups and pushes the
 * first match's settings onto the board, or an empty fallback when none match. xUnit builds this
 * class anew for each test, so each test starts with a fresh board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Policy;
using Xunit;
using static Belrabex.Utilities.CommonHeimdalData.BlackBoard;

namespace Belrabex.Utilities.Tests
{
    public class PolicyTests
    {
        private readonly BlackBoard.BlackBoard board = new BlackBoard.BlackBoard();

        /// <summary>
        /// Serialized form of any applied to a g == "admins" lambda and the list looked up as
        /// userMemberGroups.
        /// </summary>
        private const string AdminsFilter = "{\"type\":\"call\",\"callable\":{\"type\":\"look\",\"name\":\"any\"},\"operands\":[{\"type\":\"lambda\",\"parameterNames\":[\"g\"],\"body\":{\"type\":\"call\",\"callable\":{\"type\":\"look\",\"name\":\"eq?\"},\"operands\":[{\"type\":\"look\",\"name\":\"g\"},{\"type\":\"const\",\"value\":\"admins\"}]}},{\"type\":\"look\",\"name\":\"userMemberGroups\"}]}";

        private static string PolicyJson(string name, string filter, string settings) =>
            "{\"name\":\"" + name + "\",\"filter\":" + filter + ",\"settings\":[" + settings + "]}";

        private static Policy.Policy Document(params string[] policies) =>
            Policy.Policy.FromString("{\"policies\":[" + string.Join(",", policies) + "]}");

        /// <summary>
        /// The first test shows that settings are cached per board under the key's text, so
        /// repeated calls return the same object.
        /// </summary>
        private IPolicySetting<T> Setting<T>(StringKey key) => new PolicyWrapper(board).Get<T>(key);

        [Fact]
        public void SettingsHaveDefaultsAndFollowPolicyValues()
        {
            var port = Setting<int>(PolicyKeys.ProxyPort);
            Assert.Same(PolicyKeys.GetSettings(board)[PolicyKeys.ProxyPort.ToString()], port);
            Assert.Equal(8080, port.GetValue());
            Assert.Equal("en-GB", Setting<string>(PolicyKeys.Language).GetValue());
            Assert.Equal(TimeSpan.FromHours(1), Setting<TimeSpan>(PolicyKeys.ScanInterval).GetValue());

            port.AdminView.SetPolicyValue(3128);
            Assert.Equal(3128, port.GetValue());
            // A fresh setting with not-defined value 1 still reads 3128, because the policy value
            // is held on the board, not in the setting object.
            Assert.Equal(3128, PolicySetting<int>.New(PolicyKeys.ProxyPort, 1, board).GetValue());
        }

        [Fact]
        public void ConstraintRefusalFallsBackToTheNotDefinedValue()
        {
            var port = Setting<int>(PolicyKeys.ProxyPort);
            // The constraints refuse port 0 and the language "en-US", so both settings fall back
            // to their not-defined values.
            port.AdminView.SetPolicyValue(0);
            Assert.Equal(8080, port.GetValue());
            var language = Setting<string>(PolicyKeys.Language);
            language.AdminView.SetPolicyValue("en-US");
            Assert.Equal("en-GB", language.GetValue());

            // A not-defined value that its own constraint refuses leaves nothing to fall back to.
            var refused = Assert.Throws<TargetInvocationException>(() =>
                PolicySetting<string>.New(new StringKey("refused"), "x", board, new List<Func<string, bool>> { s => s != "x" }));
            Assert.IsType<NoPolicySettingException>(refused.InnerException);
        }

        [Fact]
        public void UserValuesNeedAWritableSetting()
        {
            var language = Setting<string>(PolicyKeys.Language);
            var written = new List<string>();
            // User values are read from the UserValueRead aspect and written to the separate
            // UserValueWrite aspect, so this subscriber sees only writes.
            board.Subscribe<string>(PolicyKeys.Language.PolicyAspect(PolicyAspect.UserValueWrite), (ct, old, value) => written.Add(value));
            board.SetValue(PolicyKeys.Language.PolicyAspect(PolicyAspect.UserValueRead), "da-DK");
            // While the setting is not writable, SetValue throws and GetValue ignores the stored
            // user value.
            Assert.Throws<PolicyValueNotWritableException>(() => language.SetValue("nl-NL"));
            Assert.Equal("en-GB", language.GetValue());

            // Once the setting is writable, the user value wins and SetValue publishes "nl-NL" to
            // the write aspect.
            language.BaseAdminView.SetWritable(true);
            Assert.Equal("da-DK", language.GetValue());
            language.SetValue("nl-NL");
            Assert.Equal(new[] { "nl-NL" }, written);

            language.BaseAdminView.SetWritable(false);
            // Making the setting read-only again hides the user value.
            Assert.Equal("en-GB", language.GetValue());
        }

        [Fact]
        public void LicenceDependentSettingsIgnorePolicyAndUserValuesWithoutTheLicence()
        {
            var secDns = Setting<bool>(PolicyKeys.SecDNSFeature);
            secDns.AdminView.SetPolicyValue(true);
            secDns.BaseAdminView.SetWritable(true);
            board.SetValue(PolicyKeys.SecDNSFeature.PolicyAspect(PolicyAspect.UserValueRead), true);
            // Without the licence, SetWritable(true), the policy value and the user value are all
            // ignored, yet the default value reads true.
            Assert.False(secDns.Writable);
            Assert.False(secDns.GetValue());
            Assert.True(secDns.GetDefaultValue());
        }

        [Fact]
        public void CommitRaisesTheChangeNotice()
        {
            var port = Setting<int>(PolicyKeys.ProxyPort);
            var notices = 0;
            PolicyChangedEventHandler<int> handler = (sender, e) => notices++;
            port.Subscribe(handler);
            // One Commit after subscribing raises two notices; after Unsubscribe, a Commit adds
            // none.
            port.Commit();
            Assert.Equal(2, notices);
            port.Unsubscribe(handler);
            port.Commit();
            Assert.Equal(2, notices);
        }

        [Fact]
        public void ApplyPicksTheFirstPolicyWhoseFilterMatchesTheGroups()
        {
            var policy = Document(
                PolicyJson("admins", AdminsFilter,
                    "{\"name\":\"scaninterval\",\"value\":1800000,\"writable\":false},{\"name\":\"language\",\"value\":\"da-DK\",\"writable\":true},{\"name\":\"exceptions\",\"value\":[\"a.exe\",\"b.exe\"],\"writable\":false}"),
                PolicyJson("everyone", "{\"type\":\"const\",\"value\":true}", "{\"name\":\"proxyport\",\"value\":3128,\"writable\":false}"));

            // Both policies would match "users" and "admins", but the first one in the document is
            // applied.
            var applied = policy.Apply(board, new List<string> { "users", "admins" });
            Assert.Equal("admins", applied.Name);
            var scan = Setting<TimeSpan>(PolicyKeys.ScanInterval);
            // scaninterval is given in milliseconds: 1800000 ms is 30 minutes.
            Assert.Equal(TimeSpan.FromMinutes(30), scan.GetValue());
            Assert.False(scan.Writable);
            Assert.Equal("da-DK", Setting<string>(PolicyKeys.Language).GetValue());
            // A JSON array value becomes an ExceptionList.
            Assert.Equal(new[] { "a.exe", "b.exe" }, Setting<ExceptionList>(PolicyKeys.Exceptions).GetValue());
            // Settings that the policy leaves out become writable and keep their defaults.
            Assert.True(Setting<int>(PolicyKeys.ProxyPort).Writable);
            Assert.Equal(8080, Setting<int>(PolicyKeys.ProxyPort).GetValue());

            var other = new BlackBoard.BlackBoard();
            // On a fresh board, "users" alone fails the admins filter, so the constant-true policy
            // applies and sets port 3128.
            Assert.Equal("everyone", policy.Apply(other, new List<string> { "users" }).Name);
            Assert.Equal(3128, new PolicyWrapper(other).Get<int>(PolicyKeys.ProxyPort).GetValue());
        }

        [Fact]
        public void AReappliedPolicyChangesTheValueAndRaisesTheChangeNotice()
        {
            const string Everyone = "{\"type\":\"const\",\"value\":true}";
            // A constant-true filter matches even the empty group list used below.
            Func<string, Policy.Policy> hostPolicy = host => Document(PolicyJson("everyone", Everyone, "{\"name\":\"proxyhost\",\"value\":\"" + host + "\",\"writable\":false}"));
            hostPolicy("first.example").Apply(board, new List<string>());
            var setting = Setting<string>(PolicyKeys.ProxyHost);
            var notices = 0;
            setting.Subscribe((sender, e) => notices++);
            // Zeroed after subscribing so that only notices from the second application are
            // counted.
            notices = 0;

            hostPolicy("second.example").Apply(board, new List<string>());
            Assert.Equal("second.example", setting.GetValue());
            // Changing the value raises exactly one notice.
            Assert.Equal(1, notices);
        }

        [Fact]
        public void APolicyDocumentWritesItselfAsJson()
        {
            var text = Document(PolicyJson("admins", AdminsFilter, "{\"name\":\"proxyport\",\"value\":3128,\"writable\":false}")).ToString();
            Assert.Contains("\"name\":\"admins\"", text);
            Assert.Contains("userMemberGroups", text);
            // The written document includes the "empty" fallback policy, although the input did
            // not list it.
            Assert.Contains("\"name\":\"empty\"", text);
        }

        [Fact]
        public void TheFallbackPolicyAppliesWhenNoFilterMatchesOrRuns()
        {
            // The first filter looks up an undefined name and fails, and the admins filter does
            // not match "users". A failing filter counts as no match, so the fallback applies
            // instead of an exception.
            var policy = Document(
                PolicyJson("broken", "{\"type\":\"look\",\"name\":\"nosuchname\"}", "{\"name\":\"proxyport\",\"value\":1,\"writable\":false}"),
                PolicyJson("admins", AdminsFilter, "{\"name\":\"proxyport\",\"value\":2,\"writable\":false}"));

            var applied = policy.Apply(board, new List<string> { "users" });
            Assert.IsType<EmptyPolicyDefaultFreePolicyItem>(applied);
            Assert.Equal("empty", applied.Name);
            Assert.Equal(8080, Setting<int>(PolicyKeys.ProxyPort).GetValue());
            // The fallback leaves defaults in place and makes the setting writable.
            Assert.True(Setting<int>(PolicyKeys.ProxyPort).Writable);
        }

        [Fact]
        public void OldStylePolicyFiltersMatchByOperator()
        {
            // Old-style filters are read with DataContractJsonSerializer from op, lval and rval
            // fields.
            Func<string, PolicyFilter> read = json => (PolicyFilter)new DataContractJsonSerializer(typeof(PolicyFilter))
                .ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));

            var contains = read("{\"op\":\"contains\",\"lval\":\"0\",\"rval\":\"adm\"}");
            // contains matches on a substring of the group name.
            Assert.True(contains.Matches("admins"));
            Assert.False(contains.Matches("users"));
            var filter = new PolicyFilter { MatchOperator = PolicyMatchOperator.Equal, MatchData = "admins" };
            Assert.True(filter.Matches("admins"));
            filter.MatchOperator = PolicyMatchOperator.NotEqual;
            Assert.False(filter.Matches("admins"));
            // An unknown operator is accepted while reading and fails only in Matches, with
            // KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => read("{\"op\":\"7\",\"lval\":\"0\",\"rval\":\"x\"}").Matches("x"));
        }
    }
}

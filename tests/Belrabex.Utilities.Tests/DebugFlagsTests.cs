/*
 * Tests the static debug flag switch, whose state is shared by the whole process. Flags read false
 * until a registry source or the all-set switch turns them on, and a per-flag override beats both
 * in either direction. AssumeSet runs its action only while the flag is set, while TimeIt runs its
 * action every time but hands back a stopwatch only when flags are on. Each test resets the
 * switch, and Dispose resets it again after every test so nothing leaks into other test classes.
 */
using System;
using System.Diagnostics;
using Belrabex.Utilities.Configuration.DebugFlags;
using Belrabex.Utilities.Storage;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class DebugFlagsTests : IDisposable
    {
        /// <summary>
        /// IsSet answers under these constant key names, not under the prefixed value names that
        /// the tests write into the registry.
        /// </summary>
        private static readonly string Timing = CommonHeimdalData.Registry.TimingDebugKey;

        private static readonly string DumpPolicy = CommonHeimdalData.Registry.DumpPolicy;

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so this reset runs
        /// after every test.
        /// </summary>
        public void Dispose()
        {
            DebugFlagsCtrl.Reset();
        }

        [Fact]
        public void FlagsStartOffCanAllBeSetOverriddenAndTimeActions()
        {
            var ran = 0;
            Stopwatch timed = null;
            // Resets first because an earlier test in the process may have left flags on.
            DebugFlagsCtrl.Reset();
            DebugFlagsCtrl.AssumeSet(Timing, () => ran++);
            DebugFlagsCtrl.TimeIt(() => ran++, sw => timed = sw);
            // With nothing set, AssumeSet skips its action and TimeIt runs its own without timing
            // it, so ran is 1 and timed stays null.
            Assert.False(DebugFlagsCtrl.IsSet(Timing));
            Assert.Equal(1, ran);
            Assert.Null(timed);

            // With every flag on, both actions run, so ran goes from 1 to 3, and TimeIt now passes
            // out its stopwatch.
            DebugFlagsCtrl.UseAllSet(true);
            DebugFlagsCtrl.AssumeSet(Timing, () => ran++);
            DebugFlagsCtrl.TimeIt(() => ran++, sw => timed = sw);
            Assert.Equal(3, ran);
            Assert.NotNull(timed);

            // An override affects only its own flag: Timing turns off while DumpPolicy stays on
            // through the all-set switch.
            DebugFlagsCtrl.Override(Timing, false);
            Assert.False(DebugFlagsCtrl.IsSet(Timing));
            Assert.True(DebugFlagsCtrl.IsSet(DumpPolicy));
            // A null override removes the override, so the flag falls back to the all-set value.
            DebugFlagsCtrl.Override(Timing, null);
            Assert.True(DebugFlagsCtrl.IsSet(Timing));
        }

        [Fact]
        public void RegistryFlagsAreReadUnderTheirFullNamesAndOverridesWin()
        {
            using (var registry = new TestRegistryKey())
            {
                // Flag values live in a DebugFlags subkey under the SecdnsInteraction path, and
                // each value name carries the "D." prefix.
                using (var flags = registry.Key.CreateSubKey(SecdnsInteraction.RegKeyPath + "DebugFlags"))
                {
                    flags.SetValue("D.UseTimingDebugging", "True");
                    flags.SetValue("D.DumpPolicy", "False");
                    // Only text that parses as a bool counts.
                    flags.SetValue("D.DumpBlackboardDiagnostics", 1);
                }

                DebugFlagsCtrl.UseRegistryDebugFlags(new BaseRegistryStorage(registry.Wrapper));
                var ran = false;
                DebugFlagsCtrl.AssumeSet(Timing, () => ran = true);
                Assert.True(ran);
                Assert.True(DebugFlagsCtrl.IsSet(Timing));
                Assert.False(DebugFlagsCtrl.IsSet(DumpPolicy));
                Assert.False(DebugFlagsCtrl.IsSet(CommonHeimdalData.Registry.DumpBlackboardDiagnostics));
                // The raw registry value name is not itself a flag key.
                Assert.False(DebugFlagsCtrl.IsSet("D.UseTimingDebugging"));

                // Overrides win over registry values both ways: a true registry value can be
                // forced off and a false one forced on.
                DebugFlagsCtrl.Override(Timing, false);
                DebugFlagsCtrl.Override(DumpPolicy, true);
                ran = false;
                DebugFlagsCtrl.AssumeSet(Timing, () => ran = true);
                Assert.False(ran);
                Assert.False(DebugFlagsCtrl.IsSet(Timing));
                Assert.True(DebugFlagsCtrl.IsSet(DumpPolicy));
            }
        }

        [Fact]
        public void RegistrySetAllTrueTurnsEveryFlagOnButOverridesWin()
        {
            using (var registry = new TestRegistryKey())
            {
                using (var flags = registry.Key.CreateSubKey(SecdnsInteraction.RegKeyPath + "DebugFlags"))
                {
                    // SetAllTrue turns on every flag, including DumpPolicy, even though its own
                    // value below is False.
                    flags.SetValue("D.SetAllTrue", "True");
                    flags.SetValue("D.DumpPolicy", "False");
                }

                DebugFlagsCtrl.UseRegistryDebugFlags(new BaseRegistryStorage(registry.Wrapper));
                Assert.True(DebugFlagsCtrl.IsSet(Timing));
                Assert.True(DebugFlagsCtrl.IsSet(DumpPolicy));
                DebugFlagsCtrl.Override(Timing, false);
                Assert.False(DebugFlagsCtrl.IsSet(Timing));
            }
        }
    }
}

using Xunit;

// The library keeps static state (DebugFlagsCtrl, PolicyKeys' settings cache), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

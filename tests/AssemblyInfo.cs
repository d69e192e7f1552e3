using Xunit;

// Mono's Windows Forms has one X connection for the whole process: windows from tests running side by side
// hang or crash it, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

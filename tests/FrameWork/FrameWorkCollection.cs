using Xunit;

namespace Tests.FrameWork
{
    // The FrameWork tests open windows; Mono's Windows Forms can't have two UI threads at once, so they run
    // one after the other and apart from every other test.
    [CollectionDefinition("FrameWork", DisableParallelization = true)]
    public class FrameWorkCollection
    {
    }
}

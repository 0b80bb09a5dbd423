using Xunit;

// Mono's Windows Forms and libgdiplus are not safe to drive from several threads at once (forms
// created on one test thread while another draws crashed the test host), so the test classes run
// one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

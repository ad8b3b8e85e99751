using Xunit;

// The product keeps process-wide state (site caches, controller counts, the stores database
// and the registry), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The engine stand-in keeps one scene, one clock and one set of preferences for the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

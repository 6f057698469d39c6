using Xunit;

// The engine stand-in is one world per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

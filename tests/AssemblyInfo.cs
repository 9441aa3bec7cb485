using Xunit;

// The engine stand-in is one world per process (scene objects, player loop, time), as the engine is:
// a test that runs frames would otherwise advance the objects of tests running beside it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

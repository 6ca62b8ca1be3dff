using Xunit;

// The Unity stand-in is global static state: test classes must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

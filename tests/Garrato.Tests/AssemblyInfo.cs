using Xunit;

// The Unity stand-in is one global engine state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

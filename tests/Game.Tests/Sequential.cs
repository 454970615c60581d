using Xunit;

// The game's state is static (its engine loop, settings, clock and running game), so the tests of
// this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

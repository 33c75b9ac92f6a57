using Xunit;

// The engine and the stand-in keep static state (the player, the player loop): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

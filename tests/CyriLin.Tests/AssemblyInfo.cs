using Xunit;

// The app's state is static (node list, global data, one background loop): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

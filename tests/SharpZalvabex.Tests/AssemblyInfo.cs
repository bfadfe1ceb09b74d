using Xunit;

// The engine stand-in, Entry and Catalog.sInstance are process-wide: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// Comm, Proto and ConfigManager are singletons: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

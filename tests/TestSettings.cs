using Xunit;

// The program's singletons (the HTTP server, local storage, the registry) are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

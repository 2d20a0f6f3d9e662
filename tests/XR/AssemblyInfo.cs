using Xunit;

// The Unity stand-in (player loop, input, devices) and the program's singletons are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The tests share one stand-in controller and the library's static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

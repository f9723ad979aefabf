using Xunit;

// The tests share process-wide state (trace listeners, NLog's configuration, settings files).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

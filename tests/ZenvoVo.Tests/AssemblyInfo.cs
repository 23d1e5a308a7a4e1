using Xunit;

// The serial tests share socat pty pairs and the stand-in printer: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

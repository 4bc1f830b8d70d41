using Xunit;

// The app and server run as processes of their own; one at a time keeps their timers on time on a small machine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

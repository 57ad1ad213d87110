using Xunit;

// The game's tests share the engine stand-in's one frame loop and process-wide settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game runs on static singletons and the engine stand-in's one scene: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

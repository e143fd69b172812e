using Xunit;

// The engine stand-in is one global world, so tests that start scenes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Causality.Tests
{
	[CollectionDefinition("Engine")]
	public class EngineCollection
	{
	}
}

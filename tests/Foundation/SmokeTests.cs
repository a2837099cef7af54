using Xunit;

namespace Halfling.Tests.Foundation
{
	public class SmokeTests
	{
		[Fact]
		public void CoreAssemblyLoads()
		{
			Assert.NotNull(typeof(Halfling.Performance.LockObject).Assembly);
		}
	}
}

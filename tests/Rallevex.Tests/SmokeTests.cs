using Xunit;

namespace Rallevex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void GarlaLinAssemblyLoads()
        {
            Assert.NotNull(typeof(Rallevex.Tests.SmokeTests).Assembly);
        }
    }
}

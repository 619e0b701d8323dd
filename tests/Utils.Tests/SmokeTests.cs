using Xunit;

namespace Utils.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal(3.0, MathUtils.Max(1, 3, 2));
        }
    }
}

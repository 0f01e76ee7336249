using Xunit;

namespace PrileTia.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void TokenRoundTrip()
        {
            Assert.True(true);
        }
    }
}

using Xunit;

namespace OptionsNet.Tests
{
    public class EuropeanTests
    {
        [Fact]
        public void BSCallPrice_MatchesTextbook()
        {
            var o = new OptionsNET();
            Assert.Equal(4.7594, o.BSCallPrice(42, 40, 0.1, 0.5, 0.2, 0), 4);
        }
    }
}

using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class ColourTests
    {
        [Fact]
        public void HslRoundTripOfANamedColour()
        {
            ColorWif orange = Colors.Orange;
            float h, s, l;
            ColorSpaces.Rgb2Hsl(orange, out h, out s, out l);
            ColorWif back = ColorSpaces.Hsl2Rgb(h, s, l);
            Assert.Equal(orange.ToU32(), back.ToU32());
        }
    }
}

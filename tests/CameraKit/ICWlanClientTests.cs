using com.dormetro.windows.WirelessKit;
using Xunit;

namespace com.dormetro.Tests.CameraKit
{
    public class ICWlanClientTests
    {
        [Fact]
        public void WithoutTheWlanApiTheClientHasNoInterfaces()
        {
            Assert.Empty(new ICWlanClient().Interfaces);
        }
    }
}

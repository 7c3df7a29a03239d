/*
 * Checks that HardwareDevice.Get gives the same ID for the same flags, and that selecting more
 * machine facts changes the ten-byte digest.
 */
using Hardware;
using Xunit;

namespace Wellevia.HardwareId.Tests
{
    public class HardwareDeviceTests
    {
        [Fact]
        public void SameFlagsGiveTheSameIdAndAnotherSelectionAnotherId()
        {
            string id = HardwareDevice.Get(true, false, true, true, true, false);
            Assert.NotEmpty(id);
            Assert.Equal(id, HardwareDevice.Get(true, false, true, true, true, false));
            Assert.NotEqual(id, HardwareDevice.Get(true, true, true, true, true, true));
        }
    }
}

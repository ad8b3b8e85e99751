using Cyredor;
using Xunit;

namespace ValvaRo.Tests
{
    public class ProtectionTests
    {
        [Fact]
        public void SharedMemoryCheck_FailsWithoutTheRunningAddIn()
        {
            Assert.False(ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4"));
        }
    }
}

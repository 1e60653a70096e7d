using System.Runtime.InteropServices;
using Xunit;

namespace MSI_util.Tests
{
    /// <summary>
    /// The native wrappers of src/interrupts.cs release what they hold without throwing.
    /// </summary>
    public class NativeCleanUpTests
    {
        /// <summary>
        /// A list that the device-manager stand-in can destroy, since it frees the handle as memory.
        /// </summary>
        private class DeviceInfoList : SetupAPI.SafeDeviceInfoSetHandle
        {
            public DeviceInfoList()
            {
                SetHandle(Marshal.AllocHGlobal(1));
            }
        }

        [Fact]
        public void DisposingADeviceInfoListDestroysIt()
        {
            DeviceInfoList list = new DeviceInfoList();
            Assert.Null(Record.Exception(() => list.Dispose()));
            Assert.True(list.IsClosed);
        }

        [Fact]
        public void DisposingAContextWhoseMemoryWasTakenFreesNothing()
        {
            InterruptCtl.MsiContext context = new InterruptCtl.MsiContext(16);
            Marshal.FreeHGlobal(context.Stealmemory());
            Assert.Null(Record.Exception(() => context.Dispose()));
        }
    }
}

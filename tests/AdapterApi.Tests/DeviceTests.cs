/*
 * Checks through Device alone how the two simulated adapters are listed, opened twice and gated by
 * operation mode; the base class lists them fresh for each test and closes them afterwards.
 */
using onyx_dotnet_api;
using System.Linq;
using Xunit;

namespace AdapterApi.Tests
{
    public class DeviceTests : AdapterTest
    {
        [Fact]
        public void ListDevices_ShowsBothAdaptersFreeThenInUseAfterConnect()
        {
            Assert.Equal(2, new[] { Master.SerialNumber, Slave.SerialNumber }.Distinct().Count());
            Assert.Equal(DeviceConnectionStatus.DEVICE_READY, Master.ConnectionStatus);

            Assert.Equal(Status.ONYX_OK, Master.Connect());

            // Master's ConnectionStatus comes from the record read when it was listed, so only a
            // new listing shows the change.
            var listed = Device.ListDevices();
            Assert.Equal(DeviceConnectionStatus.DEVICE_IN_USE, listed.Single(d => d.SerialNumber == Master.SerialNumber).ConnectionStatus);
            Assert.Equal(DeviceConnectionStatus.DEVICE_READY, listed.Single(d => d.SerialNumber == Slave.SerialNumber).ConnectionStatus);
        }

        [Fact]
        public void Connect_FailsWhileTheAdapterIsOpenAndSucceedsAfterDisconnect()
        {
            var sameAdapter = Device.ListDevices()[0];

            Assert.Equal(Status.ONYX_OK, Master.Connect());
            // A second Device for the same serial has its own driver object; the adapter is
            // already open, so the driver's not-opened code comes back.
            Assert.Equal(Status.ONYX_NOT_OPENED, sameAdapter.Connect());
            Assert.Equal(Status.ONYX_OK, Master.Disconnect());
            Assert.Equal(Status.ONYX_OK, sameAdapter.Connect());
            Assert.Equal(Status.ONYX_OK, sameAdapter.Disconnect());
        }

        [Fact]
        public void SetOperationMode_DecidesWhichCommandsTheAdapterTakes()
        {
            Assert.Equal(Status.ONYX_OK, Master.Connect());
            var gpio = new GPIOHandle(Master);

            // Opening resets the adapter's mode, so no command family is enabled yet and GPIO
            // commands are refused.
            Assert.Equal(Status.ONYX_CONFIGURATION_ERROR, gpio.SetDirection(0x01));
            Assert.Equal(Status.ONYX_OK, Master.SetOperationMode(OperationMode.I2C_SPI));
            Assert.Equal(Status.ONYX_CONFIGURATION_ERROR, gpio.Read(out _));
            Assert.Equal(Status.ONYX_OK, Master.SetOperationMode(OperationMode.SPI_GPIO));
            Assert.Equal(Status.ONYX_OK, gpio.SetDirection(0x01));
            // 0x08 is not a mode the adapter accepts, so the mode stays SPI_GPIO.
            Assert.Equal(Status.ONYX_INVALID_PARAMETER, Master.SetOperationMode((OperationMode)0x08));
        }
    }
}

using onyx_dotnet_api;
using System;
using Xunit;

// The simulated adapters are shared by the whole process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdapterApi.Tests
{
    /// <summary>
    /// Lists the two simulated adapters for a test and closes them after it.
    /// </summary>
    public abstract class AdapterTest : IDisposable
    {
        protected readonly Device Master;
        protected readonly Device Slave;

        protected AdapterTest()
        {
            var devices = Device.ListDevices();
            Master = devices[0];
            Slave = devices[1];
        }

        protected void Connect(OperationMode mode)
        {
            foreach (var device in new[] { Master, Slave })
            {
                Assert.Equal(Status.ONYX_OK, device.Connect());
                Assert.Equal(Status.ONYX_OK, device.SetOperationMode(mode));
            }
        }

        public void Dispose()
        {
            Master.Disconnect();
            Slave.Disconnect();
        }
    }
}

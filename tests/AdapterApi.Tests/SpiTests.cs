/*
 * Tests the SPI API by pairing a master handle and a slave handle on a connected adapter. Each
 * test drives the master and then checks the result from both sides: what the master read back,
 * and what the slave later reports through SlaveRead. The suite covers filling in missing response
 * bytes, repeating short outgoing data, large transfers, a disabled slave, configuration calls,
 * argument checks and display names.
 */
using onyx_dotnet_api;
using System.IO;
using System.Linq;
using Xunit;

namespace AdapterApi.Tests
{
    public class SpiTests : AdapterTest
    {
        readonly SPIHandle _master;
        readonly SPIHandle _slave;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a fresh SPI_GPIO
        /// connection with the slave already enabled.
        /// </summary>
        public SpiTests()
        {
            Connect(OperationMode.SPI_GPIO);
            _master = new SPIHandle(Master);
            _slave = new SPIHandle(Slave);
            Assert.Equal(Status.ONYX_OK, _slave.SlaveEnable());
        }

        [Fact]
        public void MasterExchange_CarriesBytesBothWays()
        {
            Assert.Equal(Status.ONYX_OK, _slave.SlaveSetResponse(new byte[] { 0xA1, 0xA2 }, out var set));
            Assert.Equal(2, set);

            Assert.Equal(Status.ONYX_OK, _master.MasterExchange(0, new byte[] { 1, 2, 3 }, out var dataIn, 3, out var count));
            Assert.Equal(3, count);
            // The slave holds only two response bytes for a three-byte exchange, so the third byte
            // arrives as 0xFF.
            Assert.Equal(new byte[] { 0xA1, 0xA2, 0xFF }, dataIn);

            Assert.Equal(Status.ONYX_OK, _slave.SlaveRead(10, out var received, out var receivedCount));
            Assert.Equal(3, receivedCount);
            Assert.Equal(new byte[] { 1, 2, 3 }, received);
        }

        [Fact]
        public void MasterExchange_RepeatsShortDataUpToLength()
        {
            Assert.Equal(Status.ONYX_OK, _master.MasterExchange(0, new byte[] { 1, 2, 3 }, out _, 7, out _));

            _slave.SlaveRead(10, out var received, out _);
            // Asking for length 7 with three data bytes cycles them: 1,2,3,1,2,3 and then 1.
            Assert.Equal(new byte[] { 1, 2, 3, 1, 2, 3, 1 }, received);

            Assert.Equal(Status.ONYX_OK, _master.MasterExchange(0, new byte[] { 1, 2, 3 }, out _, 5000, out var count));
            Assert.Equal(5000, count);
            _slave.SlaveRead(5000, out received, out _);
            // i % 3 + 1 rebuilds the same 1,2,3 cycle across all 5000 bytes.
            Assert.Equal(Enumerable.Range(0, 5000).Select(i => (byte)(i % 3 + 1)), received);
        }

        [Fact]
        public void LongExchange_GoesInPiecesAndArrivesWhole()
        {
            var data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            // This takes the last 2048 bytes of data in reverse. 2048 is the largest response
            // these tests accept, since 2049 throws further down.
            var response = data.Reverse().Take(2048).ToArray();
            _slave.SlaveSetResponse(response, out _);

            Assert.Equal(Status.ONYX_OK, _master.MasterExchange(0, data, out var dataIn, data.Length, out var count));
            Assert.Equal(5000, count);
            // Of the 5000 bytes exchanged, 2048 come from the response, and the remaining 2952 are
            // read as 0xFF.
            Assert.Equal(response.Concat(Enumerable.Repeat((byte)0xFF, 2952)), dataIn);

            _slave.SlaveRead(5000, out var received, out _);
            Assert.Equal(data, received);
        }

        [Fact]
        public void MasterExchange_WithTheSlaveDisabled_ClocksInOnlyOnes()
        {
            _slave.SlaveSetResponse(new byte[] { 1 }, out _);
            Assert.Equal(Status.ONYX_OK, _slave.SlaveDisable());

            _master.MasterExchange(0, new byte[] { 5, 6 }, out var dataIn, 2, out _);
            // The response set before disabling is not sent back; both bytes read as 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF }, dataIn);
        }

        [Fact]
        public void Configuration_IsTakenAndSetSpeedReportsTheRateApplied()
        {
            Assert.Equal(Status.ONYX_OK, _master.SetConfig(SPI_Polarity.POLARITY_FALLING_RISING, SPI_Phase.PHASE_SETUP_SAMPLE));
            Assert.Equal(Status.ONYX_OK, _master.SetBitOrder(SPI_BitOrder.LSBFirst));
            Assert.Equal(Status.ONYX_OK, _master.SetSlaveSelectPolarity(SPI_SS_Polarity.ActiveHigh));
            Assert.Equal(Status.ONYX_OK, _master.EnableMultiSlave());
            Assert.Equal(Status.ONYX_OK, _master.DisableMultiSlave());

            Assert.Equal(Status.ONYX_OK, _master.SetSpeed(SPI_Speed.SPI_Speed_6MHz, out var applied));
            Assert.Equal(SPI_Speed.SPI_Speed_6MHz, applied);
        }

        [Fact]
        public void BadData_IsRefusedBeforeAnythingIsSent()
        {
            // A null buffer returns ONYX_NULL_OBJECT, while an empty buffer below returns
            // ONYX_INVALID_ARGS.
            Assert.Equal(Status.ONYX_NULL_OBJECT, _master.MasterExchange(0, null, out _, 1, out _));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _master.MasterExchange(0, new byte[0], out _, 1, out _));
            Assert.Equal(Status.ONYX_NULL_OBJECT, _slave.SlaveSetResponse(null, out _));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _slave.SlaveSetResponse(new byte[0], out _));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _slave.SlaveRead(0, out _, out _));

            // An oversized response raises an exception rather than returning a status code.
            Assert.Throws<InvalidDataException>(() => _slave.SlaveSetResponse(new byte[2049], out _));
        }

        [Fact]
        public void GetDisplayName_NamesSpeedAndMode()
        {
            Assert.Equal("25 MHz", SPI_Speed.SPI_Speed_25MHz.GetDisplayName());
            // A tuple of polarity and phase gets its own display name, which names both settings.
            Assert.Equal("Polarity: Falling/Rising, Phase: Sample/Setup",
                (SPI_Polarity.POLARITY_FALLING_RISING, SPI_Phase.PHASE_SAMPLE_SETUP).GetDisplayName());
        }
    }
}

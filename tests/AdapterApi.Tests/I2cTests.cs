/*
 * Checks I2C traffic between the two simulated adapters: the master's writes landing in the
 * slave's receive buffer, the slave's response clocked back to the master, speed setting, long
 * transfers, unanswered addresses and argument checks. xUnit builds a new instance per test, so
 * the constructor reconnects both adapters in I2C_GPIO mode, which resets their buffers, and
 * enables the slave at 0x42 before each test.
 */
using onyx_dotnet_api;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace AdapterApi.Tests
{
    public class I2cTests : AdapterTest
    {
        const byte Address = 0x42;

        readonly I2CHandle _master;
        readonly I2CHandle _slave;

        public I2cTests()
        {
            Connect(OperationMode.I2C_GPIO);
            _master = new I2CHandle(Master);
            _slave = new I2CHandle(Slave);
            Assert.Equal(Status.ONYX_OK, _slave.SlaveEnable(Address));
        }

        [Fact]
        public void MasterWrite_ArrivesInTheSlavesRead()
        {
            Assert.Equal(Status.ONYX_OK, _master.MasterWrite(Address, new byte[] { 1, 2, 3 }, 3, out var written));
            Assert.Equal(3, written);

            // Asks for up to 10 bytes; only the 3 written are there, so count and array hold 3.
            Assert.Equal(Status.ONYX_OK, _slave.SlaveRead(Address, 10, out var received, out var count));
            Assert.Equal(3u, count);
            Assert.Equal(new byte[] { 1, 2, 3 }, received);
        }

        [Fact]
        public void MasterWrite_PadsCountingUpOrTruncatesToTheCount()
        {
            // Count 4 from two bytes pads by counting up from the last one, wrapping FE to FF to
            // 00; count 1 from three bytes sends just the first, 7.
            Assert.Equal(Status.ONYX_OK, _master.MasterWrite(Address, new byte[] { 0x10, 0xFE }, 4, out _));
            Assert.Equal(Status.ONYX_OK, _master.MasterWrite(Address, new byte[] { 7, 8, 9 }, 1, out _));

            _slave.SlaveRead(Address, 10, out var received, out _);
            Assert.Equal(new byte[] { 0x10, 0xFE, 0xFF, 0x00, 7 }, received);
        }

        [Fact]
        public void SlaveResponse_ComesBackToMasterReadAndWriteRead()
        {
            Assert.Equal(Status.ONYX_OK, _slave.SlaveSetResponse(new byte[] { 10, 11, 12, 13, 14 }, out var set));
            Assert.Equal(5u, set);

            // Each master read takes bytes off the front of the slave's response, so 2 of the 5
            // leave 3, as SlaveWriteStats reports.
            Assert.Equal(Status.ONYX_OK, _master.MasterRead(Address, 2, out var read, out var readCount));
            Assert.Equal(new byte[] { 10, 11 }, read);
            Assert.Equal(2, readCount);
            Assert.Equal(Status.ONYX_OK, _slave.SlaveWriteStats(out var left));
            Assert.Equal(3, left);

            // Written count 5 from two bytes repeats them as 1, 2, 1, 2, 1; the read of 4 gets the
            // 3 response bytes left and then 0xFF, the filler once the response is empty.
            Assert.Equal(Status.ONYX_OK, _master.MasterWriteRead(Address, 5, new byte[] { 1, 2 }, out var written, out var dataIn, 4));
            Assert.Equal(5, written);
            Assert.Equal(new byte[] { 12, 13, 14, 0xFF }, dataIn);
            _slave.SlaveRead(Address, 10, out var received, out _);
            Assert.Equal(new byte[] { 1, 2, 1, 2, 1 }, received);
        }

        [Fact]
        public void SetSpeed_ReportsTheRateApplied()
        {
            // The simulated adapter echoes the requested bit rate, so the applied speed equals the
            // requested one.
            Assert.Equal(Status.ONYX_OK, _master.SetSpeed(I2C_Speed.I2C_Speed_400kHz, out var applied));
            Assert.Equal(I2C_Speed.I2C_Speed_400kHz, applied);
        }

        [Fact]
        public void LongWriteAndRead_GoInPiecesAndArriveWhole()
        {
            var data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            Assert.Equal(Status.ONYX_OK, _master.MasterWrite(Address, data, data.Length, out var written));
            Assert.Equal(5000, written);
            _slave.SlaveRead(Address, 5000, out var received, out _);
            Assert.Equal(data, received);

            var response = data.Take(2048).ToArray();
            _slave.SlaveSetResponse(response, out _);
            // The response holds 2048 bytes, so the last 5000 - 2048 = 2952 bytes read are the
            // 0xFF filler.
            Assert.Equal(Status.ONYX_OK, _master.MasterRead(Address, 5000, out var read, out var readCount));
            Assert.Equal(5000, readCount);
            Assert.Equal(response.Concat(Enumerable.Repeat((byte)0xFF, 2952)), read);
        }

        [Fact]
        public void MasterWrite_WithNoSlaveAtTheAddress_IsNotAcknowledged()
        {
            Assert.Equal(Status.ONYX_ACKNOWLEDGE_ERROR, _master.MasterWrite(0x10, new byte[] { 1 }, 1, out _));
            // A read from an absent address still returns OK but with no bytes, since the adapter
            // replies no data for it.
            Assert.Equal(Status.ONYX_OK, _master.MasterRead(0x10, 5000, out _, out var readCount));
            Assert.Equal(0, readCount);

            Assert.Equal(Status.ONYX_OK, _slave.SlaveDisable());
            Assert.Equal(Status.ONYX_ACKNOWLEDGE_ERROR, _master.MasterWrite(Address, new byte[] { 1 }, 1, out _));
        }

        [Fact]
        public void BadData_IsRefusedBeforeAnythingIsSent()
        {
            Assert.Equal(Status.ONYX_NULL_OBJECT, _master.MasterWrite(Address, null, 1, out _));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _master.MasterWrite(Address, new byte[0], 1, out _));
            Assert.Equal(Status.ONYX_NULL_OBJECT, _master.MasterWriteRead(Address, 1, null, out _, out _, 1));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _master.MasterWriteRead(Address, 1, new byte[0], out _, out _, 1));
            Assert.Equal(Status.ONYX_NULL_OBJECT, _slave.SlaveSetResponse(null, out _));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _slave.SlaveSetResponse(new byte[0], out _));
            Assert.Equal(Status.ONYX_INVALID_ARGS, _master.MasterRead(Address, 0, out _, out _));

            // Above 2048 bytes, which the long test still accepts for a response, these calls
            // throw instead of returning a status.
            Assert.Throws<ArgumentException>(() => _master.MasterWriteRead(Address, 2049, new byte[] { 1 }, out _, out _, 1));
            Assert.Throws<InvalidDataException>(() => _slave.SlaveSetResponse(new byte[2049], out _));
        }

        [Fact]
        public void GetDisplayName_NamesEachSpeed()
        {
            Assert.Equal("100 kHz", I2C_Speed.I2C_Speed_100kHz.GetDisplayName());
            Assert.Equal("400 kHz", I2C_Speed.I2C_Speed_400kHz.GetDisplayName());
            Assert.Equal("1 MHz", I2C_Speed.I2C_Speed_1MHz.GetDisplayName());
            // A value outside the named speeds shows as its number.
            Assert.Equal("250000", ((I2C_Speed)250000).GetDisplayName());
        }
    }
}

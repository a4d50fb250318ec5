// Stand-in for the USB adapter behind the D2XX driver: two simulated adapters with fixed serial
// numbers that read the library's command frames and carry out its GPIO, I2C and SPI commands. They
// share one I2C bus and one SPI bus, so one adapter can be master and the other a slave.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FTD2XX_NET
{
    internal class Adapter
    {
        internal static readonly Adapter[] All = { new Adapter("SIM00001"), new Adapter("SIM00002") };

        // Command codes the adapter knows.
        const byte ConfigureSysDevice = 0x00, I2cSetBitRate = 0x03, I2cMasterRead = 0x04, I2cMasterWrite = 0x05,
            I2cMasterWriteRead = 0x06, I2cSlaveEnable = 0x07, I2cSlaveDisable = 0x08, I2cSlaveRead = 0x09,
            I2cSlaveWriteStat = 0x0A, I2cSlaveSetResponse = 0x0B, SpiSetBitRate = 0x0F, SpiMasterExchange = 0x11,
            SpiSlaveEnable = 0x12, SpiSlaveDisable = 0x13, SpiSlaveRead = 0x14, SpiSlaveSetResponse = 0x16,
            GpioSetDirection = 0x1E, GpioSetPull = 0x1F, GpioSetOutput = 0x20, GpioGet = 0x21;

        // Reply codes, as the library's Status numbers them.
        const int Ok = 0, InvalidParameter = -4, ConfigurationError = -6, AcknowledgeError = -7;

        // Commands sent as a header alone: their length is a count to read, not a data packet.
        static readonly byte[] HeaderOnly = { GpioGet, I2cMasterRead, I2cSlaveRead, I2cSlaveWriteStat, SpiSlaveRead };

        // Commands whose reply holds no StatusResponse or MessageLength; a refused one replies no data.
        static readonly byte[] NoStatusReply =
            { I2cSetBitRate, SpiSetBitRate, I2cMasterRead, I2cMasterWriteRead, I2cSlaveRead, SpiMasterExchange, SpiSlaveRead };

        static readonly byte[] OperationModes = { 0x03, 0x05, 0x06, 0x04 };

        internal readonly string SerialNumber;
        internal bool IsOpen;
        internal readonly Queue<byte> Output = new Queue<byte>();

        readonly List<byte> _input = new List<byte>();
        byte[] _header, _data;
        byte _mode, _direction, _pull, _outputLevels;
        int? _i2cAddress;
        bool _spiSlave;
        List<byte> _i2cReceived, _i2cResponse, _spiReceived, _spiResponse;

        Adapter(string serialNumber) => SerialNumber = serialNumber;

        /// <summary>
        /// Opening resets the adapter to its power-on state.
        /// </summary>
        internal void Open()
        {
            IsOpen = true;
            Output.Clear();
            _input.Clear();
            _header = _data = null;
            _mode = _direction = _pull = _outputLevels = 0;
            _i2cAddress = null;
            _spiSlave = false;
            _i2cReceived = new List<byte>();
            _i2cResponse = new List<byte>();
            _spiReceived = new List<byte>();
            _spiResponse = new List<byte>();
        }

        /// <summary>
        /// Takes bytes from the host: a 20-byte header, then the data packet where the command has
        /// one, then the ack byte, after which the command is carried out.
        /// </summary>
        internal void Receive(IEnumerable<byte> bytes)
        {
            _input.AddRange(bytes);
            while (true)
            {
                if (_header == null)
                {
                    if (_input.Count < 20) return;
                    _header = Take(_input, 20);
                    if (_header[1] == 1) Reply(Int(Ok), header: false);
                }
                else if (_data == null)
                {
                    var length = HeaderOnly.Contains(_header[0]) ? 0 : (int)BitConverter.ToUInt32(_header, 4);
                    if (_input.Count < length) return;
                    _data = Take(_input, length);
                }
                else
                {
                    if (_input.Count < 1) return;
                    _input.RemoveAt(0);
                    Execute(_header[0], BitConverter.ToUInt32(_header, 4), _header[8..], _data);
                    _header = _data = null;
                }
            }
        }

        void Execute(byte command, uint length, byte[] payload, byte[] data)
        {
            var family = command >= 0x03 && command <= 0x0B ? 0x01
                : command >= 0x0F && command <= 0x1A ? 0x02
                : command >= 0x1E && command <= 0x21 ? 0x04 : 0;
            if ((_mode & family) != family)
            {
                Reply(NoStatusReply.Contains(command) ? Array.Empty<byte>() : Int(ConfigurationError));
                return;
            }

            switch (command)
            {
                case ConfigureSysDevice:
                    var valid = OperationModes.Contains(data[0]);
                    if (valid) _mode = data[0];
                    Reply(Int(valid ? Ok : InvalidParameter));
                    break;
                case GpioSetDirection:
                    _direction = data[0];
                    Reply(Int(Ok));
                    break;
                case GpioSetPull:
                    _pull = data[0];
                    Reply(Int(Ok));
                    break;
                case GpioSetOutput:
                    _outputLevels = data[0];
                    Reply(Int(Ok));
                    break;
                case GpioGet:
                    Reply(new[] { (byte)((_outputLevels & _direction) | (_pull & ~_direction)) });
                    break;
                case I2cSetBitRate:
                case SpiSetBitRate:
                    Reply(data);
                    break;
                case I2cSlaveEnable:
                    _i2cAddress = payload[0];
                    Reply(Int(Ok));
                    break;
                case I2cSlaveDisable:
                    _i2cAddress = null;
                    Reply(Int(Ok));
                    break;
                case I2cMasterWrite:
                    var slave = I2cSlave(payload[0]);
                    slave?._i2cReceived.AddRange(data);
                    Reply(Int(slave == null ? AcknowledgeError : data.Length));
                    break;
                case I2cMasterRead:
                    slave = I2cSlave(payload[0]);
                    Reply(slave == null ? Array.Empty<byte>() : Clock(slave._i2cResponse, (int)length));
                    break;
                case I2cMasterWriteRead:
                    slave = I2cSlave(payload[0]);
                    slave?._i2cReceived.AddRange(data);
                    var written = slave == null ? 0 : data.Length;
                    var readLength = payload[2] | (payload[3] << 8);
                    Reply(slave == null ? Array.Empty<byte>() : Clock(slave._i2cResponse, readLength),
                        new[] { (byte)written, (byte)(written >> 8) });
                    break;
                case I2cSlaveRead:
                    Reply(Take(_i2cReceived, (int)Math.Min(length, _i2cReceived.Count)));
                    break;
                case I2cSlaveWriteStat:
                    Reply(Int(_i2cResponse.Count));
                    break;
                case I2cSlaveSetResponse:
                    _i2cResponse = data.ToList();
                    Reply(Int(data.Length));
                    break;
                case SpiSlaveEnable:
                case SpiSlaveDisable:
                    _spiSlave = command == SpiSlaveEnable;
                    Reply(Int(Ok));
                    break;
                case SpiMasterExchange:
                    var spiSlave = All.FirstOrDefault(a => a != this && a._spiSlave);
                    spiSlave?._spiReceived.AddRange(data);
                    Reply(Clock(spiSlave?._spiResponse ?? new List<byte>(), data.Length));
                    break;
                case SpiSlaveRead:
                    Reply(Take(_spiReceived, (int)Math.Min(length, _spiReceived.Count)));
                    break;
                case SpiSlaveSetResponse:
                    _spiResponse = data.ToList();
                    Reply(Int(data.Length));
                    break;
                default:
                    // SPI configuration: the adapter takes the setting and confirms it.
                    Reply(Int(Ok));
                    break;
            }
        }

        Adapter I2cSlave(byte address) => All.FirstOrDefault(a => a != this && a._i2cAddress == address);

        /// <summary>
        /// Clocks count bytes out of a response buffer, 0xFF once it is empty.
        /// </summary>
        static byte[] Clock(List<byte> response, int count)
        {
            var bytes = Take(response, Math.Min(count, response.Count));
            return bytes.Concat(Enumerable.Repeat((byte)0xFF, count - bytes.Length)).ToArray();
        }

        static byte[] Take(List<byte> bytes, int count)
        {
            var taken = bytes.GetRange(0, count).ToArray();
            bytes.RemoveRange(0, count);
            return taken;
        }

        static byte[] Int(int value) => BitConverter.GetBytes(value);

        /// <summary>
        /// Queues a reply: the 16-byte header (data length, then 12 bytes of response payload) and
        /// the data, or the data alone for a header confirmation.
        /// </summary>
        void Reply(byte[] data, byte[] responsePayload = null, bool header = true)
        {
            if (header)
            {
                var replyHeader = new byte[16];
                BitConverter.GetBytes(data.Length).CopyTo(replyHeader, 0);
                responsePayload?.CopyTo(replyHeader, 4);
                foreach (var b in replyHeader) Output.Enqueue(b);
            }

            foreach (var b in data) Output.Enqueue(b);
        }
    }
}

using FTD2XX_NET;
using onyx_dotnet_api.Helpers;
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace onyx_dotnet_api
{
    /// <summary>
    /// One adapter reached through the D2XX driver. The handles frame every command through it: a
    /// 20-byte header, an optional data packet, one ack byte, then a 16-byte reply header and the
    /// reply data.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Held by a handle for a whole command; the transport members below never take it.
        /// </summary>
        internal static readonly object CommandLock = new object();

        const byte Ack = 0x06;

        readonly FTDI _ftdi = new FTDI();

        /// <summary>
        /// The driver's device-list record, as read when the adapters were listed.
        /// </summary>
        public DeviceListInfoNode Info { get; }

        public string SerialNumber => Encoding.ASCII.GetString(Info.SerialNumber).TrimEnd('\0');

        public DeviceConnectionStatus ConnectionStatus => (DeviceConnectionStatus)Info.Flags;

        Device(DeviceListInfoNode info) => Info = info;

        /**
          * @brief Lists the adapters the driver sees, whether free or in use
          * @retval Returns one Device per adapter
          */
        public static Device[] ListDevices()
        {
            var ftdi = new FTDI();
            uint count = 0;
            if (ftdi.GetNumberOfDevices(ref count) != FTDI.FT_STATUS.FT_OK)
                throw new ReceptionFailedException("Could not read the number of devices");

            var nodes = new FTDI.FT_DEVICE_INFO_NODE[count];
            if (ftdi.GetDeviceList(nodes) != FTDI.FT_STATUS.FT_OK)
                throw new ReceptionFailedException("Could not read the device list");

            return nodes.Select(node => new Device(new DeviceListInfoNode
            {
                Flags = node.Flags,
                Type = node.Type,
                Id = node.ID,
                LocId = node.LocId,
                SerialNumber = ToBuffer(node.SerialNumber, 16),
                Description = ToBuffer(node.Description, 64),
                Handle = node.ftHandle
            })).ToArray();
        }

        /**
          * @brief Opens the adapter by its serial number
          * @retval Returns the status of the driver call
          */
        public Status Connect() => (Status)_ftdi.OpenBySerialNumber(SerialNumber);

        /**
          * @brief Closes the adapter
          * @retval Returns the status of the driver call
          */
        public Status Disconnect() => (Status)_ftdi.Close();

        /**
          * @brief Selects which of I2C, SPI and GPIO the adapter serves
          * @param mode : One of the OperationMode enumerators
          * @retval Returns the status of the command
          */
        public Status SetOperationMode(OperationMode mode)
        {
            lock (CommandLock)
            {
                var t = Task.Run(() =>
                {
                    var status = SendCommandHeader(Commands.CONFIGURE_SYS_DEVICE_COMMAND, 1, 0, 1);
                    if (!status.IsSuccess()) return status;

                    status = SendDataPacket(new byte[] { (byte)mode });
                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    SendAck();

                    var status = WaitResponse(out var byteMessage, out var messageLength);
                    if (messageLength != byteMessage.Length || !status.IsSuccess()) return status;

                    var responseStatus = BitFieldConverters.FromBytes<StatusResponse>(byteMessage);
                    return (Status)responseStatus.Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        internal Status SendCommandHeader(Commands command, uint length, byte address, byte receiveConfirmation)
        {
            var payload = new byte[12];
            payload[0] = address;
            return SendCommandHeader(command, length, payload, receiveConfirmation != 0);
        }

        internal Status SendCommandHeader(Commands command, uint length, byte address = 0,
            bool receiveConfirmationOnSuccessfulTransmission = true)
        {
            return SendCommandHeader(command, length, address, Convert.ToByte(receiveConfirmationOnSuccessfulTransmission));
        }

        /// <summary>
        /// Sends the header: code, confirmation flag, two zero bytes, length little-endian and the
        /// 12-byte payload. With confirmation the adapter's StatusResponse is returned.
        /// </summary>
        internal Status SendCommandHeader(Commands command, uint length, byte[] payload,
            bool receiveConfirmationOnSuccessfulTransmission = true)
        {
            var header = new byte[20];
            header[0] = (byte)command;
            header[1] = Convert.ToByte(receiveConfirmationOnSuccessfulTransmission);
            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(4), length);
            Array.Copy(payload, 0, header, 8, 12);

            var status = Write(header);
            if (!status.IsSuccess() || !receiveConfirmationOnSuccessfulTransmission) return status;

            var confirmation = new byte[4];
            status = Read(confirmation, Environment.TickCount64 + Timeouts.WaitAcknowledgeTimeout, out _);
            if (!status.IsSuccess()) return status;

            return (Status)BitFieldConverters.FromBytes<StatusResponse>(confirmation).Status;
        }

        internal Status SendDataPacket(byte[] data) => Write(data);

        /// <summary>
        /// Tells the adapter to carry out the command it has received.
        /// </summary>
        internal void SendAck()
        {
            if (!Write(new[] { Ack }).IsSuccess())
                throw new TransmissionFailedException("The acknowledge could not be sent");
        }

        internal Status WaitResponse(out byte[] data, out uint length) => WaitResponse(out data, out length, out _);

        /// <summary>
        /// Reads the reply header (data length, then the 12-byte responseData) and the data. data
        /// is sized from the header; length is the count that arrived.
        /// </summary>
        internal Status WaitResponse(out byte[] data, out uint length, out byte[] responseData)
        {
            var deadline = Environment.TickCount64 + Timeouts.WaitResponseTimeout;
            var header = new byte[16];
            data = Array.Empty<byte>();
            length = 0;

            var status = Read(header, deadline, out _);
            responseData = header[4..];
            if (!status.IsSuccess()) return status;

            data = new byte[BinaryPrimitives.ReadUInt32LittleEndian(header)];
            return Read(data, deadline, out length);
        }

        /// <summary>
        /// Splits data into consecutive pieces of at most size bytes.
        /// </summary>
        internal byte[][] SplitArray(byte[] data, uint size) => data.Chunk((int)size).ToArray();

        Status Write(byte[] buffer)
        {
            uint written = 0;
            var status = _ftdi.Write(buffer, buffer.Length, ref written);
            if (status != FTDI.FT_STATUS.FT_OK) return (Status)status;

            return written == buffer.Length ? Status.ONYX_OK : Status.ONYX_TRANSMISSION_FAILURE;
        }

        /// <summary>
        /// Fills buffer from the driver's receive queue, polling until it is full or the deadline
        /// passes.
        /// </summary>
        Status Read(byte[] buffer, long deadline, out uint received)
        {
            received = 0;
            while (received < buffer.Length)
            {
                uint available = 0;
                var status = _ftdi.GetRxBytesAvailable(ref available);
                if (status != FTDI.FT_STATUS.FT_OK) return (Status)status;

                if (available > 0)
                {
                    var chunk = new byte[Math.Min(available, buffer.Length - received)];
                    uint read = 0;
                    status = _ftdi.Read(chunk, (uint)chunk.Length, ref read);
                    if (status != FTDI.FT_STATUS.FT_OK) return (Status)status;

                    Array.Copy(chunk, 0, buffer, received, read);
                    received += read;
                }
                else if (Environment.TickCount64 > deadline)
                {
                    return Status.ONYX_TIMEOUT;
                }
                else
                {
                    Thread.Sleep(1);
                }
            }

            return Status.ONYX_OK;
        }

        static byte[] ToBuffer(string text, int size)
        {
            var buffer = new byte[size];
            var bytes = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(bytes, buffer, Math.Min(bytes.Length, size));
            return buffer;
        }
    }
}

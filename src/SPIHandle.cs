/*
 * Drives the SPI side of a Device through command round trips. Every command method holds the
 * static Device.CommandLock from its first write to the end of its reply, so another caller's
 * header, data, acknowledgement and response cannot interleave with its own. Each follows the same
 * order: SendCommandHeader, plus SendDataPacket when there is a payload, runs on a worker task
 * bounded by a timeout. Then SendAck is sent, and WaitResponse reads the reply. The reply bytes
 * are decoded through BitFieldConverters as StatusResponse, BitRate or MessageLength, or passed
 * back raw. The first failing step returns its Status and the later steps are skipped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using onyx_dotnet_api.Helpers;

namespace onyx_dotnet_api
{
    public class SPIHandle
    {
        /// <summary>
        /// Every method sends and receives through this one device.
        /// </summary>
        private readonly Device _device;

        public SPIHandle(Device device)
        {
            _device = device;
        }

        /// <summary>
        /// Packs polarity into bit 1 and phase into bit 0 of a single data byte. The result is the
        /// device's own StatusResponse code cast to Status, not just the transport status.
        /// </summary>
        public Status SetConfig(SPI_Polarity polarity = SPI_Polarity.POLARITY_RISING_FALLING,
            SPI_Phase phase = SPI_Phase.PHASE_SAMPLE_SETUP)
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                // Running the writes on a task lets the call give up after
                // SetConfigurationTimeout. The timeout only ends the wait; the task itself is not
                // cancelled.
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SET_CONFIG_COMMAND, 1);
                    if (!status.IsSuccess())
                        return status;

                    // FALLING_RISING (1) with SETUP_SAMPLE (1) gives (1 << 1) | 1 = 0x03. The
                    // defaults give 0x00.
                    var configuration = (byte) (((byte) polarity << 1) | ((byte) phase));
                    var data = new[] {configuration};

                    status = _device.SendDataPacket(data);
                    return status;
                });

                if (!task.Wait(Timeouts.SetConfigurationTimeout))
                    return Status.ONYX_TIMEOUT;
                // Result is read only after Wait returned true, so it does not block.
                if (task.Result != Status.ONYX_OK)
                    return task.Result;

                // In every method here the acknowledgement goes after the writes and before the
                // reply is read.
                _device.SendAck();

                status = _device.WaitResponse(out var readData, out uint _);
                if (status != Status.ONYX_OK)
                    return status;

                // A reply whose length is not 4 bytes decodes as 0, which is ONYX_OK. A 4-byte
                // reply holding -6 gives ONYX_CONFIGURATION_ERROR.
                status = (Status) BitFieldConverters.FromBytes<StatusResponse>(readData).Status;
                return status;
            }
        }

        /// <summary>
        /// Sends the enum's numeric value as the bit rate. The device's reply is returned as
        /// setSpeed.
        /// </summary>
        public Status SetSpeed(SPI_Speed speed, out SPI_Speed setSpeed)
        {
            lock (Device.CommandLock)
            {
                // Gives setSpeed a defined value on every early return, including timeouts and
                // failures.
                setSpeed = SPI_Speed.SPI_Speed_200kHz;
                Status status = Status.ONYX_OK;
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SET_BITRATE_COMMAND, 4);
                    if (status != Status.ONYX_OK)
                        return status;
                    // SPI_Speed_3MHz goes out as the uint 3125000.
                    var speedInBytes = BitFieldConverters.GetBytes(new BitRate {Value = (uint) speed});
                    status = _device.SendDataPacket(speedInBytes);

                    return status;
                });

                if (!task.Wait(Timeouts.SetConfigurationTimeout))
                    return Status.ONYX_TIMEOUT;
                if (task.Result != Status.ONYX_OK)
                    return task.Result;

                _device.SendAck();
                status = _device.WaitResponse(out var dataOut, out uint _);
                if (status != Status.ONYX_OK)
                    return status;

                var response = BitFieldConverters.FromBytes<BitRate>(dataOut);
                // The reported value is cast as it is, so it can be a number that no SPI_Speed
                // member names.
                setSpeed = (SPI_Speed) response.Value;
                return status;
            }
        }

        /// <summary>
        /// Sends 0 for LSB first or 1 for MSB first. The reply bytes are discarded and only
        /// WaitResponse's own status is returned.
        /// </summary>
        public Status SetBitOrder(SPI_BitOrder bitOrder)
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SET_BITORDER, 1);
                    if (status != Status.ONYX_OK)
                        return status;
                    status = _device.SendDataPacket(new[] {(byte) bitOrder});

                    return status;
                });

                if (!task.Wait(Timeouts.SetConfigurationTimeout))
                    return Status.ONYX_TIMEOUT;
                if (task.Result != Status.ONYX_OK)
                    return task.Result;

                _device.SendAck();
                status = _device.WaitResponse(out var _, out uint _);
                return status;
            }
        }

        /// <summary>
        /// Sends 0 for active low or 1 for active high. As in SetBitOrder, only WaitResponse's
        /// status is returned.
        /// </summary>
        public Status SetSlaveSelectPolarity(SPI_SS_Polarity ssPolarity)
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SET_SS_POLARITY, 1);
                    if (status != Status.ONYX_OK)
                        return status;
                    status = _device.SendDataPacket(new[] {(byte) ssPolarity});

                    return status;
                });

                if (!task.Wait(Timeouts.SetConfigurationTimeout))
                    return Status.ONYX_TIMEOUT;
                if (task.Result != Status.ONYX_OK)
                    return task.Result;

                _device.SendAck();
                status = _device.WaitResponse(out var _, out uint _);
                return status;
            }
        }

        /// <summary>
        /// Exchanges length bytes with slaveNum. Null or empty dataOut is rejected before the lock
        /// is taken. Up to 2048 bytes use one round trip. Longer requests send dataOut, repeated or
        /// cut to length, in 2048-byte pieces, each its own round trip.
        /// </summary>
        public Status MasterExchange(byte slaveNum, byte[] dataOut, out byte[] dataIn, int length,
            out int exchangedByteCount, int timeoutMs = Timeouts.WriteReadTimeout)
        {
            // The out values are set first, so every early return, including the argument checks,
            // leaves an empty array and a count of 0.
            dataIn = Array.Empty<byte>();
            exchangedByteCount = 0;
            Status status = Status.ONYX_OK;

            // Performs one exchange round trip for up to len bytes. It captures slaveNum and
            // timeoutMs, and it overwrites the outer status.
            Status WriteAndRead(byte[] transmitData, out byte[] readData, uint len, out int exchangedLength)
            {
                exchangedLength = 0;
                readData = Array.Empty<byte>();
                // A shorter buffer is repeated cyclically. For example, {0xA, 0xB} with len 5
                // becomes A B A B A. A longer buffer is cut to len by Take.
                if (len > transmitData.Length)
                {
                    var repeatedData = new byte[len];
                    for (var index = 0; index < len; index++)
                        repeatedData[index] = transmitData[index % transmitData.Length];
                    transmitData = repeatedData;
                }

                var task = Task.Run(() =>
                {
                    // slaveNum travels in the header, so each chunk addresses the same slave.
                    status = _device.SendCommandHeader(Commands.SPI_MASTER_EXCHANGE_COMMAND, len, slaveNum);
                    if (status != Status.ONYX_OK)
                        return status;

                    status = _device.SendDataPacket(transmitData.Take((int) len).ToArray());
                    return status;
                });

                // Unlike the configuration methods, this uses the caller's timeoutMs.
                if (!task.Wait(timeoutMs))
                    return Status.ONYX_TIMEOUT;
                if (task.Result != Status.ONYX_OK)
                    return task.Result;

                _device.SendAck();

                status = _device.WaitResponse(out readData, out uint receivedByteCount);
                if (status != Status.ONYX_OK)
                    return status;
                // The count is what WaitResponse reports and can be smaller than len.
                exchangedLength = (int) receivedByteCount;
                return status;
            }

            // These checks run before the lock is taken, so bad arguments never wait on another
            // caller.
            if (dataOut == null)
                return Status.ONYX_NULL_OBJECT;
            if (dataOut.Length == 0)
                return Status.ONYX_INVALID_ARGS;
            lock (Device.CommandLock)
            {
                // For 5000 bytes, the data is expanded to 5000 bytes first and then sent as 2048 +
                // 2048 + 904.
                if (length > 2048)
                {
                    var outArray = _device.SplitArray(
                        Enumerable.Range(0, length).Select(i => dataOut[i % dataOut.Length]).ToArray(), 2048);
                    var numberOfBytesWritten = 0;
                    // dataIn has the full requested length, so bytes the device did not return
                    // stay zero at the end.
                    dataIn = new byte[length];

                    foreach (var data in outArray)
                    {
                        var response = WriteAndRead(data, out var dataRead, (uint) data.Length, out var count);

                        // A failed chunk returns at once. dataIn keeps the chunks already copied,
                        // but exchangedByteCount stays 0.
                        if (response != Status.ONYX_OK)
                            return response;
                        // Capping count at the chunk size stops one reply from spilling into the
                        // next chunk's slot. Offsets follow the actual counts: if the first chunk
                        // returns 2000 bytes, the second is copied from index 2000.
                        count = Math.Min(count, data.Length);
                        Array.Copy(dataRead, 0, dataIn, numberOfBytesWritten, count);
                        numberOfBytesWritten += count;
                    }

                    exchangedByteCount = numberOfBytesWritten;
                    // status here is the last chunk's ONYX_OK, set by WriteAndRead.
                    return status;
                }

                // Lengths up to 2048, including 0, take a single round trip. A negative length
                // becomes a very large uint.
                return WriteAndRead(dataOut, out dataIn, (uint) length, out exchangedByteCount);
            }
        }

        /// <summary>
        /// Sends a header with no data and with the transmission confirmation turned off. The reply
        /// is decoded as the device's StatusResponse.
        /// </summary>
        public Status EnableMultiSlave()
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_MASTER_ENABLE_MULTISLAVE, 0,
                        receiveConfirmationOnSuccessfulTransmission: false);

                    return status;
                });
                if (task.Wait(Timeouts.SetConfigurationTimeout))
                {
                    // status equals task.Result here, because the task assigned status before
                    // returning it.
                    if (task.Result != Status.ONYX_OK)
                        return status;
                    _device.SendAck();
                    status = _device.WaitResponse(out var readData, out uint _);
                    if (status != Status.ONYX_OK)
                        return status;
                    return (Status) BitFieldConverters.FromBytes<StatusResponse>(readData).Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /// <summary>
        /// Same sequence as EnableMultiSlave, with the disable command.
        /// </summary>
        public Status DisableMultiSlave()
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;

                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_MASTER_DISABLE_MULTISLAVE, 0,
                        receiveConfirmationOnSuccessfulTransmission: false);
                    return status;
                });
                if (task.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (task.Result != Status.ONYX_OK)
                        return status;
                    _device.SendAck();
                    status = _device.WaitResponse(out var readData, out uint _);
                    if (status != Status.ONYX_OK)
                        return status;
                    return (Status) BitFieldConverters.FromBytes<StatusResponse>(readData).Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /// <summary>
        /// Same header-only sequence, enabling slave mode.
        /// </summary>
        public Status SlaveEnable()
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SLAVE_ENABLE_COMMAND, 0,
                        receiveConfirmationOnSuccessfulTransmission: false);

                    return status;
                });
                if (task.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (task.Result != Status.ONYX_OK)
                        return status;
                    _device.SendAck();
                    status = _device.WaitResponse(out var readData, out uint _);
                    if (status != Status.ONYX_OK)
                        return status;
                    return (Status) BitFieldConverters.FromBytes<StatusResponse>(readData).Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /// <summary>
        /// Same header-only sequence, disabling slave mode.
        /// </summary>
        public Status SlaveDisable()
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SLAVE_DISABLE_COMMAND, 0,
                        receiveConfirmationOnSuccessfulTransmission: false);
                    return status;
                });
                if (task.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (task.Result != Status.ONYX_OK)
                        return status;
                    _device.SendAck();
                    status = _device.WaitResponse(out var readData, out uint _);
                    if (status != Status.ONYX_OK)
                        return status;
                    return (Status) BitFieldConverters.FromBytes<StatusResponse>(readData).Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        public Status SlaveSetResponse(byte[] data, out int setResponseLength,
            int timeoutMs = Timeouts.SetConfigurationTimeout)
        {
            Status status = Status.ONYX_OK;
            setResponseLength = 0;
            // A null or empty buffer is rejected before locking.
            if (data == null)
                return Status.ONYX_NULL_OBJECT;
            if (data.Length == 0)
                return Status.ONYX_INVALID_ARGS;
            lock (Device.CommandLock)
            {
                // Oversized data throws instead of returning a Status. The lock is released as the
                // exception leaves.
                if (data.Length > 2048)
                    throw new System.IO.InvalidDataException("Data length can't be larger than 2048 bytes!");

                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SLAVE_SET_RESPONSE_COMMAND, (uint) data.Length);
                    if (status != Status.ONYX_OK)
                        return status;
                    status = _device.SendDataPacket(data);
                    return status;
                });
                if (task.Wait(timeoutMs))
                {
                    if (task.Result != Status.ONYX_OK)
                        return task.Result;

                    _device.SendAck();
                    status = _device.WaitResponse(out var readData, out uint _);
                    if (status != Status.ONYX_OK)
                        return status;

                    // A non-negative reply is the number of bytes the device accepted.
                    var numberOfBytesReceived = BitFieldConverters.FromBytes<MessageLength>(readData);

                    // A negative reply is a Status code. For example, -7 gives
                    // ONYX_ACKNOWLEDGE_ERROR with setResponseLength 0.
                    if (numberOfBytesReceived.Length < 0)
                    {
                        status = (Status) numberOfBytesReceived.Length;
                        setResponseLength = 0;
                        return status;
                    }

                    setResponseLength = numberOfBytesReceived.Length;
                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        public Status SlaveRead(int length, out byte[] dataIn, out int numberOfBytesReceived,
            int timeoutMs = Timeouts.WaitResponseTimeout)
        {
            dataIn = Array.Empty<byte>();
            numberOfBytesReceived = 0;
            Status status = Status.ONYX_OK;
            // Only zero is rejected. A negative length is cast to a large uint in the header.
            if (length == 0)
                return Status.ONYX_INVALID_ARGS;
            lock (Device.CommandLock)
            {
                // Only a header is sent, so timeoutMs bounds just that write. WaitResponse applies
                // its own wait.
                var task = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.SPI_SLAVE_READ_COMMAND, (uint) length,
                        receiveConfirmationOnSuccessfulTransmission: false);
                    return status;
                });
                if (task.Wait(timeoutMs))
                {
                    if (task.Result != Status.ONYX_OK)
                        return task.Result;

                    _device.SendAck();
                    status = _device.WaitResponse(out var readData, out uint receivedBytesCount);
                    if (status != Status.ONYX_OK)
                        return status;
                    // dataIn is the raw reply, and numberOfBytesReceived is WaitResponse's count.
                    dataIn = readData;
                    numberOfBytesReceived = (int) receivedBytesCount;
                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }
    }
}

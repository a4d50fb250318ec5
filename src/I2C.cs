using onyx_dotnet_api.Attributes;
using onyx_dotnet_api.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace onyx_dotnet_api
{
    /// <summary>
    /// Reads the DisplayAttribute on the enum member and falls back to the member name when there
    /// is none.
    /// </summary>
    public static class I2cExtensions
    {
        public static string GetDisplayName(this I2C_Speed speed)
        {
            var attr = (DisplayAttribute)speed
                .GetType()
                .GetMember(speed.ToString()).FirstOrDefault()
                ?.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault();

            return attr == null ? speed.ToString() : attr.DisplayName;
        }
    }

    /// <summary>
    /// All public operations take Device.CommandLock, so the chunking loops below run as one
    /// uninterrupted sequence of commands.
    /// </summary>
    public class I2CHandle
    {
        readonly Device _device;

        public I2CHandle(Device device) => this._device = device;

        /**
         * @brief Sets the speed of the I2C bus
         * The status will return BITRATE_OUT_OF_RANGE if setting the Bit rate failed
         * @param[in] speed : Must be one of the I2C_Speed enumerators
         * @param[out] setBitRate : Will return the actual bitrate that got set on the I2C bus
         * @retval Returns the status of the command
         */
        public Status SetSpeed(I2C_Speed speed, out I2C_Speed setBitRate)
        {
            lock (Device.CommandLock)
            {
                var status = Status.ONYX_OK;
                // Stays 0 unless the device answers, so a failure or timeout never reports a bit
                // rate.
                setBitRate = 0;
                var t = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.I2C_MASTER_SET_BITRATE_COMMAND, 4, 0, 1);
                    if (!status.IsSuccess()) return status;
                    // The speed enumerator's numeric value is sent as the 4-byte BitRate value
                    // announced in the header.
                    var speedAsBytes = BitFieldConverters.GetBytes(new BitRate { Value = (uint)speed });

                    status = _device.SendDataPacket(speedAsBytes);
                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    // The device replies with the rate actually applied, which may differ from the
                    // requested one; it is cast back to I2C_Speed even if no enumerator matches.
                    setBitRate = (I2C_Speed)(int)BitFieldConverters.FromBytes<BitRate>(byteMessage).Value;
                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Performs a write operation on the bus, writes the data bytes to this address and awaits a confirmation
          * @param[in] slaveAddress: The 7 bit address of the slave to write bytes to
          * @param[in] data: Pointer to a buffer where the data should be copied from
          * @param[in] numberOfBytesToWrite: The number of bytes that should be written on the bus
          * @param[out] numberOfBytesWritten: The number of bytes actually written on the bus
          * @param[in] repeatedStart: Determines whether the master should keep the bus busy after a complete transmission
            it will be a repeated start signal if there communications with other devices
          * @param[in] Int timeoutMs: Determines the timeout for waiting for the USB response after sending the command (default 5000ms)
          * @retval Returns the status of the command
          */
        public Status MasterWrite(byte slaveAddress, byte[] data, int numberOfBytesToWrite, out int numberOfBytesWritten,
            bool repeatedStart = false, int timeoutMs = Timeouts.WriteReadTimeout)
        {
            // Shared with the local MasterWrite below, which overwrites it on every chunk.
            var status = Status.ONYX_OK;
            numberOfBytesWritten = 0;

            var packetLength = 0;

            if (data == null)
            {
                return Status.ONYX_NULL_OBJECT;
            }
            if (data.Length == 0)
            {
                return Status.ONYX_INVALID_ARGS;
            }

            lock (Device.CommandLock)
            {
                // Padding extends data with bytes counting up from its last byte and wrapping at
                // 255, e.g. data {0x10} with 4 bytes to write sends 0x10, 0x11, 0x12, 0x13.
                if (numberOfBytesToWrite > data.Length) //Pad with values counting up from the last byte of the packet
                {
                    var listData = data.ToList();
                    var lastVal = listData.Last();

                    var i = 0;

                    for (var j = data.Length; j < numberOfBytesToWrite; j++)
                    {
                        listData.Add((byte)(lastVal + (byte)++i));
                    }
                    data = new byte[numberOfBytesToWrite];
                    Array.Copy(listData.ToArray(), 0, data, 0, numberOfBytesToWrite);
                }
                else if (numberOfBytesToWrite < data.Length)
                {
                    // A shorter count truncates to the first numberOfBytesToWrite bytes, so
                    // data.Length always matches the count from here on.
                    var tempData = data;
                    data = new byte[numberOfBytesToWrite];
                    Array.Copy(tempData, 0, data, 0, numberOfBytesToWrite);
                }

                //Write in chunks of 2kb bytes or less
                if (numberOfBytesToWrite > 2048)
                {

                    // A transfer over 2048 bytes is split into pieces of at most 2048 bytes, each
                    // sent as its own write command, e.g. 5000 bytes go as 2048, 2048 and 904.
                    var bytes = _device.SplitArray(data, 2048u);

                    var bytesSent = 0; //Initial value

                    foreach (var tx in bytes)
                    {
                        // Each chunk carries the same repeatedStart flag, because the local
                        // function reads it from the enclosing parameters.
                        status = MasterWrite(slaveAddress, tx, tx.Length, out packetLength);
                        if (!status.IsSuccess()) return status;

                        bytesSent += packetLength;
                        // Stops once the device reports at least the requested total, even if
                        // chunks remain.
                        if (numberOfBytesToWrite <= bytesSent)
                        {
                            break;
                        }
                    }

                    numberOfBytesWritten = bytesSent;
                    return status;
                }

                // The public timeoutMs bounds each individual chunk, not the whole transfer.
                return MasterWrite(slaveAddress, data, numberOfBytesToWrite, out numberOfBytesWritten);
            }

            // Sends one write command of at most 2048 bytes and reports the count the device
            // acknowledges.
            Status MasterWrite(byte address, byte[] dataPacket, int numOfBytes, out int writtenPacketLength)
            {
                writtenPacketLength = 0;

                var t = Task.Run(() =>
                {
                    // The 12-byte header payload carries the address in byte 0, the start/stop
                    // flags in byte 1 and repeatedStart in byte 4; other bytes stay zero.
                    var payload = new byte[12];
                    payload[0] = slaveAddress;
                    payload[1] = 0x01;      // Start Bit. => [1] Generate Start and just Write | [2] Generate Start and Shall it Read | [4] Generate Stop at Last Byte | [8] Fast Write-Read
                    payload[4] = Convert.ToByte(repeatedStart); // => [0] Generate Stop Bit | [1] Generate Stop Bit

                    status = _device.SendCommandHeader(Commands.I2C_MASTER_WRITE_COMMAND, (uint)numOfBytes, payload);

                    if (!status.IsSuccess())
                    {
                        return status;
                    }

                    status = _device.SendDataPacket(dataPacket.Take(numOfBytes).ToArray());

                    return status;
                });

                if (t.Wait(timeoutMs))
                {
                    if (!t.Result.IsSuccess())
                    {
                        return t.Result;
                    }

                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    // The response is a signed length: zero or more is the byte count written, a
                    // negative value is a Status code.
                    var response = BitFieldConverters.FromBytes<MessageLength>(byteMessage);
                    writtenPacketLength = response.Length;
                    if (writtenPacketLength < 0)
                    {
                        status = (Status)writtenPacketLength; //Return Error
                    }

                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }


        /**
          * @brief Performs a read operation on the bus, reads the data bytes and returns to the client
          * @param[in] slaveAddress: The 7 bit address of the slave to read bytes from
          * @param[in] length: The number of bytes that should be read from the I2C bus
          * In case length is smaller than the actual number of bytes present on the bus, the last bytes will be dropped.
          * @param[out] dataIn: The read data
          * @param[out] numberOfBytesRead: The exact number of bytes read from the I2C bus
          * In case length is smaller than the actual number of bytes present on the bus, the last bytes will be dropped.
          * @param[in] repeatedStart: Determines whether the master should keep the bus busy after a complete transmission
            it will be a repeated start signal if there communications with other devices
          * @param[in] Int timeoutMs: Determines the timeout for waiting for the USB response after sending the command (default 5000ms)
          * @retval Returns the status of the command
          */
        public Status MasterRead(byte slaveAddress, int length, out byte[] dataIn, out int numberOfBytesRead,
            bool repeatedStart = false, int timeoutMs = Timeouts.WriteReadTimeout)
        {
            var status = Status.ONYX_OK;
            // dataIn is allocated before validation, so with length 0 the caller gets an empty
            // array and ONYX_INVALID_ARGS.
            dataIn = new byte[length];
            var bytesRead = 0;
            numberOfBytesRead = 0;

            if (length == 0)
            {
                return Status.ONYX_INVALID_ARGS;
            }

            lock (Device.CommandLock)
            {
                //If a very long range of data is expected. Read in chunks of 2048 bytes
                if (length > 2048)
                {
                    // Each pass reads at most 2048 bytes and advances by the count the device
                    // actually returned, e.g. 5000 bytes take 2048, 2048 and 904.
                    while (bytesRead != length)
                    {
                        var bytesToRead = length - bytesRead < 2048 ? length - bytesRead : 2048;
                        status = MasterRead((uint)bytesToRead, out var byteList, out var messageLength);
                        if (!status.IsSuccess()) return status;
                        // Copies at most the bytes asked for; a pass that returns no bytes ends the
                        // read short.
                        if (messageLength == 0) break;
                        messageLength = Math.Min(messageLength, bytesToRead);
                        Array.Copy(byteList, 0, dataIn, bytesRead, messageLength);
                        bytesRead += messageLength;
                    }

                    numberOfBytesRead = bytesRead;
                    return status;
                }

                // A single read replaces the preallocated dataIn with the device's response
                // buffer, so its length follows the reply rather than length.
                return MasterRead((uint)length, out dataIn, out numberOfBytesRead);
            }

            // Issues one read header without a data packet; the requested length travels in the
            // header.
            Status MasterRead(uint len, out byte[] responseBytes, out int readPacketLength)
            {
                readPacketLength = 0;
                responseBytes = Array.Empty<byte>();
                var t = Task.Run(() =>
                {
                    var payload = new byte[12];
                    payload[0] = slaveAddress;
                    payload[1] = 0x00;      // Start Bit. => [1] Generate Start and just Write | [2] Generate Start and Shall it Read | [4] Generate Stop at Last Byte | [8] Fast Write-Read
                    payload[4] = Convert.ToByte(repeatedStart); // => [0] Generate Stop Bit | [1] Generate Stop Bit


                    status = _device.SendCommandHeader(Commands.I2C_MASTER_READ_COMMAND, len, payload);

                    return status;
                });

                if (t.Wait(timeoutMs))
                {
                    if (!t.Result.IsSuccess())
                    {
                        return t.Result;
                    }

                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);

                    if (!status.IsSuccess()) return status;

                    responseBytes = byteMessage;
                    readPacketLength = (int)messageLength;

                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Performs a write-read operation on the I2C slave with given address. If the slave has no bytes available for reading, will stall until bytes have become available within the slave to read from
          * In case general call address is given, no read is possible.
          * @param[in] slaveAddress: The 7 bit address of the slave to write to and read from
          * @param[in] numberOfBytesToWrite: The number of bytes to write to the device
          * @param[in] writeData: Pointer to a buffer where the write data is copied from
          * @param[out] numberOfBytesWritten: Returns the number of bytes actually written to the slave device
          * In case the Write `LEN` exceeds the length of `DATA_BUFFER` then the remaining data is sent by repeating the `DATA_BUFFER` from the beginning
          * @param[out] dataIn: Pointer to a buffer where the read data will be stored
          * @param[in] readLength: Number of bytes to read from the slave side. In case addressFld.bits.addrMode is zero for 7 bit addressing, the device controller does not support reading from general call addresses (Address 0x00)
          * In case read LEN is greater than `MAX_DATA`, the ACK bit will be dropped during the continuous read process
          * @param[in] repeatedStart: Determines whether the master should keep the bus busy after a complete transmission
            it will be a repeated start signal if there communications with other devices
          * @param[in] Int timeoutMs: Determines the timeout for waiting for the USB response after sending the command (default 5000ms)
          * @retval Returns the status of the command
          */
        public Status MasterWriteRead(byte slaveAddress, int numberOfBytesToWrite, byte[] writeData,
            out int numberOfBytesWritten, out byte[] dataIn, int readLength, bool repeatedStart = false, int timeoutMs = Timeouts.WriteReadTimeout)
        {
            // Over-long requests throw here, before the null and empty checks, which return a
            // status instead.
            if (numberOfBytesToWrite > 2048 || readLength > 2048)
                throw new ArgumentException("Number of bytes to write or read from cannot be larger than 2048 bytes");

            var status = Status.ONYX_OK;
            dataIn = Array.Empty<byte>();
            numberOfBytesWritten = 0;

            if (writeData == null)
            {
                return Status.ONYX_NULL_OBJECT;
            }
            // writeData.Length over 2048 is rejected even when numberOfBytesToWrite is smaller.
            if (writeData.Length == 0 || writeData.Length > 2048 || readLength > 2048)
            {
                return Status.ONYX_INVALID_ARGS;
            }

            lock (Device.CommandLock)
            {
                status = MasterWriteRead(writeData, out dataIn, (uint)numberOfBytesToWrite, readLength, out var numberOfBytesProcessed, out numberOfBytesWritten);

                return status;

            }

            Status MasterWriteRead(byte[] transmitData, out byte[] readData, uint writeLen, int readLen, out int numberOfBytesProcessed, out int writtenBytes)
            {
                readData = Array.Empty<byte>();
                numberOfBytesProcessed = 0;
                writtenBytes = 0;

                // A write count longer than the buffer repeats the buffer from the start, e.g.
                // {1,2} with writeLen 5 sends 1,2,1,2,1.
                if (writeLen > transmitData.Length)
                {
                    var transmitterDataCopy = new byte[writeLen];
                    for (uint i = 0; i < writeLen; i++)
                    {
                        transmitterDataCopy[i] = transmitData[i % transmitData.Length];
                    }
                    transmitData = transmitterDataCopy;
                }

                var t = Task.Run(() =>
                 {
                     var payload = new byte[12];
                     payload[0] = slaveAddress;
                     payload[1] = 0x01;      // Start Bit. => [1] Generate Start and just Write | [2] Generate Start and Shall it Read | [4] Generate Stop at Last Byte | [8] Fast Write-Read
                     // The read length goes little-endian in bytes 2 and 3, e.g. 300 becomes 0x2C,
                     // 0x01.
                     payload[2] = (byte)(readLen & 0xFF);
                     payload[3] = (byte)((readLen >> 8) & 0xFF);
                     payload[4] = Convert.ToByte(repeatedStart); //=> [0] Generate Stop Bit | [1] Generate Stop Bit


                     status = _device.SendCommandHeader(Commands.I2C_MASTER_WRITE_READ_COMMAND, writeLen, payload);
                     if (!status.IsSuccess()) return status;

                     status = _device.SendDataPacket(transmitData.Take((int)writeLen).ToArray());
                     return status;
                 });

                if (t.Wait(timeoutMs))
                {
                    if (!t.Result.IsSuccess())
                    {
                        return t.Result;
                    }

                    _device.SendAck();

                    status = _device.WaitResponse(out readData, out var messageLength, out var responseData);
                    if (!status.IsSuccess()) return status;

                    numberOfBytesProcessed = (int)messageLength;
                    // Bytes 0 and 1 of the response hold the written count little-endian, e.g.
                    // 0x10, 0x02 gives 528.
                    writtenBytes = (responseData[1] << 8) | responseData[0];

                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Changes the mode of the I2C Controller to ‘Slave’ and sets the slave address specified with the ADDR field in the command
          * @param[in] slaveAddress: The 7-bit address programmed to the device controller
          * @retval Returns the status of the command
          */
        public Status SlaveEnable(byte slaveAddress)
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var t = Task.Run(() =>
                {
                    // The slave address goes in the header's address field with no data packet
                    // following.
                    status = _device.SendCommandHeader(Commands.I2C_SLAVE_ENABLE_COMMAND, 0, slaveAddress, 0);

                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    var response = BitFieldConverters.FromBytes<StatusResponse>(byteMessage);
                    return (Status)response.Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Changes the mode of the I2C bus Controller to 'Master'
          * @retval Returns the status of the command
          */
        public Status SlaveDisable()
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var t = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.I2C_SLAVE_DISABLE_COMMAND, 0, 0, 1);

                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    var response = BitFieldConverters.FromBytes<StatusResponse>(byteMessage);
                    return (Status)response.Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Reads data from a master device
          * @param[in] slaveAddress: The 7-bit address programmed to the device controller
          * @param[in] length: The number of bytes to read
          * In case read LEN is greater than `MAX_DATA`, the ACK bit will be dropped during the continuous read process
          * @param[out] dataIn: Pointer to a buffer where the read data will be stored
          * @param[out] numberOfBytesRead: Returns the number of bytes that have actually been read from the internal buffer
          * @param[in] Int timeoutMs: Determines the timeout for waiting for the USB response after sending the command (default 5000ms)
          * @retval Returns the status of the command
          */
        public Status SlaveRead(byte slaveAddress, int length, out byte[] dataIn, out uint numberOfBytesRead, int timeoutMs = Timeouts.WaitResponseTimeout)
        {
            Status status = Status.ONYX_OK;

            dataIn = Array.Empty<byte>();
            numberOfBytesRead = 0;

            if (length == 0)
            {
                return Status.ONYX_INVALID_ARGS;
            }

            lock (Device.CommandLock)
            {
                var t = Task.Run(() =>
                {
                    // The requested length and the address are sent in the header; the reply
                    // buffer becomes dataIn as returned.
                    status = _device.SendCommandHeader(Commands.I2C_SLAVE_READ_COMMAND, (uint)length, slaveAddress, 0);

                    return status;
                });

                if (t.Wait(timeoutMs))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    dataIn = byteMessage; //The read data
                    numberOfBytesRead = messageLength; //Number of bytes read

                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief The set of data from the host is not sent to the master device immediately. The host device may form a whole packet without affecting the master. It can also be used to update data partially.
          * @param[in] data: Pointer to a buffer where the data to be set is read from
          * @param[out] numberOfBytesSet: Returns the number of bytes that have actually been set succesfully
          * @param[in] Int timeoutMs: Determines the timeout for waiting for the USB response after sending the command (default 5000ms)
          * @retval Returns the status of the command
          */
        public Status SlaveSetResponse(byte[] data, out uint numberOfBytesSet, int timeoutMs = Timeouts.SetConfigurationTimeout)
        {
            Status status = Status.ONYX_OK;
            numberOfBytesSet = 0;

            if (data == null)
            {
                return Status.ONYX_NULL_OBJECT;
            }
            if (data.Length == 0)
            {
                return Status.ONYX_INVALID_ARGS;
            }

            lock (Device.CommandLock)
            {
                // The size check is made inside the lock, so it throws while holding it; the lock
                // statement releases it on the way out.
                if (data.Length > 2048)
                {
                    throw new InvalidDataException("Data length can't be larger than 2048 bytes!");
                }

                var t = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.I2C_SLAVE_SET_RESPONSE_COMMAND, (uint)data.Length, 0, 1);
                    if (!status.IsSuccess()) return status;

                    status = _device.SendDataPacket(data);
                    return status;
                });

                if (t.Wait(timeoutMs))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    // A negative length replaces status with that error code, otherwise it is the
                    // count stored.
                    var response = BitFieldConverters.FromBytes<MessageLength>(byteMessage);
                    if (response.Length < 0)
                    {
                        status = (Status)response.Length; //Return Error
                    }
                    else
                    {
                        numberOfBytesSet = (uint)response.Length;
                    }
                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Get the number of bytes present in the response buffer
          * @param[out] writeStatistics: Pointer to a buffer where the number of bytes that are in the response buffer will be stored
          * @param[in] Int timeoutMs: Determines the timeout for waiting for the USB response after sending the command (default 5000ms)
          * @retval Returns the status of the command
          */
        public Status SlaveWriteStats(out int writeStatistics, int timeoutMs = Timeouts.WaitResponseTimeout)
        {
            lock (Device.CommandLock)
            {
                writeStatistics = 0;
                Status status = Status.ONYX_OK;
                var t = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.I2C_SLAVE_WRITE_STAT_COMMAND, 1, 0, 0);

                    return status;
                });

                if (t.Wait(timeoutMs))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    // A non-negative value is the number of bytes in the response buffer; a
                    // negative value is returned as a Status.
                    var response = BitFieldConverters.FromBytes<MessageLength>(byteMessage);
                    writeStatistics = response.Length; //Return Count

                    if (writeStatistics < 0)
                    {
                        return (Status)writeStatistics; //Return Error
                    }

                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }
    }
}

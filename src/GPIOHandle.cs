using onyx_dotnet_api.Helpers;
using System.Threading.Tasks;

namespace onyx_dotnet_api
{
    /// <summary>
    /// Each command runs the same sequence under Device.CommandLock: header and data are sent on a
    /// worker task bounded by a 5000 ms wait, then an ack is sent and the device response is read
    /// and decoded.
    /// </summary>
    public class GPIOHandle
    {
        readonly Device _device;
        
        public GPIOHandle(Device device) => this._device = device;

        /**
        * @brief Sets For each I/O Pin the direction (input/output)
        * @param Mask: Mask to select which pins should be set, i.e. Mask = 0x05 will set GPIO[0] and GPIO[2]
        * @retval Returns the status of the command
        */
        public Status SetDirection(byte mask)
        {
            // The shared static lock keeps header, data, ack and response of one command from
            // interleaving with a command issued by another handle on the same process.
            lock (Device.CommandLock)
            {
                // The send runs on a task so a stalled USB write can be abandoned after the
                // timeout instead of blocking the caller indefinitely.
                var t = Task.Run(() =>
                {
                    var status = _device.SendCommandHeader(Commands.GPIO_SET_DIRECTION_COMMAND, 1, 0, 1);
                    if (!status.IsSuccess()) return status;

                    status = _device.SendDataPacket(new byte[] { mask });
                    return status;
                });

                // On timeout the task is not cancelled and may still finish sending after
                // ONYX_TIMEOUT has been returned.
                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    // The ack is sent only after the whole command went out successfully; a failed
                    // send returns before the device is told to respond.
                    _device.SendAck();

                    var status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    // A short response, or a failed wait, returns the wait status without decoding
                    // the status field.
                    if (messageLength != byteMessage.Length || !status.IsSuccess()) return status;


                    var responseStatus = BitFieldConverters.FromBytes<StatusResponse>(byteMessage);
                    return (Status)responseStatus.Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Configures the pull level for each I/O pin
          * @param mask : Mask to select which pins should be set, i.e. Mask = 0x05 will set GPIO[0] and GPIO[2]
          * @retval Returns the status of the command
          */
        public Status SetPull(byte mask)
        {
            lock (Device.CommandLock)
            {
                var t = Task.Run(() =>
                {
                    var status = _device.SendCommandHeader(Commands.GPIO_SET_PULL_COMMAND, 1, 0, 1);
                    if (!status.IsSuccess()) return status;

                    status = _device.SendDataPacket(new byte[] { mask });
                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    var status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (messageLength != byteMessage.Length || !status.IsSuccess()) return status;


                    var responseStatus = BitFieldConverters.FromBytes<StatusResponse>(byteMessage);
                    return (Status)responseStatus.Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }
        
        /**
          * @brief Read the input state of all GPIO Pins
          * @param mask : Mask returned containing the current values of all GPIO pins
          * @retval Returns the status of the command
          */
        public Status Read(out byte mask)
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                mask = 0;

                var t = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.GPIO_GET_COMMAND, 0, 0, 0);
                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    if (!status.IsSuccess()) return status;

                    // A one-byte response is the pin state; any other length is decoded as a
                    // status response, so a device error lands in the return value and mask stays
                    // 0.
                    if (messageLength == 1)
                        mask = byteMessage[0];
                    else
                        status = (Status)BitFieldConverters.FromBytes<StatusResponse>(byteMessage).Status;
                    return status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }

        /**
          * @brief Set the pins that have been configured as output to either 1 or 0
          * @param mask : Mask to select which pins should be set, i.e. Mask = 0x05 will set GPIO[0] and GPIO[2]
          * @retval Returns the status of the command
          */
        public Status SetOutput(byte mask)
        {
            lock (Device.CommandLock)
            {
                Status status = Status.ONYX_OK;
                var t = Task.Run(() =>
                {
                    status = _device.SendCommandHeader(Commands.GPIO_SET_OUTPUT_COMMAND, 1, 0, 1);
                    if (!status.IsSuccess()) return status;

                    status = _device.SendDataPacket(new byte[] { mask });
                    return status;
                });

                if (t.Wait(Timeouts.SetConfigurationTimeout))
                {
                    if (!t.Result.IsSuccess()) return t.Result;
                    _device.SendAck();

                    status = _device.WaitResponse(out var byteMessage, out var messageLength);
                    // Here the response length is not compared with the buffer before decoding,
                    // unlike SetDirection and SetPull.
                    if (!status.IsSuccess()) return status;

                    var response = BitFieldConverters.FromBytes<StatusResponse>(byteMessage);
                    return (Status)response.Status;
                }

                return Status.ONYX_TIMEOUT;
            }
        }
    }
}

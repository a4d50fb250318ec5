/*
 * Device connection states, with gaps between the raw values 0, 2 and 3.
 */
namespace onyx_dotnet_api
{
    public enum DeviceConnectionStatus
    {
        DEVICE_UNKNOWN = 0x00000000,
        DEVICE_READY = 0x00000002,
        DEVICE_IN_USE = 0x00000003
    }
}

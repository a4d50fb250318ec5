namespace onyx_dotnet_api
{
    /// <summary>
    /// Device replies (StatusResponse, or a negative MessageLength) are cast straight into this
    /// enum. Driver code 6 and codes 11 to 15 have no member.
    /// </summary>
    public enum Status
    {
        // onyx-c-api status codes
        ONYX_OK = 0,
        ONYX_ERROR = -1,
        ONYX_TIMEOUT = -2,
        ONYX_NULL_OBJECT = -3,
        ONYX_INVALID_PARAMETER = -4,
        ONYX_TRANSMISSION_FAILURE = -5,
        ONYX_CONFIGURATION_ERROR = -6,
        ONYX_ACKNOWLEDGE_ERROR = -7,

        // ftd2xx underlying driver status codes
        ONYX_INVALID_HANDLE = 1,
        ONYX_NOT_FOUND,
        ONYX_NOT_OPENED,
        ONYX_IO_ERROR,
        ONYX_INSUFFICIENT_RESOURCES,
        ONYX_INVALID_BAUD_RATE = 7,
        ONYX_NOT_OPENED_FOR_ERASE,
        ONYX_NOT_OPENED_FOR_WRITE,
        ONYX_FAILED_TO_WRITE,
        ONYX_INVALID_ARGS = 16,
        ONYX_NOT_SUPPORTED,
        ONYX_OTHER_ERROR
    }
}

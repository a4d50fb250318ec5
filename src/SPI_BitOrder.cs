/*
 * SPI bit order. SetBitOrder sends the value as one byte.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum SPI_BitOrder
    {
        [Display("LSB First")] LSBFirst = 0,
        [Display("MSB First", 1)] MSBFirst
    }
}

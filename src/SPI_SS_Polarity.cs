/*
 * Slave-select polarity. SetSlaveSelectPolarity sends it as one byte.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum SPI_SS_Polarity
    {
        [Display("Active Low")] ActiveLow = 0,
        [Display("Active High", 1)] ActiveHigh
    }
}

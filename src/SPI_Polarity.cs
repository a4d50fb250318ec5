/*
 * SPI clock polarity. SetConfig packs it into bit 1.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum SPI_Polarity
    {
        [Display("Rising/Falling")] POLARITY_RISING_FALLING = 0,
        [Display("Falling/Rising")] POLARITY_FALLING_RISING
    }
}

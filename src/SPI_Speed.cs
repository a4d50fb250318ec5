/*
 * SPI bit rates that SetSpeed sends as their raw numbers. The device's reply is cast back into
 * this type. The values double from 195000 up to 1560000, then from 3125000 up to 25000000.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum SPI_Speed
    {
        [Display("200 kHz")] SPI_Speed_200kHz = 195000,
        [Display("400 kHz", 1)] SPI_Speed_400kHz = 390000,
        [Display("800 kHz", 2)] SPI_Speed_800kHz = 780000,
        [Display("1.6 MHz", 3)] SPI_Speed_1600kHz = 1560000,
        [Display("3 MHz", 4)] SPI_Speed_3MHz = 3125000,
        [Display("6 MHz", 5)] SPI_Speed_6MHz = 6250000,
        [Display("12 MHz", 6)] SPI_Speed_12MHz = 12500000,
        [Display("25 MHz", 7)] SPI_Speed_25MHz = 25000000
    }
}

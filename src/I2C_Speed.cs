/*
 * I2C bus speeds in display order. The numeric values differ from the labelled rates.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum I2C_Speed
    {
        [Display("100 kHz")] I2C_Speed_100kHz = 102000,
        [Display("400 kHz", 1)] I2C_Speed_400kHz = 580000,
        [Display("1 MHz", 2)] I2C_Speed_1MHz = 1480000,
    }
}

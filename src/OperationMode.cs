/*
 * Pin-use modes built from bits 0x01, 0x02 and 0x04. Their values are 3, 5, 6 and 4.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum OperationMode
    {
        [Display("I2C/SPI", 0, "I2C and SPI")] I2C_SPI = 0x02 | 0x01,
        [Display("I2C/GPIO", 1)] I2C_GPIO = 0x04 | 0x01,
        [Display("SPI/GPIO", 2)] SPI_GPIO = 0x04 | 0x02,
        [Display("GPIO", 3)] GPIO = 0x04,
    }
}

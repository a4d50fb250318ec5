/*
 * One bit per header pin, from 0x01 to 0x20, so masks can be ORed together. Each label gives the
 * pin number and its shared function.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum GPIO_Masks
    {
        [Display("#1/I2C SCL")] GPIO_1_I2C_SCL = 0x00000001,
        [Display("#3/I2C SDA")] GPIO_3_I2C_SDA = 0x00000002,
        [Display("#5/SPI MISO")] GPIO_5_SPI_MISO = 0x00000004,
        [Display("#7/SPI SCK")] GPIO_7_SPI_SCK = 0x00000008,
        [Display("#8/SPI MOSI")] GPIO_8_SPI_MOSI = 0x00000010,
        [Display("#9/SPI SS")] GPIO_9_SPI_SS = 0x00000020,
    }
}

/*
 * Lists the command codes sent as the first argument of Device.SendCommandHeader. The codes are
 * not declared in numeric order: the SPI slave group 0x12 to 0x16 comes after the master group
 * that ends at 0x1A. The DFU entry is written as decimal 99, not hex.
 */
namespace onyx_dotnet_api
{
    internal enum Commands
    {
        CONFIGURE_SYS_DEVICE_COMMAND = 0x00,
        ASYNCHRONOUS_POLL_COMMAND = 0x01,
        SLEEP_COMMAND = 0x02,

        /// <summary>
        /// Decimal 99, which is 0x63.
        /// </summary>
        ENTER_DFU_MODE_COMMAND = 99,

        I2C_MASTER_SET_BITRATE_COMMAND = 0x03,
        I2C_MASTER_READ_COMMAND = 0x04,
        I2C_MASTER_WRITE_COMMAND = 0x05,
        I2C_MASTER_WRITE_READ_COMMAND = 0x06,
        I2C_SLAVE_ENABLE_COMMAND = 0x07,
        I2C_SLAVE_DISABLE_COMMAND = 0x08,
        I2C_SLAVE_READ_COMMAND = 0x09,
        I2C_SLAVE_WRITE_STAT_COMMAND = 0x0A,
        I2C_SLAVE_SET_RESPONSE_COMMAND = 0x0B,

        SPI_SET_BITRATE_COMMAND = 0x0F,
        SPI_SET_CONFIG_COMMAND = 0x10,
        SPI_MASTER_EXCHANGE_COMMAND = 0x11,
        SPI_MASTER_ENABLE_MULTISLAVE = 0x17,
        SPI_MASTER_DISABLE_MULTISLAVE = 0x18,
        SPI_SET_BITORDER = 0x19,
        SPI_SET_SS_POLARITY = 0x1A,

        SPI_SLAVE_ENABLE_COMMAND = 0x12,
        SPI_SLAVE_DISABLE_COMMAND = 0x13,
        SPI_SLAVE_READ_COMMAND = 0x14,
        SPI_SLAVE_WRITE_STAT_COMMAND = 0x15,
        SPI_SLAVE_SET_RESPONSE_COMMAND = 0x16,

        GPIO_SET_DIRECTION_COMMAND = 0x1E,
        GPIO_SET_PULL_COMMAND = 0x1F,
        GPIO_SET_OUTPUT_COMMAND = 0x20,
        GPIO_GET_COMMAND = 0x21,

        /// <summary>
        /// Shares the value 0x06 with I2C_MASTER_WRITE_READ_COMMAND, so the two compare equal.
        /// </summary>
        CONFIGURE_MESSAGE_LENGTH = 0x06
    }
}

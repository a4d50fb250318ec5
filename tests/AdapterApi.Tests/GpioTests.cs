/*
 * Checks GPIO reads on the master adapter and the statuses given before it is opened.
 */
using onyx_dotnet_api;
using Xunit;

namespace AdapterApi.Tests
{
    public class GpioTests : AdapterTest
    {
        [Fact]
        public void Read_GivesOutputLevelsOfOutputsAndPullsOfInputs()
        {
            Connect(OperationMode.GPIO);
            var gpio = new GPIOHandle(Master);

            Assert.Equal(Status.ONYX_OK, gpio.SetDirection((byte)(GPIO_Masks.GPIO_1_I2C_SCL | GPIO_Masks.GPIO_3_I2C_SDA | GPIO_Masks.GPIO_5_SPI_MISO)));
            Assert.Equal(Status.ONYX_OK, gpio.SetPull((byte)(GPIO_Masks.GPIO_8_SPI_MOSI | GPIO_Masks.GPIO_9_SPI_SS | GPIO_Masks.GPIO_3_I2C_SDA)));
            Assert.Equal(Status.ONYX_OK, gpio.SetOutput((byte)(GPIO_Masks.GPIO_1_I2C_SCL | GPIO_Masks.GPIO_5_SPI_MISO | GPIO_Masks.GPIO_7_SPI_SCK)));

            // An output pin reads its output level and an input pin its pull, so SCK (output level
            // set, but an input without pull) and SDA (pulled, but an output set low) add nothing
            // to 0x35.
            Assert.Equal(Status.ONYX_OK, gpio.Read(out var mask));
            Assert.Equal(0x35, mask);
        }

        [Fact]
        public void Commands_BeforeConnect_ReturnTheDriverFailure()
        {
            var gpio = new GPIOHandle(Master);

            Assert.Equal(Status.ONYX_NOT_OPENED, gpio.SetOutput(0x01));
            Assert.Equal(Status.ONYX_NOT_OPENED, gpio.Read(out _));
        }
    }
}

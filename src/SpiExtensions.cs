/*
 * Turns SPI enum values into display text by looking up a DisplayAttribute on the matching enum
 * member through reflection. The speed overload falls back to the member name, while the mode
 * overload writes polarity and phase into one string.
 */
using System.Linq;
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public static class SpiExtensions
    {
        public static string GetDisplayName(this SPI_Speed speed)
        {
            var attr = (DisplayAttribute)speed
                .GetType()
                .GetMember(speed.ToString()).FirstOrDefault()
                ?.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault();

            return attr == null ? speed.ToString() : attr.DisplayName;
        }

        public static string GetDisplayName(this (SPI_Polarity, SPI_Phase) spiMode)
        {
            var (polarity, phase) = spiMode;
            var polarityAttr = (DisplayAttribute)polarity
                .GetType()
                .GetMember(polarity.ToString()).FirstOrDefault()
                ?.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault();

            var phaseAttr = (DisplayAttribute)phase
                .GetType()
                .GetMember(phase.ToString()).FirstOrDefault()
                ?.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault();

            // When either part has no attribute, its slot is left empty instead of using the
            // member name, giving for example "Polarity: , Phase: ...".
            return $"Polarity: {polarityAttr?.DisplayName}, Phase: {phaseAttr?.DisplayName}";
        }
    }
}

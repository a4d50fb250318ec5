/*
 * SPI clock phase. SetConfig packs it into bit 0.
 */
using onyx_dotnet_api.Attributes;

namespace onyx_dotnet_api
{
    public enum SPI_Phase
    {
        [Display("Sample/Setup")] PHASE_SAMPLE_SETUP = 0,
        [Display("Setup/Sample")] PHASE_SETUP_SAMPLE
    }
}

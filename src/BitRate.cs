using System.Runtime.InteropServices;

namespace onyx_dotnet_api
{
    /// <summary>
    /// Bit rate in Hz, 4 bytes when marshalled: the payload of a set-bitrate command and the rate
    /// the adapter replies with.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct BitRate : IBitField
    {
        public uint Value;
    }
}

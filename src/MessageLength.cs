/*
 * Four-byte signed length reply. SPIHandle reads negative values as Status codes.
 */
using System.Runtime.InteropServices;

namespace onyx_dotnet_api
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct MessageLength : IBitField
    {
        public int Length;
    }
}

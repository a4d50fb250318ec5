/*
 * Four-byte device status reply, cast directly to Status.
 */
using System.Runtime.InteropServices;

namespace onyx_dotnet_api
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct StatusResponse : IBitField
    {
        public int Status;
    }
}

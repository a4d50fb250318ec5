/*
 * Fixed-layout record for a device list entry, marshalled field by field with 4-byte packing. The
 * serial number and description are inline byte arrays of exactly 16 and 64 bytes, and Handle is
 * pointer-sized.
 */
using System;
using System.Runtime.InteropServices;

namespace onyx_dotnet_api
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct DeviceListInfoNode
    {
        [MarshalAs(UnmanagedType.U4)] public uint Flags;
        [MarshalAs(UnmanagedType.U4)] public uint Type;
        [MarshalAs(UnmanagedType.U4)] public uint Id;
        [MarshalAs(UnmanagedType.U4)] public uint LocId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] SerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] Description;
        public IntPtr Handle;
    }
}

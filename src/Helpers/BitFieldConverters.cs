/*
 * Converts IBitField structs to and from raw bytes by marshalling them through a temporary
 * unmanaged buffer. SPIHandle uses GetBytes to build data packets and FromBytes to decode device
 * replies.
 */
using System;
using System.Runtime.InteropServices;

namespace onyx_dotnet_api.Helpers
{
    internal class BitFieldConverters
    {
        public static byte[] GetBytes(IBitField str)
        {
            // The size is the struct's marshalled size. For MessageLength and StatusResponse it is
            // 4 bytes, one int each.
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(str, ptr, true);
                Marshal.Copy(ptr, arr, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return arr;
        }

        /// <summary>
        /// Decodes a reply into T. If arr.Length differs from T's marshalled size, nothing is
        /// copied and the new T() is returned with all fields zero. For example, a 3-byte
        /// StatusResponse reply decodes to Status 0.
        /// </summary>
        public static T FromBytes<T>(byte[] arr) where T: new() 
        {
            T str = new T();

            int size = Marshal.SizeOf(str);
            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.AllocHGlobal(size);
                // A null arr throws here, inside the try, and the buffer is still freed.
                if (arr.Length == size)
                {
                    Marshal.Copy(arr, 0, ptr, size);
                    str = (T) Marshal.PtrToStructure(ptr, str.GetType());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return str;
        }
    }
}

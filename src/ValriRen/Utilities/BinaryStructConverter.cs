/*
 * Converts a struct to its marshalled bytes and back by pinning a managed byte array and letting
 * Marshal copy the struct's unmanaged layout into or out of it; GetSize gives the buffer length.
 */
using System;
using System.Runtime.InteropServices;

namespace ValriRen.Utilities
{
    /// <summary>
    /// Converts a struct to and from its marshalled bytes (its StructLayout decides the packing).
    /// </summary>
    public static class BinaryStructConverter
    {
        public static int GetSize<T>() where T : struct
        {
            return Marshal.SizeOf(typeof(T));
        }

        public static byte[] ToByteArray<T>(T value) where T : struct
        {
            byte[] data = new byte[GetSize<T>()];
            // Pinning stops the array moving while StructureToPtr writes through its address;
            // finally frees the handle even when marshalling throws.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        public static T FromByteArray<T>(byte[] data) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}

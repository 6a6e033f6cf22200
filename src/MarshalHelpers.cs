/*
 * Thin generic wrappers over Marshal layout and copy calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    public static class MarshalHelpers
    {
        public static int SizeOf<T>()
        {
            return Marshal.SizeOf<T>();
        }

        public static IntPtr OffsetOf<T>(string fieldName)
        {
            return Marshal.OffsetOf<T>(fieldName);
        }

        public static T PtrToStructure<T>(IntPtr pointer)
        {
            return Marshal.PtrToStructure<T>(pointer);
        }

        public static IntPtr StructureToPtr<T>(T obj)
        {
            // Allocates unmanaged memory sized to the structure, and the caller owns the returned
            // pointer and must release it with Marshal.FreeHGlobal. false is passed because the
            // new block holds no earlier structure to clean up.
            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(obj));
            Marshal.StructureToPtr(obj, intPtr, false);
            return intPtr;
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Sign-in options in the native library's layout. The strings are BSTRs made by the caller,
    /// so marshalling the structure has nothing of its own to free.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LoginOptions_SDK
    {
        public int Portal;
        public IntPtr CustomPhotoFullPath;
        public IntPtr LoginTxt;
        public IntPtr RealmImg;
        public IntPtr MainColor;
        public IntPtr Hideqq;
        public IntPtr Hidesina;
        public IntPtr UserType;
        public IntPtr UAgreementTxt;
        public IntPtr UAgreementUrl;
        public int countdown;
        public int countdown_default_action;
        public int lang;
        public int version;
        public int preserve1;
        public int preserve2;
        public int preserve3;
    }
}

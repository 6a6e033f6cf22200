/*
 * Mirrors the Windows wave format header for interop.
 */
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Pack 2 keeps the backing fields contiguous at offsets 0, 2, 4, 8, 12, 14 and 16, giving 18
    /// bytes with no trailing padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WAVEFORMATEX
    {
        public ushort wFormatTag { get; set; }
        public ushort nChannels { get; set; }
        public uint nSamplesPerSec { get; set; }
        public uint nAvgBytesPerSec { get; set; }
        public ushort nBlockAlign { get; set; }
        public ushort wBitsPerSample { get; set; }
        public ushort cbSize { get; set; }
    }
}

// Stand-in for the capture engine's frames and preview bitmap: a frame is a black picture of the
// source's size; the bitmap is a shared-memory WPF bitmap (Windows only). No real renderer.
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace Capture
{
    /// <summary>
    /// One video frame of a source: 32-bit pixels, width * 4 bytes a row.
    /// </summary>
    public class FrameData
    {
        private byte[] _pixels;

        internal FrameData(int width, int height, ulong timestamp, byte[] pixels)
        {
            this.width = width;
            this.height = height;
            this.timestamp = timestamp;
            _pixels = pixels;
        }

        /// <summary>Frame width in pixels.</summary>
        public readonly int width;
        /// <summary>Frame height in pixels.</summary>
        public readonly int height;
        /// <summary>Engine time of the frame in ms.</summary>
        public readonly ulong timestamp;

        /// <summary>
        /// Copies the pixels into a buffer of the given size and stride.
        /// </summary>
        public void ReadBuffer(IntPtr buffer, int width, int height, int stride)
        {
            Marshal.Copy(_pixels, 0, buffer, Math.Min(_pixels.Length, stride * height));
        }

        /// <summary>
        /// Lets the frame go; it can no longer be read.
        /// </summary>
        public void Release()
        {
            _pixels = null;
        }
    }

    /// <summary>
    /// A 32-bit WPF bitmap whose pixels lie in shared memory at RawData, so they can be written
    /// directly and shown after IoBitmap.Invalidate().
    /// </summary>
    public class IopBitmap
    {
        private const uint PAGE_READWRITE = 0x04;
        private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

        private readonly IntPtr _section;

        /// <summary>Creates a black bitmap of the given size.</summary>
        public IopBitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Stride = width * 4;
            uint size = (uint)(Stride * height);
            _section = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, 0, size, null);
            RawData = MapViewOfFile(_section, FILE_MAP_ALL_ACCESS, 0, 0, (UIntPtr)size);
            IoBitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(_section, width, height, PixelFormats.Bgr32, Stride, 0);
        }

        /// <summary>The bitmap to show.</summary>
        public InteropBitmap IoBitmap { get; private set; }
        /// <summary>Address of the pixels.</summary>
        public IntPtr RawData { get; private set; }
        /// <summary>Width in pixels.</summary>
        public int Width { get; private set; }
        /// <summary>Height in pixels.</summary>
        public int Height { get; private set; }
        /// <summary>Bytes a row.</summary>
        public int Stride { get; private set; }

        /// <summary>
        /// Frees the shared memory.
        /// </summary>
        public void Dispose()
        {
            UnmapViewOfFile(RawData);
            CloseHandle(_section);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}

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

        public readonly int width;
        public readonly int height;
        public readonly ulong timestamp;

        public void ReadBuffer(IntPtr buffer, int width, int height, int stride)
        {
            Marshal.Copy(_pixels, 0, buffer, Math.Min(_pixels.Length, stride * height));
        }

        public void Release()
        {
            _pixels = null;
        }
    }

    /// <summary>
    /// A 32-bit WPF bitmap whose pixels lie in shared memory at RawData.
    /// </summary>
    public class IopBitmap
    {
        private const uint PAGE_READWRITE = 0x04;
        private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

        private readonly IntPtr _section;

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

        public InteropBitmap IoBitmap { get; private set; }
        public IntPtr RawData { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }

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

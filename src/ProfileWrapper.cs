/*
 * P/Invoke declarations for two native libraries: Profile.dll's id-based profiler lifecycle of
 * create, run, poll and destroy, and h264_encode.dll's checks for Intel, CUDA and AMF hardware
 * encoding.
 */
using System.Runtime.InteropServices;

namespace MCLiveCapture
{
    class ProfileWrapper
    {
        /// <summary>
        /// These Profile.dll entries pass strings as Unicode. Each id that CreateProfiler returns
        /// is used by the next three calls.
        /// </summary>
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern long CreateProfiler([MarshalAs(UnmanagedType.LPTStr)] string path, int width, int height, int hardware, int duplicate);
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern int RunProfiler(long id, int async);
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern int GetInfo(long id, ref int progress, ref int fps, ref int stopped);
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern void DestroyProfiler(long id);

        /// <summary>
        /// The h264_encode.dll entries use Cdecl; a bool return is marshaled by default as a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport("h264_encode.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsCudaSupported(int width, int height);
        
        [DllImport("h264_encode.dll", EntryPoint = "IsAvcHWEncodeSupported", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsIntelHwSupported();
        
        [DllImport("h264_encode.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsAMFSupported();
    }
}

/*
 * Wraps the user32 SendMessageTimeout call through P/Invoke and returns the message result written
 * back through the ref argument.
 */
namespace VelviTro.WMSync.WMIntegration
{
    using System;
    using System.ServiceProcess;
    using System.Runtime.InteropServices;

    /// <summary>
    ///  Helpers to call Win32 WinAPI functions using DllImport
    /// </summary>
    static class Win32WindowHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi, EntryPoint = "SendMessageTimeout", SetLastError = true)]
        static extern int SendMessageTimeoutAPI(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, int uflags, int uTimeout, ref IntPtr returnVal);

        public static IntPtr  SendMessageTimeout(
                                IntPtr windowHandle,
                                int msg,
                                IntPtr wparam,
                                IntPtr lparam,
                                SendMessageTimeoutFlags flags,
                                int timeout)
        {
            IntPtr elrovan = IntPtr.Zero;
            // The result starts at IntPtr.Zero and only that value is returned; the API's own int
            // return is not passed on.
            SendMessageTimeoutAPI(windowHandle, msg, wparam, lparam, (int)flags, timeout, ref elrovan);
            return elrovan;
        }


        /// <summary>
        /// Values mirror the Win32 SMTO_ constants and can be OR-ed together, e.g. Block |
        /// AbortIfHung gives 3.
        /// </summary>
        public enum SendMessageTimeoutFlags : int
        {
            Normal = 0,
            Block = 1,
            AbortIfHung = 2,
            NoTimeoutIfNotHung = 8,
            ErrorOnExit = 32
        }
    }
}

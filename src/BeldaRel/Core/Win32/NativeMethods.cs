/*
 * Declares P/Invoke signatures for the user32 functions that post, send and register window
 * messages.
 */
using System;
using System.Runtime.InteropServices;

namespace BeldaRel.Core.Win32
{
    public class NativeMethods
    {
        /// <summary>
        /// Used as the window handle, this sends a message to every top-level window.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// For windows on other threads this returns without waiting for the message to be
        /// processed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendNotifyMessage")]
        public static extern bool SendNotifyMessage(IntPtr hWnd, uint Msg,
            IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns the same message number for the same string in every process, so separate
        /// processes can agree on it.
        /// </summary>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);
    }
}

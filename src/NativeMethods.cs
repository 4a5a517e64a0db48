/*
 * Declares the user32 calls used to signal a running instance: a message registered by name gets
 * the same id in every process, and HWND_BROADCAST posts it to all top-level windows.
 */
using System.Runtime.InteropServices;
using System;

namespace XMC
{
    class NativeMethods
    {
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");
        
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);

        public const int HWND_BROADCAST = 0xffff;
    }
}

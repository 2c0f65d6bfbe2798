/*
 * Declares the user32 entry points and constants for installing and removing Windows hooks,
 * passing events along the hook chain, and finding and measuring windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrelia.ViewPoint
{
    // user32 calls for the vote prompt's keyboard and mouse hooks and for finding the PowerPoint windows
    internal static class NativeMethods
    {
        /// <summary>
        /// A delegate passed as a hook procedure must stay referenced while the hook is installed,
        /// because native code keeps calling it.
        /// </summary>
        public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

        public const int WH_KEYBOARD = 2;
        public const int WH_MOUSE = 7;
        public const int WM_LBUTTONDOWN = 0x0201;

        /// <summary>
        /// Sequential layout matches the native RECT, so GetWindowRect can fill it by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The hook handle comes back as an int, and zero means the call failed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace CommonHelper
{
    /// <summary>
    /// 读取其他程序窗口所用的 user32 函数
    /// </summary>
    public static class WinAPI
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private const int WM_GETTEXT = 0x000D;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, StringBuilder lParam);

        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// 窗口下所有子窗口的句柄
        /// </summary>
        public static List<IntPtr> EnumChildWindows(IntPtr hWndParent)
        {
            List<IntPtr> list = new List<IntPtr>();
            // The callback always returns true, so enumeration visits every child. The list keeps
            // the order in which EnumChildWindows reports them. The lambda only has to live for
            // this synchronous call.
            EnumChildWindows(hWndParent, (hWnd, lParam) => { list.Add(hWnd); return true; }, IntPtr.Zero);
            return list;
        }

        /// <summary>
        /// 窗口或控件的文字(WM_GETTEXT，其他程序的编辑框也能读到当前内容)
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            // WM_GETTEXT copies at most Capacity characters including the terminating null, so
            // longer text is cut to 511 characters.
            StringBuilder text = new StringBuilder(512);
            SendMessage(hWnd, WM_GETTEXT, text.Capacity, text);
            return text.ToString();
        }

        public static string GetClassName(IntPtr hWnd)
        {
            StringBuilder text = new StringBuilder(512);
            // Class names are truncated the same way. If the call fails the builder stays empty
            // and "" is returned.
            GetClassName(hWnd, text, text.Capacity);
            return text.ToString();
        }

        public static Rectangle GetWindowRect(IntPtr hWnd)
        {
            RECT rect;
            GetWindowRect(hWnd, out rect);
            // FromLTRB turns edges into a size, e.g. 10,20,110,70 gives a 100x50 rectangle at
            // (10,20).
            return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }
    }
}

using System;
using System.Drawing;

namespace CommonHelper
{
    /// <summary>
    /// 按类名、位置与标题找到其他程序的窗口控件
    /// </summary>
    public static class Spy
    {
        public class WindowInfo
        {
            public WinAPI.POINT Point;
            public string Class;
            public Rectangle Bounds;
            public string Text;
        }

        /// <summary>
        /// 父窗口(类名、位置、标题)中类名与位置相符的控件的文字，找不到时为空串
        /// </summary>
        public static string GetText(WindowInfo control, WindowInfo parent)
        {
            IntPtr hParent = WinAPI.FindWindow(parent.Class, parent.Text);
            if (hParent == IntPtr.Zero || WinAPI.GetWindowRect(hParent) != parent.Bounds)
            {
                return "";
            }
            foreach (IntPtr hWnd in WinAPI.EnumChildWindows(hParent))
            {
                if (WinAPI.GetClassName(hWnd) == control.Class && WinAPI.GetWindowRect(hWnd) == control.Bounds)
                {
                    return WinAPI.GetWindowText(hWnd);
                }
            }
            return "";
        }
    }
}

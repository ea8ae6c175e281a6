using System;
using System.Runtime.InteropServices;

namespace CommonHelper
{
    /// <summary>
    /// 动态加载本机库
    /// </summary>
    public static class NativeMethodAssembly
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
    }
}

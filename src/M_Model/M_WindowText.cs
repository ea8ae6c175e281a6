using System;

namespace M_Model
{
    /// <summary>
    /// 在窗口 WindHandle 下查找文字含 FindText 的控件
    /// </summary>
    public class M_WindowText
    {
        public string FindText;
        public IntPtr WindHandle;
    }
}

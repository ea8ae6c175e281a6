using System;
using System.Collections.Generic;
using CommonHelper;
using CommonHelper.UsedByReadMoney;
using GlobalParams;
using Hulu;

namespace RecognizeMoney
{
    /// <summary>
    /// 读取并查找其他程序窗口中的文字
    /// </summary>
    public class WindowText
    {
        /// <summary>
        /// search 找到的控件
        /// </summary>
        public List<Spy.WindowInfo> search_control = new List<Spy.WindowInfo>();

        /// <summary>
        /// 在 hWnd 下查找文字含 text 的控件，clear 时先清空上次结果
        /// </summary>
        public void search(string text, bool clear, IntPtr hWnd)
        {
            if (clear)
            {
                search_control.Clear();
            }
            foreach (IntPtr child in WinAPI.EnumChildWindows(hWnd))
            {
                string childText = WinAPI.GetWindowText(child);
                if (childText.Contains(text))
                {
                    search_control.Add(new Spy.WindowInfo { Class = WinAPI.GetClassName(child), Bounds = WinAPI.GetWindowRect(child), Text = childText });
                }
            }
        }

        /// <summary>
        /// 读取设置中的窗口控件的金额，读不到时返回 false
        /// </summary>
        public bool read(out decimal money)
        {
            GlobalStatic settings = GlobalStatic.Ins;
            string text = Spy.GetText(new Spy.WindowInfo
            {
                Class = settings.FormControlClassNameNew,
                Bounds = settings.FormControlRectangleNew
            }, new Spy.WindowInfo
            {
                Class = settings.FormControlParentClassNameNew,
                Bounds = settings.FormControlPatrentRectangleNew,
                Text = settings.FormControlParentTextNew
            });
            money = CharDeal.OnlyNumber(text).ToDecimal(decimal.MinValue);
            return money != decimal.MinValue;
        }
    }
}

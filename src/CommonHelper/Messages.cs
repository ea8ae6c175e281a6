using System.Collections.Generic;

namespace CommonHelper
{
    /// <summary>
    /// 按编号取界面语言文字
    /// </summary>
    public static class MultiLanguage
    {
        private static readonly Dictionary<int, string> texts = new Dictionary<int, string>
        {
            { 94, "停止读取窗口金额线程异常" },
            { 3570, "读取窗口金额异常" },
            { 9006, "读取窗口金额异常" }
        };

        public static string GetValue(int id)
        {
            string text;
            // An unknown id returns the id itself as text, e.g. 123 gives "123", so callers never
            // get null.
            return texts.TryGetValue(id, out text) ? text : id.ToString();
        }
    }
}

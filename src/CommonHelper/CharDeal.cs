using System.Text.RegularExpressions;

namespace CommonHelper.UsedByReadMoney
{
    public static class CharDeal
    {
        /// <summary>
        /// 文字中的数字与小数点
        /// </summary>
        public static string OnlyNumber(string text)
        {
            return Regex.Replace(text, "[^0-9.]", "");
        }
    }
}

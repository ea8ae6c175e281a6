using System.Text;

namespace Hulu
{
    public static class HuluCoreExtensions
    {
        /// <summary>
        /// 字节所表示的文本
        /// </summary>
        public static string ByteToString(this byte[] bytes)
        {
            return Encoding.Default.GetString(bytes);
        }

        public static decimal ToDecimal(this string text, decimal defaultValue = 0m)
        {
            decimal value;
            return decimal.TryParse(text, out value) ? value : defaultValue;
        }

        public static double ToDouble(this string text, double defaultValue)
        {
            double value;
            return double.TryParse(text, out value) ? value : defaultValue;
        }
    }
}

using System.Drawing;

namespace GlobalParams
{
    /// <summary>
    /// 识别金额的设置，由调用方在启动服务前设定
    /// </summary>
    public class GlobalStatic
    {
        public static readonly GlobalStatic Ins = new GlobalStatic();

        /// <summary>读取窗口控件的间隔(毫秒)</summary>
        public int FormTimeRead;
        public Point FormControlPosionNew;
        public string FormControlClassNameNew;
        public Rectangle FormControlRectangleNew;
        public string FormControlParentClassNameNew;
        public Rectangle FormControlPatrentRectangleNew;
        public string FormControlParentTextNew;

        /// <summary>读取OCR金额窗口的间隔(毫秒)</summary>
        public int OCRMillSecond;

        /// <summary>从串口数据取金额的正则表达式</summary>
        public string SerailMoitorSRegex;
        public string VirtualPortNameIn;
        public int VirtualPortBaurateIn;
        public string VirtualPortNameOut;
        public int VirtualPortBaurateOut;

        /// <summary>顾显串口，如 "COM1,4800,N,8,1"，多个以 ';' 分隔</summary>
        public string LedSerialPortMoney;
        public int LedSerialPortTimeOut;
    }

    /// <summary>
    /// 程序运行时的路径与文件名
    /// </summary>
    public static class GlobalMemory
    {
        public static string AppStartPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public static string FileExeCmdName = "app_runnex.exe";
        public static string FileExeName = "app_runnex.cmd";
    }
}

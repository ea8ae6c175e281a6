namespace RecognizeMoney
{
    public partial class HelperVirtualSerialPort
    {
        /// <summary>
        /// 构造时的初始化：串口与定时器都在 StartService 中创建
        /// </summary>
        private void Init()
        {
        }
    }
}

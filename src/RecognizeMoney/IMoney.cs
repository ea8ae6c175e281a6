namespace RecognizeMoney
{
    /// <summary>
    /// 识别到金额时的回调：金额与发送者
    /// </summary>
    public delegate void RecognizeHandle(decimal money, object sender);

    /// <summary>
    /// 串口监视控件收到写入数据：端口名与原始文本
    /// </summary>
    public delegate void OnWriteSerialPortHandleOCX(string portName, string data);

    /// <summary>
    /// 从收银程序识别应收金额
    /// </summary>
    public interface IMoney
    {
        event RecognizeHandle RecognizeEvent;

        void StartService();

        void StopService();
    }
}

/// <summary>
/// 串口写入数据中识别到的数值：端口名与数值
/// </summary>
public delegate void OnWriteSerialPortHandle(string portName, double value);

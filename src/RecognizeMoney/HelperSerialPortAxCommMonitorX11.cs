/*
 * Wraps a serial-port ActiveX monitor control as a banknote reader behind IMoney. The constructor
 * creates the control, hosts it in a Form and hooks its OnMonitor event. StartService or
 * FindAutoLedCom then opens ports through InitSvc, which stores the result in _blOpen for Active.
 * Incoming frames reach axCCommMonitorX1_OnMonitor, which drops known status frames and decodes
 * the rest as BIG5 text. That text either goes raw to OnWriteSerialPortEvent subscribers or yields
 * a value raised through RecognizeEvent, and StopService stops monitoring and disposes the
 * control, leaving the field null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AxCommMonitorX11;
using System.Windows.Forms;
using LogFileHelper;
using System.Drawing;
using System.IO.Ports;

namespace RecognizeMoney
{
    public class HelperSerialPortAxCommMonitorX11 : IMoney
    {
        /// <summary>
        /// 啟動監視器時傳入的第一個參數
        /// </summary>
        private string _passagewaySerialPort;

        /// <summary>
        /// 串口辨钞機控件
        /// </summary>
        private AxCCommMonitorX _axCCommMonitorX;

        /// <summary>
        /// 從接收數據中取出紙幣面值的正則表達式
        /// </summary>
        private string _moneyRegex = @"(?:35(.+?)36){1}";

        /// <summary>
        /// 需要顯示控件的容器
        /// </summary>
        private Control _ctrContainer;

        /// <summary>
        /// 識別紙幣器的服務是否啟動起來了
        /// </summary>
        private bool _blOpen = false;

        /// <summary>
        /// Reports the result of the most recent StartMonitor call; it is false until InitSvc
        /// succeeds and keeps its previous value if StartMonitor throws.
        /// </summary>
        public bool Active
        {
            get { return _blOpen; }
        }

        /// <summary>
        /// 讀取紙幣信息事件
        /// </summary>
        private OnWriteSerialPortHandleOCX _onWriteSerialPortHandle;

        /// <summary>
        /// 釋放紙幣事件doWork
        /// </summary>
        private RecognizeHandle _recognizeHandle;

        public HelperSerialPortAxCommMonitorX11()
        {
            // Set only to an empty string here and passed unchanged as the first StartMonitor
            // argument.
            this._passagewaySerialPort = "";
            // Created once here; StopService disposes it and sets the field to null, and no shown
            // code creates it again.
            this._axCCommMonitorX = new AxCCommMonitorX();
            // The Form serves only as the parent container for the ActiveX control and is not
            // shown here.
            this._ctrContainer = new Form();
            // Init runs with its default of true, which allows one recovery attempt if setup
            // throws.
            Init();
            LogHelper.Log.Info("紙幣辨認控件已創建", null);
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        /// <param name="_blShowControl"></param>
        private void Init(bool _blShowControl = true)
        {
            try
            {
                // BeginInit and EndInit bracket the property and event setup so the control
                // applies them together.
                this._axCCommMonitorX.BeginInit();
                this._axCCommMonitorX.Location = new System.Drawing.Point(1, 1);
                this._axCCommMonitorX.Name = "axCCommMonitorX1";
                this._axCCommMonitorX.Size = new System.Drawing.Size(1, 1);
                // The OnMonitor handler is attached before any monitor is started, so no data
                // event can arrive unhandled.
                this._axCCommMonitorX.OnMonitor += new AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEventHandler(axCCommMonitorX1_OnMonitor);
                this._ctrContainer.Controls.Add(this._axCCommMonitorX);
                this._ctrContainer.ResumeLayout(false);
                this._axCCommMonitorX.EndInit();
                LogHelper.Log.Info(((_blShowControl) ? "" : "測試") + "初始化完成", null);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal(((_blShowControl) ? "" : "測試") + "初始化失敗", ex);
                // Only the first attempt recovers: it runs the external helper, removes the
                // control and calls Init(false). A failure in that second call is only logged with
                // the 測試 prefix, so the recursion stops after one retry.
                if (_blShowControl)
                {
                    try
                    {
                        string path = Path.Combine(GlobalParams.GlobalMemory.AppStartPath, GlobalParams.GlobalMemory.FileExeCmdName);
                        string _exePath = Path.Combine(GlobalParams.GlobalMemory.AppStartPath, GlobalParams.GlobalMemory.FileExeName);
                        StringBuilder _cmdStr = new StringBuilder();
                        // The helper path and -init are joined with no separator between them.
                        _cmdStr.AppendLine("" + path + "-init");
                        if (CommonHelper.cmdHelper.WriteCMDContent(_cmdStr.ToString(), _exePath))
                        {
                            // The exe starts only when writing the command content reports
                            // success, and this call waits for the process to exit before the
                            // retry.
                            CommonHelper.ProcessHelper.StartProcessWaitForExit(_exePath, "-init");
                        }
                    }
                    catch (Exception ex1)
                    {
                        LogHelper.Log.Fatal("執行命令窗口啟動app_runnex停止異常", ex1);
                    }
                    // Removing the control first keeps the retry from adding the same instance to
                    // the container twice.
                    this._ctrContainer.Controls.Remove(this._axCCommMonitorX);
                    Init(false);
                }
            }
        }

        /// <summary>
        /// 服务开启
        /// </summary>
        public void StartService()
        {
            // Port settings come from the global LedSerialPortMoney value rather than from the
            // port search in FindAutoLedCom.
            InitSvc(GlobalParams.GlobalStatic.Ins.LedSerialPortMoney);
        }

        /// <summary>
        /// 启动服务事件
        /// </summary>
        /// <param name="_portSettings"></param>
        private void InitSvc(string _portSettings)
        {
            try
            {
                /// ZX5驗鈔採用串口形式 串口通道號 波特率 數據位 校驗位 停止位
                this._blOpen = this._axCCommMonitorX.StartMonitor(this._passagewaySerialPort, _portSettings, false);

                // On failure the LastError code is appended; codes other than the four listed keep
                // only the number, e.g. -1 gives 打开串口失败：-1.
                string _show = "";
                if (!this._blOpen)
                {
                    int _errorcode = this._axCCommMonitorX.LastError;
                    _show = "打开串口失败：" + _errorcode.ToString();
                    switch (_errorcode)
                    {
                        case -252:
                            _show += " 端口不存在或被人占用\r\n您可以尝试重新启动程序解决";
                            break;
                        case -253:
                            _show += " 波特率等参数错误";
                            break;
                        case -254:

                            _show += "记录仪初始化失败,序列号错误";
                            break;
                        case -255:
                            _show += " 对计算机屏幕进行分辨率等操作后，串口会出现此错误\r\n您可以尝试重启计算机解决";
                            break;
                    }
                }
                // Success and failure are both logged at Info level; an exception from the control
                // skips this and leaves _blOpen unchanged.
                LogHelper.Log.Info("啟動紙幣辨認服務" + ((_blOpen) ? "成功" : "" + _show) + "", null);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("啟動紙幣辨認服務失败", ex);
            }
        }

        /// <summary>
        /// 紙幣數據接收方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void axCCommMonitorX1_OnMonitor(object sender, AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEvent e)
        {
            byte[] m_bReadBuff = null;
            uint m_uiCtlCode = 0;
            try
            {
                string _receiveDataString = "";
                // Only frames with a positive size and control code 3 or 4 are decoded; other
                // codes leave the string empty and pass through the switch with no effect.
                if (e.dwSize > 0 && (e.dwCtrlCode == 3 || e.dwCtrlCode == 4))
                {
                    m_bReadBuff = (byte[])e.vtData;
                    LogHelper.Log.Info("收到紙幣數據:" + Hulu.HuluCoreExtensions.ByteToString(m_bReadBuff), null);
                    // The fixed short frames below need an exact length and exact bytes to return
                    // early, so they reach neither handler; a longer buffer starting with the same
                    // bytes is still decoded.
                    if (m_bReadBuff != null)
                    {
                        //序列号
                        if (m_bReadBuff.Length == 2 && m_bReadBuff[0] == 12 && m_bReadBuff[1] == 0)
                        {
                            return;
                        }
                        //DC14 hook up
                        if (m_bReadBuff.Length == 4 && m_bReadBuff[0] == 27 && m_bReadBuff[1] == 115 && m_bReadBuff[2] == 50 && m_bReadBuff[3] == 0)
                        {
                            return;
                        }
                        //DC14 没纸币返回02
                        if (m_bReadBuff.Length == 4 && m_bReadBuff[0] == 27 && m_bReadBuff[1] == 115 && m_bReadBuff[2] == 2 && m_bReadBuff[3] == 0)
                        {
                            return;
                        }
                    }
                    // BIG5 decoding turns the bytes into text so the regex can search for
                    // character sequences; the raw bytes were already logged above.
                    _receiveDataString = System.Text.Encoding.GetEncoding("BIG5").GetString(m_bReadBuff);
                }

                m_uiCtlCode = e.dwCtrlCode;
                switch (m_uiCtlCode)
                {
                    // Code 3 frames are decoded and logged but ignored here; only code 4 is acted
                    // on.
                    case 4:
                        // A raw-data subscriber takes precedence: while any OnWriteSerialPortEvent
                        // handler is attached, the text goes there and no value is parsed or
                        // raised.
                        if (this._onWriteSerialPortHandle != null)
                            this._onWriteSerialPortHandle(e.sPortName, _receiveDataString);
                        else
                        {
                            //35 跟 36 字符起始 第4個+3 一組
                            MatchCollection matchCollection = Regex.Matches(_receiveDataString, _moneyRegex);
                            // The lazy group captures the shortest text between a 35 and the next
                            // 36. For 35100363550036 there are two matches capturing 100 and 500,
                            // and the last one is used, so 500 is reported.
                            if (matchCollection.Count > 0)
                            {
                                var _moneyText = (matchCollection[matchCollection.Count - 1].Groups)["1"].Value;
                                decimal _money;
                                // decimal.TryParse uses the current culture; text that does not
                                // parse is reported as decimal.MinValue instead of being dropped,
                                // so subscribers must check for it.
                                if (!decimal.TryParse(_moneyText, out _money))
                                    _money = decimal.MinValue;
                                // The second handler argument is always null from this class.
                                if (_recognizeHandle != null)
                                    _recognizeHandle(_money, null);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from decoding, parsing or a subscriber's handler are caught and
                // logged here, so they do not propagate back into the control's event.
                LogHelper.Log.Fatal("讀取紙幣掃描時拋出异常", ex);
            }
        }

        /// <summary>
        /// 服务停下
        /// </summary>
        public void StopService()
        {
            try
            {
                // The null check turns a second StopService call into a no-op; the monitor is
                // stopped before the control is detached and disposed.
                if (_axCCommMonitorX != null)
                {
                    this._axCCommMonitorX.StopMonitor();

                    _ctrContainer.Controls.Remove(this._axCCommMonitorX);
                    _axCCommMonitorX.Dispose();

                    _axCCommMonitorX = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("释放无纸幣监视器时拋出异常", ex);
            }
        }

        /// <summary>
        /// Custom accessors store handlers in _onWriteSerialPortHandle, which the receive method
        /// reads directly to choose between raw forwarding and parsing.
        /// </summary>
        public event OnWriteSerialPortHandleOCX OnWriteSerialPortEvent
        {
            add
            {
                OnWriteSerialPortHandleOCX handler = this._onWriteSerialPortHandle;
                OnWriteSerialPortHandleOCX handler2;
                // Lock-free update: combine with a snapshot and publish only if the field still
                // holds that snapshot. If another thread changed it in between, CompareExchange
                // returns the newer value and the loop retries with it.
                do
                {
                    handler2 = handler;
                    OnWriteSerialPortHandleOCX handler3 = (OnWriteSerialPortHandleOCX)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<OnWriteSerialPortHandleOCX>(ref this._onWriteSerialPortHandle, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                OnWriteSerialPortHandleOCX handler = this._onWriteSerialPortHandle;
                OnWriteSerialPortHandleOCX handler2;
                do
                {
                    handler2 = handler;
                    // Delegate.Remove drops the last matching occurrence; removing a handler that
                    // is not attached leaves the field unchanged.
                    OnWriteSerialPortHandleOCX handler3 = (OnWriteSerialPortHandleOCX)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<OnWriteSerialPortHandleOCX>(ref this._onWriteSerialPortHandle, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// 自動搜索串口打開串口讀取串口
        /// </summary>
        public void FindAutoLedCom()
        {
            try
            {
                string _serialPortRead = "";
                var _comList = SerialPort.GetPortNames();
                // Every port gets the same settings of 4800 baud, no parity, 8 data bits and 1
                // stop bit. With COM1 and COM3 present the string becomes
                // COM1,4800,N,8,1;COM3,4800,N,8,1 once the final separator is trimmed.
                for (int i = 0; i < _comList.Length; i++)
                {
                    var item = _comList[i];

                    _serialPortRead += (item + ",4800,N,8,1;");
                }

                // No ports gives an empty string, so the method returns without calling InitSvc
                // and _blOpen stays as it was.
                if (string.IsNullOrWhiteSpace(_serialPortRead)) return;

                _serialPortRead = _serialPortRead.TrimEnd(';');

                InitSvc(_serialPortRead);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("找到本	机是否有紙幣驗證機时拋出异常", ex);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as OnWriteSerialPortEvent, backing the _recognizeHandle
        /// field that receives parsed values.
        /// </summary>
        public event RecognizeHandle RecognizeEvent
        {
            add
            {
                RecognizeHandle handler = this._recognizeHandle;
                RecognizeHandle handler2;
                do
                {
                    handler2 = handler;
                    RecognizeHandle handler3 = (RecognizeHandle)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<RecognizeHandle>(ref this._recognizeHandle, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                RecognizeHandle handler = this._recognizeHandle;
                RecognizeHandle handler2;
                do
                {
                    handler2 = handler;
                    RecognizeHandle handler3 = (RecognizeHandle)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<RecognizeHandle>(ref this._recognizeHandle, handler3, handler2);
                }
                while (handler != handler2);
            }
        }
    }
}

/*
 * Watches the data written to one configured serial port and turns it into money amounts.
 * StartService connects a monitoring session, whose write callback appends the bytes to a shared
 * buffer and starts a 1 ms timer. Each timer tick waits until the buffer has stopped growing for a
 * configured number of ticks, then decodes it, pulls every "MST" regex group out as a decimal and
 * raises RecognizeEvent. The write callback, the timer and TimerDispose share the buffer, counters
 * and timer under a lock on received. Text that matches nothing is carried over to be prefixed to
 * the next batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using hhdspmcLib;
using LogFileHelper;
using Hulu;
using GlobalParams;

namespace RecognizeMoney
{
    public class HelperSerialPortMoitor : IMoney
    {
        /// <summary>
        /// 识别到金额的处理方法
        /// </summary>
        public event RecognizeHandle RecognizeEvent;


        private SerialMonitor monitor;
        private Monitoring sMonitoring;
        private string oneTimeRegEx;
        private bool prevSerailMonitorIsNUll;
        private static readonly string hhdcssLic = "<HHDSPMC_LICENSE_BASE64>";
        /// <summary>
        /// Buffer length seen on the previous tick, used to tell whether new bytes arrived since
        /// then.
        /// </summary>
        int lastSerialPortReceiveDatalength;
        List<byte> received = new List<byte>();
        System.Threading.Timer portTimer;
        /// <summary>
        /// Counts ticks with an unchanged buffer and is reset to 0 on growth. The buffer is
        /// processed once this reaches LedSerialPortTimeOut.
        /// </summary>
        int timecount = 20;
        int lastWriteTime;
        string unmatchedText = "";
        #region 自动调用引导
        public HelperSerialPortMoitor()
        {
            recognizers = new List<MoneyRecognizer>();
            lastWriteTime = Environment.TickCount;
            oneTimeRegEx = GlobalStatic.Ins.SerailMoitorSRegex;
            prevSerailMonitorIsNUll = true;
        }

        #endregion




        /// <summary>
        /// Wraps every device the library reports in a MoneyRecognizer and forwards each one's
        /// writes through OnRecognizerWrite to OnWriteSerialPortEvent. Any failure is logged and
        /// stops the scan, keeping the recognizers already added.
        /// </summary>
        public void FindAutoLedCom()
        {
            MoneyRecognizer oComm;
            try
            {

                SerialMonitor obj = new SerialMonitorClass();
                byte[] bytes = Convert.FromBase64String(hhdcssLic);
                obj.InstallLicenseInMemory(bytes);
                foreach (Device dev in obj.Devices)
                {
                    oComm = new MoneyRecognizer(obj, dev);
                    oComm.OnWriteSerialPortEvent += new OnWriteSerialPortHandle(OnRecognizerWrite);
                    recognizers.Add(oComm);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("HelperSerialPortMoitor Err", ex);
            }
        }

        private void InitTheSerailMonitor(string portName, int timeout, OnWriteSerialPortHandle OneWriteAction)
        {
            try
            {
                monitor = new SerialMonitor();
                monitor.InstallLicense(hhdcssLic);
                var monitoring = monitor.CreateMonitor();
                sMonitoring = monitoring;

                this.OnWriteSerialPortEvent += OneWriteAction;
                monitoring.OnWrite += monitoring_OnWrite;
                monitoring.Connect(portName);
                // The device scan runs only when a port name is configured and the timeout is
                // above 60.
                if (!string.IsNullOrWhiteSpace(GlobalStatic.Ins.LedSerialPortMoney) && GlobalStatic.Ins.LedSerialPortTimeOut > 60)
                {
                    this.FindAutoLedCom();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error(ex.Message, ex);
                // A failed setup leaves monitor null, and no error reaches the caller.
                monitor = null;//链接失败
            }
        }

        public void StartService()
        {
            InitTheSerailMonitor(GlobalStatic.Ins.LedSerialPortMoney, GlobalStatic.Ins.LedSerialPortTimeOut, null);
        }

        public void StopService()
        {
            try
            {
                if (sMonitoring != null)
                {
                    sMonitoring.Disconnect();
                    sMonitoring = null;
                }
                monitor = null;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("StopService Err", ex);

            }
            if (prevSerailMonitorIsNUll)
            {
                Thread.Sleep(10);
            }
        }

        public event OnWriteSerialPortHandle OnWriteSerialPortEvent;
        void OnRecognizerWrite(string recognizedMoney, double prob)
        {
            if (OnWriteSerialPortEvent != null)
                this.OnWriteSerialPortEvent(recognizedMoney, prob);
        }
        private List<MoneyRecognizer> recognizers;

        /// <summary>
        /// The lock covers the whole try block, so a write never interleaves with a timer tick that
        /// is reading or clearing the buffer.
        /// </summary>
        void monitoring_OnWrite(DateTime time, System.Array Buffer)
        {
            lock (received)
            try
            {
                lastWriteTime = Environment.TickCount;
                int i;
                for (i = 0; i < Buffer.Length; ++i)
                {
                    // Buffer arrives as an untyped Array, so each element is read with GetValue
                    // and unboxed. This cast expects every element to be a byte.
                    received.Add((byte)Buffer.GetValue(i));
                }
                // A single timer serves a whole burst of writes. TimerDispose sets portTimer to
                // null, so the first write after that creates a new timer.
                if (portTimer == null)
                {
                    portTimer = new System.Threading.Timer(new TimerCallback(portTimer_Callback), null, 1, 1);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("HelperSerial mmanament_onwrite", ex);
            }
        }
        void portTimer_Callback(object state)
        {
            lock (received)
            try
            {
                // Once 1000 ms pass without a write, the timer is disposed and the buffer cleared,
                // so bytes still waiting for the quiet period are dropped.
                if (Environment.TickCount - lastWriteTime < 1000)
                {
                    int dataLength = received.Count;
                    if (dataLength > 0)
                    {
                        // Example with LedSerialPortTimeOut 100: a tick that sees a new length
                        // stores it and sets timecount to 0. The next 100 ticks with the same
                        // length raise timecount to 100, and the tick after that processes the
                        // buffer.
                        if (lastSerialPortReceiveDatalength == received.Count)
                        {
                            if (timecount < GlobalStatic.Ins.LedSerialPortTimeOut)
                            {
                                timecount++;
                            }
                            else
                            {
                                byte[] bytes = received.ToArray();
                                string moneyPort = bytes.ByteToString();
                                // Text left unmatched by the previous batch goes in front, so an
                                // amount split across two bursts can still match.
                                string money = unmatchedText + moneyPort;
                                LogHelper.Log.Info(string.Format("Recognize Serial Data: {0}", money));
                                if (!string.IsNullOrEmpty(oneTimeRegEx))
                                {
                                    var matches = Regex.Matches(money, oneTimeRegEx);
                                    if (matches.Count > 0)
                                    {
                                        foreach (Match match in matches)
                                        {
                                            // The configured pattern must define a named group
                                            // "MST". That group's text becomes the amount, tagged
                                            // "A".
                                            var monstr = match.Groups["MST"].Value;


                                            if (RecognizeEvent != null)
                                                RecognizeEvent(monstr.ToDecimal(), "A");
                                        }
                                        received.Clear();
                                        unmatchedText = "";

                                    }
                                    else
                                    {
                                        timecount = 0;
                                        // Only this batch's text is kept, replacing any earlier
                                        // carry-over. timecount restarts from 0 for the next
                                        // batch.
                                        unmatchedText = moneyPort;
                                        received.Clear();
                                    }
                                }
                            }

                        }
                        else
                        {
                            timecount = 0;
                            lastSerialPortReceiveDatalength = received.Count;
                        }
                    }
                }
                else
                {
                    TimerDispose();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("Recognize Serial Err	", ex);
                TimerDispose();
            }
        }

        /// <summary>
        /// Called from inside the locked timer callback. It stops the timer and discards any
        /// buffered bytes.
        /// </summary>
        private void TimerDispose()
        {
            if (portTimer != null)
                portTimer.Dispose();
            portTimer = null;
            received.Clear();
        }
    }
}

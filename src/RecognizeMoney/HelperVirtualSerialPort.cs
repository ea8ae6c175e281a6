/*
 * Bridges a device on one serial port to an optional second port and turns the device's text into
 * money amounts. StartService reads port names, baud rates and an optional regex from
 * GlobalStatic.Ins, opens the input port, and starts a 100 ms timer. Each tick drains whatever
 * bytes have arrived and forwards them unchanged to the output port. It then matches the decoded
 * text and raises RecognizeEvent with the amount from the last match. StopService closes both
 * ports and detaches the timer, and a later StartService rebuilds them.
 */
using GlobalParams;
using LogFileHelper;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;

namespace RecognizeMoney
{

    public partial class HelperVirtualSerialPort : IMoney
    {

        /// <summary>
        /// Raised with the parsed decimal amount and this instance as the source, once per drained
        /// batch whose text yields a parsable match.
        /// </summary>
        public event RecognizeHandle RecognizeEvent;

        private System.Timers.Timer _timerScanner;

        /// <summary>
        /// Pattern applied to each decoded batch; it must define a named group "money" holding a
        /// value that decimal.TryParse accepts.
        /// </summary>
        private string _regexM;

        private SerialPort _posSerialPort = null;
        private SerialPort _displaySerialPort = null;
        /// <summary>
        /// Reentrancy flag for the timer handler: 1 while a scan runs, 0 otherwise, swapped with
        /// Interlocked.
        /// </summary>
        private int scanning = 0;


        public void StartService()
        {
            // Any failure below is logged and ends setup at that point, so a failed input Open
            // leaves the timer unstarted and the output port untouched.
            try
            {
                string _regex = GlobalStatic.Ins.SerailMoitorSRegex;
                // A blank configured pattern keeps whatever _regexM already holds, initially the
                // constructor's default.
                if (!string.IsNullOrWhiteSpace(_regex))
                {
                    _regexM = _regex;
                }
                string _serailPortName = GlobalStatic.Ins.VirtualPortNameIn;
                int _serailPortBaud = GlobalStatic.Ins.VirtualPortBaurateIn;
                // With no input port name the method returns before creating the timer, so nothing
                // is ever scanned.
                if (string.IsNullOrWhiteSpace(_serailPortName))
                {
                    return;
                }
                if (_posSerialPort == null)
                {
                    _posSerialPort = new SerialPort();
                }
                else
                {
                    // On a repeated start the old port is closed and disposed before a new one is
                    // built, so the same COM name can be opened again.
                    _posSerialPort.Close();
                    _posSerialPort.Dispose();
                    _posSerialPort = null;
                    _posSerialPort = new SerialPort();
                }
                _posSerialPort.PortName = _serailPortName;
                _posSerialPort.BaudRate = _serailPortBaud;
                _posSerialPort.Open();

                _timerScanner = new System.Timers.Timer(100);
                _timerScanner.Elapsed += _timerScanner_Elapsed;
                _timerScanner.Start();

                string _serailPortName_VirtualOut = GlobalStatic.Ins.VirtualPortNameOut;
                // 9600 is used whenever the configured output baud rate is zero or negative.
                int _serailPortBaud_VirtualOut = 9600;
                if (GlobalStatic.Ins.VirtualPortBaurateOut > 0)
                {
                    _serailPortBaud_VirtualOut = GlobalStatic.Ins.VirtualPortBaurateOut;
                }
                if (string.IsNullOrWhiteSpace(_serailPortName_VirtualOut))
                {
                    return;
                }
                // The ordinal, case-sensitive name "com2" disables output the same way a blank
                // name does; the timer handler repeats this check before forwarding.
                if (_serailPortName_VirtualOut == "com2")
                {
                    return;
                }
                if (_displaySerialPort == null)
                {
                    _displaySerialPort = new SerialPort();
                }
                else
                {
                    _displaySerialPort.Close();
                    _displaySerialPort.Dispose();
                    _displaySerialPort = null;
                    _displaySerialPort = new SerialPort();
                }
                _displaySerialPort.PortName = _serailPortName_VirtualOut;
                _displaySerialPort.BaudRate = _serailPortBaud_VirtualOut;
                _displaySerialPort.Open();
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("唤醒硬币识别仪异常", ex);
            }
        }

        /// <summary>
        /// Performs the same drain, forward and match sequence as the timer handler on a single
        /// call, reading from _posSerialPort, but has no reentrancy guard and no early return on an
        /// empty batch.
        /// </summary>
        private void _displaySerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Waits for the device to finish sending, using LedSerialPortTimeOut when it is
                // positive and 200 ms otherwise.
                Thread.Sleep(GlobalStatic.Ins.LedSerialPortTimeOut <= 0 ? 200 : GlobalStatic.Ins.LedSerialPortTimeOut);
                List<byte> buffer = new List<byte>();
                byte[] _readResult = new byte[1024];
                while (true)
                {
                    try
                    {
                        _posSerialPort.ReadTimeout = 100;
                        int _readCount = _posSerialPort.Read(_readResult, 0, _readResult.Length);
                        int size = 0;
                        if (_readCount > 0)
                        {
                            size = 0;
                            while (size < _readCount)
                            {
                                buffer.Add(_readResult[size]);
                                size++;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                        break;
                    }
                }
                string _buffer = System.Text.Encoding.Default.GetString(buffer.ToArray());
                LogHelper.Log.Info("receoveHex:" + BitConverter.ToString(buffer.ToArray()));
                LogHelper.Log.Info("revceveStr:" + _buffer);
                try
                {
                    if (_displaySerialPort != null && _displaySerialPort.IsOpen == false)
                    {
                        _displaySerialPort.Open();
                    }
                    if (_displaySerialPort != null && _displaySerialPort.IsOpen == true)
                    {
                        LogHelper.Log.Info(_displaySerialPort.PortName + "-buffer:" + BitConverter.ToString(buffer.ToArray()));
                        // Forwarding failures are swallowed so that amount parsing below still
                        // runs.
                        _displaySerialPort.Write(buffer.ToArray(), 0, buffer.Count);
                    }
                }
                catch
                {
                }
                decimal _money = 0;
                MatchCollection mc = Regex.Matches(_buffer, _regexM);
                // Only the last match counts: if the text holds two matches whose money groups are
                // 12 and 35, the event carries 35.
                if (mc.Count > 0 && decimal.TryParse(mc[mc.Count - 1].Groups["money"].Value, out _money))
                {
                    if (RecognizeEvent != null)
                    {
                        RecognizeEvent(_money, this);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("串口识别仪接收数据异常", ex);
            }
        }

        /// <summary>
        /// Each reference is set to null after Close, so StartService afterwards always creates
        /// fresh ports and a fresh timer.
        /// </summary>
        public void StopService()
        {
            if (_posSerialPort != null)
            {
                _posSerialPort.Close();
            }
            _posSerialPort = null;
            if (_displaySerialPort != null)
            {
                _displaySerialPort.Close();
            }
            _displaySerialPort = null;
            if (_timerScanner != null)
            {
                // Unsubscribing before Stop keeps a tick that fires during shutdown from starting
                // a new scan through this instance.
                _timerScanner.Elapsed -= _timerScanner_Elapsed;
                _timerScanner.Stop();
            }
            _timerScanner = null;
        }

        private void _timerScanner_Elapsed(object sender, ElapsedEventArgs e)
        {
            // If a previous tick is still sleeping or reading, this tick returns at once instead
            // of competing for the same port.
            if (Interlocked.Exchange(ref scanning, 1) == 1)
            {
                return;
            }
            try
            {
                // The delay lets a full message arrive before reading, and it also stretches each
                // scan past the 100 ms timer interval, which is why the guard above is needed.
                Thread.Sleep(GlobalStatic.Ins.LedSerialPortTimeOut <= 0 ? 200 : GlobalStatic.Ins.LedSerialPortTimeOut);
                List<byte> buffer = new List<byte>();
                byte[] _readResult = new byte[1024];
                while (true)
                {
                    try
                    {
                        // Each Read waits up to 100 ms, so the loop keeps appending 1024-byte
                        // chunks until the line stays quiet for 100 ms; the resulting timeout
                        // exception, or a zero count, ends the loop.
                        _posSerialPort.ReadTimeout = 100;
                        int _readCount = _posSerialPort.Read(_readResult, 0, _readResult.Length);
                        int size = 0;
                        if (_readCount > 0)
                        {
                            size = 0;
                            while (size < _readCount)
                            {
                                buffer.Add(_readResult[size]);
                                size++;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                        break;
                    }
                }
                // Empty ticks stop here without logging; the finally block still clears the
                // scanning flag.
                if (buffer.Count <= 0)
                {
                    return;
                }
                // Bytes are decoded with the system default code page, so the regex sees text in
                // that encoding.
                string _buffer = System.Text.Encoding.Default.GetString(buffer.ToArray());
                LogHelper.Log.Info("receoveHex:" + BitConverter.ToString(buffer.ToArray()));
                LogHelper.Log.Info("revceveStr:" + _buffer);
                try
                {
                    // The output name is read from configuration again here rather than relying
                    // only on the setup done in StartService.
                    if (GlobalStatic.Ins.VirtualPortNameOut != "com2")
                    {
                        if (_displaySerialPort != null)
                        {
                            if (_displaySerialPort.IsOpen == false)
                            {
                                _displaySerialPort.Open();
                            }
                        }
                        if (_displaySerialPort != null)
                        {
                            if (_displaySerialPort.IsOpen == true)
                            {
                                LogHelper.Log.Info(_displaySerialPort.PortName + "-buffer:" + BitConverter.ToString(buffer.ToArray()));
                                _displaySerialPort.Write(buffer.ToArray(), 0, buffer.Count);
                            }
                        }
                    }
                }
                catch
                {
                }

                decimal _money = 0;
                MatchCollection mc = Regex.Matches(_buffer, _regexM);
                if (mc.Count > 0 && decimal.TryParse(mc[mc.Count - 1].Groups["money"].Value, out _money))
                {
                    if (RecognizeEvent != null)
                    {
                        RecognizeEvent(_money, this);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("串口识别仪接收数据异常", ex);
            }
            finally
            {
                // Runs on every exit path, including the early return and exceptions, so a failed
                // scan never blocks later ticks.
                Interlocked.Exchange(ref scanning, 0);
            }
        }
        public HelperVirtualSerialPort()
        {
            // Default pattern: optional whitespace, a specific character, then whitespace or
            // asterisks, with the digit run after that captured as "money"; a non-blank configured
            // pattern replaces it at StartService.
            this._regexM = @"(( |\s+)*杯(\s+|\*+))(?<money>(\d+))";
            this.Init();
        }

    }
}

// Stand-in for AxCommMonitorX11, the CommMonitorX ActiveX serial monitor control, with only the members
// RecognizeMoney calls. StartMonitor opens each "port,baud,parity,databits,stopbits" entry of its ';'-separated
// list, reads each port on its own thread and raises OnMonitor with control code 4 (data written to the port).
// It returns false with LastError -253 for bad parameters and -252 for a port that is missing or busy.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AxCommMonitorX11
{
    public class ICommMonitorXEvents_OnMonitorEvent
    {
        public string sPortName;
        public uint dwCtrlCode;
        public int dwSize;
        public object vtData;
    }

    public delegate void ICommMonitorXEvents_OnMonitorEventHandler(object sender, ICommMonitorXEvents_OnMonitorEvent e);

    public class AxCCommMonitorX : Control, ISupportInitialize
    {
        private readonly List<SerialPort> ports = new List<SerialPort>();
        private readonly List<Thread> readers = new List<Thread>();
        private volatile bool monitoring;

        public event ICommMonitorXEvents_OnMonitorEventHandler OnMonitor;

        public int LastError { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public bool StartMonitor(string passageway, string portList, bool showWindow)
        {
            StopMonitor();
            foreach (string entry in portList.Split(';'))
            {
                string[] p = entry.Split(',');
                int baud, dataBits;
                int parity = p.Length == 5 ? "NOEMS".IndexOf(p[2]) : -1;
                int stopBits = p.Length == 5 ? Array.IndexOf(new[] { "", "1", "2", "1.5" }, p[4]) : -1;
                if (parity < 0 || stopBits < 1 || !int.TryParse(p[1], out baud) || !int.TryParse(p[3], out dataBits))
                {
                    return Fail(-253);
                }
                try
                {
                    SerialPort port = new SerialPort(p[0], baud, (Parity)parity, dataBits, (StopBits)stopBits) { ReadTimeout = 100 };
                    ports.Add(port);
                    port.Open();
                }
                catch (ArgumentException)
                {
                    return Fail(-253);
                }
                catch (Exception)
                {
                    return Fail(-252);
                }
            }
            monitoring = true;
            foreach (SerialPort port in ports)
            {
                Thread reader = new Thread(() => Read(port)) { IsBackground = true };
                readers.Add(reader);
                reader.Start();
            }
            return true;
        }

        public void StopMonitor()
        {
            monitoring = false;
            readers.ForEach(reader => reader.Join());
            ports.ForEach(port => port.Close());
            readers.Clear();
            ports.Clear();
        }

        private bool Fail(int error)
        {
            StopMonitor();
            LastError = error;
            return false;
        }

        private void Read(SerialPort port)
        {
            byte[] buffer = new byte[4096];
            while (monitoring)
            {
                try
                {
                    int count = port.Read(buffer, 0, buffer.Length);
                    ICommMonitorXEvents_OnMonitorEventHandler handler = OnMonitor;
                    if (count > 0 && handler != null)
                    {
                        handler(this, new ICommMonitorXEvents_OnMonitorEvent { sPortName = port.PortName, dwCtrlCode = 4, dwSize = count, vtData = buffer.Take(count).ToArray() });
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}

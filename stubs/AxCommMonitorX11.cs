// Stand-in for AxCommMonitorX11, the CommMonitorX ActiveX serial monitor control, with only the members
// RecognizeMoney calls. StartMonitor opens each "port,baud,parity,databits,stopbits" entry of its ';'-separated
// list, reads each port on its own thread and raises OnMonitor with control code 4 (data written to the port).
// It returns false with LastError -253 for bad parameters and -252 for a port that is missing or busy.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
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
        private readonly List<Stubs.PortReader> readers = new List<Stubs.PortReader>();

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
                    SerialPort port = new SerialPort(p[0], baud, (Parity)parity, dataBits, (StopBits)stopBits);
                    readers.Add(new Stubs.PortReader(port, bytes => Monitor(port.PortName, bytes)));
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
            return true;
        }

        public void StopMonitor()
        {
            readers.ForEach(reader => reader.Stop());
            readers.Clear();
        }

        private bool Fail(int error)
        {
            StopMonitor();
            LastError = error;
            return false;
        }

        private void Monitor(string portName, byte[] bytes)
        {
            ICommMonitorXEvents_OnMonitorEventHandler handler = OnMonitor;
            if (handler != null)
            {
                handler(this, new ICommMonitorXEvents_OnMonitorEvent { sPortName = portName, dwCtrlCode = 4, dwSize = bytes.Length, vtData = bytes });
            }
        }
    }
}

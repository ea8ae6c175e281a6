// Stand-in for hhdspmcLib, the licensed HHD serial port monitoring control, with only the members
// RecognizeMoney calls. The licence is never granted: InstallLicense and InstallLicenseInMemory always throw.
// Monitoring.Connect(port) reads what arrives at that serial port on a thread and raises OnWrite with it.
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace hhdspmcLib
{
    public delegate void MonitoringWriteHandler(DateTime time, Array buffer);

    public class Device
    {
        public Device(string port)
        {
            Port = port;
        }

        public string Port { get; private set; }
    }

    public class SerialMonitor
    {
        public Device[] Devices
        {
            get { return SerialPort.GetPortNames().Select(name => new Device(name)).ToArray(); }
        }

        public void InstallLicense(string license)
        {
            throw new UnauthorizedAccessException("HHD serial monitor licence refused");
        }

        public void InstallLicenseInMemory(byte[] license)
        {
            throw new UnauthorizedAccessException("HHD serial monitor licence refused");
        }

        public Monitoring CreateMonitor()
        {
            return new Monitoring();
        }
    }

    public class SerialMonitorClass : SerialMonitor
    {
    }

    public class Monitoring
    {
        private SerialPort port;
        private Thread reader;
        private volatile bool connected;

        public event MonitoringWriteHandler OnWrite;

        public void Connect(string portName)
        {
            port = new SerialPort(portName) { ReadTimeout = 100 };
            port.Open();
            connected = true;
            reader = new Thread(Read) { IsBackground = true };
            reader.Start();
        }

        public void Disconnect()
        {
            connected = false;
            reader.Join();
            port.Close();
        }

        private void Read()
        {
            byte[] buffer = new byte[4096];
            while (connected)
            {
                try
                {
                    int count = port.Read(buffer, 0, buffer.Length);
                    MonitoringWriteHandler handler = OnWrite;
                    if (count > 0 && handler != null)
                    {
                        handler(DateTime.Now, buffer.Take(count).ToArray());
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}

// Stand-in for hhdspmcLib, the licensed HHD serial port monitoring control, with only the members
// RecognizeMoney calls. The licence is never granted: InstallLicense and InstallLicenseInMemory always throw.
// Monitoring.Connect(port) reads what arrives at that serial port on a thread and raises OnWrite with it.
using System;
using System.IO.Ports;
using System.Linq;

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
        private Stubs.PortReader reader;

        public event MonitoringWriteHandler OnWrite;

        public void Connect(string portName)
        {
            reader = new Stubs.PortReader(new SerialPort(portName), bytes =>
            {
                MonitoringWriteHandler handler = OnWrite;
                if (handler != null)
                {
                    handler(DateTime.Now, bytes);
                }
            });
        }

        public void Disconnect()
        {
            reader.Stop();
        }
    }
}

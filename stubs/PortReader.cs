// Shared by the serial monitor stand-ins: reads one serial port on its own thread and hands on each block read.
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Stubs
{
    internal sealed class PortReader
    {
        private readonly SerialPort port;
        private readonly Thread thread;
        private volatile bool reading = true;

        /// <summary>
        /// Opens the port (it throws when the port cannot be opened) and starts reading it.
        /// </summary>
        public PortReader(SerialPort port, Action<byte[]> onRead)
        {
            this.port = port;
            port.ReadTimeout = 100;
            port.Open();
            thread = new Thread(() => Read(onRead)) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            reading = false;
            thread.Join();
            port.Close();
        }

        private void Read(Action<byte[]> onRead)
        {
            byte[] buffer = new byte[4096];
            while (reading)
            {
                try
                {
                    int count = port.Read(buffer, 0, buffer.Length);
                    if (count > 0)
                    {
                        onRead(buffer.Take(count).ToArray());
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Xunit;

// The recognizers share GlobalStatic.Ins, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecognizeMoney.Tests
{
    /// <summary>
    /// A socat pty pair: what is written at end A arrives at end B and back.
    /// </summary>
    sealed class PtyPair : IDisposable
    {
        private static int count;
        private readonly Process socat;
        public readonly string A;
        public readonly string B;

        public PtyPair()
        {
            // The process id plus a counter keeps pty names apart across processes and across
            // pairs in one run.
            string name = Path.Combine(Path.GetTempPath(), "rm-pty-" + Process.GetCurrentProcess().Id + "-" + Interlocked.Increment(ref count));
            A = name + "a";
            B = name + "b";
            // The raw,echo=0 options pass bytes unchanged and echo nothing back, and link= gives
            // the fixed names A and B.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B) { UseShellExecute = false });
            // Waits up to 250 × 20 ms = 5 s for both links. If they never appear, the first Open
            // fails instead.
            for (int i = 0; i < 250 && !(File.Exists(A) && File.Exists(B)); i++)
            {
                Thread.Sleep(20);
            }
        }

        public static SerialPort Open(string portName)
        {
            // A 5 s timeout makes a missing relay fail the test rather than hang it.
            SerialPort port = new SerialPort(portName) { ReadTimeout = 5000 };
            port.Open();
            return port;
        }

        /// <summary>
        /// Writes text, as the POS would, at end A.
        /// </summary>
        public void Write(params string[] parts)
        {
            using (SerialPort port = Open(A))
            {
                foreach (string part in parts)
                {
                    // Uses Encoding.Default, the same encoding the relay decodes with, so
                    // multi-byte text matches on both sides.
                    byte[] bytes = Encoding.Default.GetBytes(part);
                    port.Write(bytes, 0, bytes.Length);
                    // The 50 ms pause lets each part arrive as its own read, and the split-message
                    // test relies on it.
                    Thread.Sleep(50);
                }
            }
        }

        public static string Read(SerialPort port, int length)
        {
            byte[] bytes = new byte[length];
            for (int read = 0; read < length;)
            {
                // Read may return fewer bytes than asked, so this loops until length bytes have
                // arrived. A timeout throws.
                read += port.Read(bytes, read, length - read);
            }
            return Encoding.Default.GetString(bytes);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.Dispose();
        }
    }

    /// <summary>
    /// What a recognizer raised, in order.
    /// </summary>
    sealed class Raised<T>
    {
        /// <summary>
        /// The amounts that the recognizer raises from now on.
        /// </summary>
        public static Raised<decimal> Amounts(IMoney recognizer)
        {
            Raised<decimal> amounts = new Raised<decimal>();
            recognizer.RecognizeEvent += (money, sender) => amounts.Add(money);
            return amounts;
        }

        private readonly BlockingCollection<T> items = new BlockingCollection<T>();

        public void Add(T item)
        {
            items.Add(item);
        }

        public T Next()
        {
            T item;
            // Waits up to 5 s for the next item.
            Assert.True(items.TryTake(out item, 5000), "nothing raised");
            return item;
        }

        /// <summary>
        /// The next item other than old, skipping the repeats of old.
        /// </summary>
        public T NextOtherThan(T old)
        {
            T item;
            while (EqualityComparer<T>.Default.Equals(item = Next(), old))
            {
            }
            return item;
        }

        /// <summary>
        /// Forgets what was raised so far.
        /// </summary>
        public void Clear()
        {
            T item;
            while (items.TryTake(out item))
            {
            }
        }

        public void AssertNone(int milliseconds = 1000)
        {
            T item;
            // Fails if anything arrives within the wait, which is 1 s by default.
            Assert.False(items.TryTake(out item, milliseconds), "raised " + item);
        }
    }
}

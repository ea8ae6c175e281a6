using System;
using GlobalParams;
using hhdspmcLib;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class SerialPortRecognizerTests
    {
        [Fact]
        public void VirtualPortRelaysEveryByteAndRaisesTheMatchedAmount()
        {
            using (PtyPair pos = new PtyPair())
            using (PtyPair display = new PtyPair())
            using (var displayEnd = PtyPair.Open(display.B))
            {
                // Null keeps the constructor's default 杯 pattern.
                GlobalStatic.Ins.SerailMoitorSRegex = null;
                GlobalStatic.Ins.VirtualPortNameIn = pos.B;
                GlobalStatic.Ins.VirtualPortBaurateIn = 9600;
                // The relay writes to end A, and the test reads the copy at end B.
                GlobalStatic.Ins.VirtualPortNameOut = display.A;
                // Zero makes each tick wait the 200 ms default.
                GlobalStatic.Ins.LedSerialPortTimeOut = 0;
                HelperVirtualSerialPort relay = new HelperVirtualSerialPort();
                Raised<decimal> amounts = Raised<decimal>.Amounts(relay);
                relay.StartService();
                try
                {
                    pos.Write("合计 5");
                    // With UTF-8 as Encoding.Default, "合计 5" is 3+3+1+1 = 8 bytes and "杯 12" is
                    // 3+1+2 = 6 bytes.
                    Assert.Equal("合计 5", PtyPair.Read(displayEnd, 8));
                    // The text has no 杯, so it is relayed but raises nothing.
                    amounts.AssertNone();
                    pos.Write("杯 12");
                    Assert.Equal(12m, amounts.Next());
                    Assert.Equal("杯 12", PtyPair.Read(displayEnd, 6));
                }
                finally
                {
                    relay.StopService();
                }
            }
        }

        [Fact]
        public void SerialMonitorRaisesTheMstAmountOfAMessageWrittenInPartsOnce()
        {
            GlobalStatic.Ins.SerailMoitorSRegex = @"(?<MST>\d+\.\d+)";
            // A 10 ms wait, shorter than the 50 ms gap between the writes below, lets "1" settle
            // before the rest arrives.
            GlobalStatic.Ins.LedSerialPortTimeOut = 10;
            HelperSerialPortMoitor helper = new HelperSerialPortMoitor();
            Raised<decimal> amounts = Raised<decimal>.Amounts(helper);
            using (PtyPair pair = new PtyPair())
            {
                Monitoring monitoring = new SerialMonitorClass().CreateMonitor();
                // StartService would stop at the refused licence, so the test connects the monitor
                // itself and binds the handler by name.
                monitoring.OnWrite += (MonitoringWriteHandler)Delegate.CreateDelegate(typeof(MonitoringWriteHandler), helper, "monitoring_OnWrite");
                monitoring.Connect(pair.B);
                try
                {
                    // "1" settles unmatched before the rest comes, and is kept only as the message's start
                    pair.Write("1", "2.50\r\n");
                    Assert.Equal(12.50m, amounts.Next());
                    // The completed message raises its amount only once.
                    amounts.AssertNone();
                }
                finally
                {
                    monitoring.Disconnect();
                }
            }
        }

        [Fact]
        public void MoneyRecognizerRaisesItsPortAndTheNumberWritten()
        {
            using (PtyPair pair = new PtyPair())
            {
                MoneyRecognizer recognizer = new MoneyRecognizer(new SerialMonitorClass(), new Device(pair.B));
                Raised<Tuple<string, double>> written = new Raised<Tuple<string, double>>();
                recognizer.OnWriteSerialPortEvent += (port, value) => written.Add(Tuple.Create(port, value));
                try
                {
                    pair.Write(">>>12345.67");
                    // ">>>12345.67" must raise the port together with 12345.67 as a double.
                    Assert.Equal(Tuple.Create(pair.B, 12345.67), written.Next());
                }
                finally
                {
                    recognizer.stop();
                }
            }
        }

        [Fact]
        public void SerialMonitorStartServiceStopsAtTheRefusedLicence()
        {
            using (PtyPair pair = new PtyPair())
            {
                GlobalStatic.Ins.SerailMoitorSRegex = @"(?<MST>\d+)";
                GlobalStatic.Ins.LedSerialPortMoney = pair.B;
                GlobalStatic.Ins.LedSerialPortTimeOut = 100;
                HelperSerialPortMoitor helper = new HelperSerialPortMoitor();
                Raised<decimal> amounts = Raised<decimal>.Amounts(helper);
                helper.StartService();
                pair.Write("12\r\n");
                // With the licence refused, the written "12" raises no amount.
                amounts.AssertNone();
                helper.StopService();
            }
        }
    }
}

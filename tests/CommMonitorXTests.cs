using System;
using GlobalParams;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class CommMonitorXTests
    {
        [Fact]
        public void RaisesTheAmountBetween35And36()
        {
            using (PtyPair pair = new PtyPair())
            {
                GlobalStatic.Ins.LedSerialPortMoney = pair.B + ",4800,N,8,1";
                HelperSerialPortAxCommMonitorX11 helper = new HelperSerialPortAxCommMonitorX11();
                Raised<decimal> amounts = Raised<decimal>.Amounts(helper);
                helper.StartService();
                try
                {
                    Assert.True(helper.Active);
                    // The amount is the text between the markers 35 and 36, so "3512.5036" gives
                    // 12.50.
                    pair.Write("3512.5036");
                    Assert.Equal(12.50m, amounts.Next());
                }
                finally
                {
                    helper.StopService();
                }
            }
        }

        [Fact]
        public void WriteSubscriberGetsPortAndRawTextButNotTheSerialNumberReply()
        {
            using (PtyPair pair = new PtyPair())
            {
                GlobalStatic.Ins.LedSerialPortMoney = pair.B + ",4800,N,8,1";
                HelperSerialPortAxCommMonitorX11 helper = new HelperSerialPortAxCommMonitorX11();
                Raised<decimal> amounts = Raised<decimal>.Amounts(helper);
                Raised<Tuple<string, string>> written = new Raised<Tuple<string, string>>();
                helper.OnWriteSerialPortEvent += (port, data) => written.Add(Tuple.Create(port, data));
                helper.StartService();
                try
                {
                    // Per the test name, this two-byte write is the serial-number reply, which
                    // must reach no write subscriber.
                    pair.Write("\x0c\0");
                    written.AssertNone();
                    pair.Write("3512.5036");
                    Assert.Equal(Tuple.Create(pair.B, "3512.5036"), written.Next());
                    // The same text raised 12.50 in the first test, but with a write subscriber
                    // attached no amount is expected.
                    amounts.AssertNone();
                }
                finally
                {
                    helper.StopService();
                }
            }
        }

        [Fact]
        public void MissingPortLeavesTheServiceInactive()
        {
            // No such device exists, so opening the port fails and the service must stay inactive.
            GlobalStatic.Ins.LedSerialPortMoney = "/dev/rm-missing-port,4800,N,8,1";
            HelperSerialPortAxCommMonitorX11 helper = new HelperSerialPortAxCommMonitorX11();
            helper.StartService();
            Assert.False(helper.Active);
            helper.StopService();
        }
    }
}

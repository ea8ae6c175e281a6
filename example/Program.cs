using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GlobalParams;
using RecognizeMoney;

// Usage: Example.exe <recognizer> [seconds] [Setting=Value ...]
// Starts the recognizer (HelperVirtualSerialPort, HelperSerialPortMoitor, HelperSerialPortAxCommMonitorX11,
// HelperForm, HelpFormTwo, HelperOCRNew3_4) with the given GlobalStatic settings, prints each amount it
// recognizes with its sender, and stops on Enter or after the given number of seconds.
class Program
{
    static void Main(string[] args)
    {
        int seconds = 0;
        foreach (string arg in args.Skip(1))
        {
            string[] setting = arg.Split(new[] { '=' }, 2);
            if (setting.Length == 1)
            {
                int.TryParse(arg, out seconds);
                continue;
            }
            var field = typeof(GlobalStatic).GetField(setting[0]);
            field.SetValue(GlobalStatic.Ins, TypeDescriptor.GetConverter(field.FieldType).ConvertFromInvariantString(setting[1]));
        }
        IMoney recognizer = (IMoney)Activator.CreateInstance(typeof(IMoney).Assembly.GetType("RecognizeMoney." + args[0], true));
        recognizer.RecognizeEvent += (money, sender) => Console.WriteLine("{0} {1}", money, sender);
        recognizer.StartService();
        Console.WriteLine("started " + args[0]);
        if (seconds > 0)
        {
            Thread.Sleep(seconds * 1000);
        }
        else
        {
            Console.ReadLine();
        }
        recognizer.StopService();
        Console.WriteLine("stopped");
    }
}

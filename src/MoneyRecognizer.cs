/*
 * Listens on a device's serial port through a monitor made by the given SerialMonitor. Each
 * received chunk is decoded as ASCII, and the first decimal number in it is raised with the
 * device's port as a double. The constructor subscribes and connects at once, and stop
 * disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
using Hulu;
using LogFileHelper;
using CommonHelper;
using hhdspmcLib;

/// <summary>
/// 此处是测试打印数据格式，">>>12345.67"
/// ">>>12345.67"为收到信息，以串口1为例；根据串口收到的信息，把信息格式化,Encoding.ASCII
/// </summary>
public class MoneyRecognizer
{

    #region 回调函数的定义

    public event OnWriteSerialPortHandle OnWriteSerialPortEvent;

    /// <summary>
    /// 串口输出字符串值
    /// </summary>
    private void OnReadSerial(DateTime o, Array x)
    {
        List<byte> ListResultBuffer = new List<byte>();
        foreach (var item in x)
        {
            ListResultBuffer.Add((byte)item);
        }
        string strSearch = "(\\d+\\.?\\d*)";
        Match matchs;

        // Only the first match is used. For example, ">>>12345.67" yields "12345.67", and the
        // while loop breaks after one pass, so at most one event fires per chunk.
        matchs = Regex.Match(Encoding.ASCII.GetString(ListResultBuffer.ToArray()), strSearch);
        while(matchs.Length>0)
        {
            if (OnWriteSerialPortEvent != null)
            {
               this.OnWriteSerialPortEvent(device.Port, matchs.Groups[1].Value.ToDouble(0));
            }
            break;
        }
    }
      #endregion
   #region 全局变量定义
    private Device device;
    private Monitoring monitoring;
    private SerialMonitor  serialMonitor;
    #endregion

    public MoneyRecognizer(SerialMonitor serialMonitor, Device device)
    {
        this.serialMonitor = serialMonitor;
        this.device = device;
        // The handler is attached before Connect is called.
        monitoring = serialMonitor.CreateMonitor();
        monitoring.OnWrite += OnReadSerial;
        monitoring.Connect(device.Port);
    }


    public void stop() 
    {
        monitoring.Disconnect();
    }
}

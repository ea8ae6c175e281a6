using System;
using System.Collections.Generic;
using System.Threading;
using M_Model;
using GlobalParams;
using CommonHelper;
using LogFileHelper;
using System.Timers;

namespace RecognizeMoney
{
    public class HelpFormTwo : IMoney
    {
        private Thread threadRead = null;
        private bool IsStop = false;
        private bool IsStart = false;
        private WindowText IcrMng = null;
        private RecognizeHandle hmo;
        public event RecognizeHandle RecognizeEvent
        {
            add
            {
                RecognizeHandle event1 = this.hmo;
                while (true)
                {
                    RecognizeHandle hmo = event1;
                    RecognizeHandle combined = (RecognizeHandle)Delegate.Combine(hmo, value);
                    RecognizeHandle event2 = System.Threading.Interlocked.CompareExchange<RecognizeHandle>(ref this.hmo, combined, hmo);
                    if (object.ReferenceEquals(event2, hmo))
                    {
                        break;
                    }
                    event1 = event2;
                }
            }
            remove
            {
                RecognizeHandle event1 = this.hmo;
                while (true)
                {
                    RecognizeHandle hmo = event1;
                    RecognizeHandle remaining = (RecognizeHandle)Delegate.Remove(hmo, value);
                    RecognizeHandle event2 = System.Threading.Interlocked.CompareExchange<RecognizeHandle>(ref this.hmo, remaining, hmo);
                    if (object.ReferenceEquals(event2, hmo))
                    {
                        break;
                    }
                    event1 = event2;
                }
            }
        }
        public void StartService()
        {
            int lastTime = Environment.TickCount;
            IsStart = true;
            IsStop = false;
            if (threadRead != null)
            {
                return;
            }
            this.threadRead = new Thread(delegate()
            {
                int nCount = 0;
                int times = GlobalStatic.Ins.FormTimeRead;
                while (!IsStop)
                {
                    if (lastTime + times <= Environment.TickCount)
                    {
                        lastTime = Environment.TickCount;
                        try
                        {
                            nCount++;
                            decimal result = decimal.MinValue;
                            bool b = IcrMng.read(out result);
                            if (result == decimal.MinValue)
                            {
                                b = false;
                            }
                            if (b == true)
                            {
                                nCount = 0;
                                if (null != hmo)
                                {
                                    hmo(result, this);
                                }
                            }
                            else if (nCount > 5)//防止摄像头没插入直接返回200的100
                            {
                                nCount = 0;
                                if (null != hmo)
                                {
                                    hmo(0, this);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log.Error(MultiLanguage.GetValue(9006), ex);
                        }
                    }
                    else
                    {
                        Thread.Sleep(2);
                    }
                    times = GlobalStatic.Ins.FormTimeRead;
                }
            });
            threadRead.Priority = ThreadPriority.Highest;
            threadRead.IsBackground = true;
            threadRead.Start();
        }

        public void StopService()
        {
            IsStop = true;
            try
            {
                if (threadRead != null)
                {
                    threadRead.Abort();
                }
            }
            catch { }
            threadRead = null;
        }

        public HelpFormTwo()
        {
            IcrMng = new WindowText();
        }
    }
}

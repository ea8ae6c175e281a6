/*
 * Polls a WindowText reader on a dedicated high-priority background thread and passes each value
 * it reads to RecognizeEvent subscribers. StartService launches the loop, which reads once every
 * GlobalStatic.Ins.FormTimeRead milliseconds and sleeps 2 ms between checks. StopService sets the
 * stop flag and aborts the thread. After more than five failed reads in a row, subscribers receive
 * 0 instead of a value.
 */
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
        /// <summary>
        /// Null means no polling thread exists, and StartService checks this before creating one.
        /// </summary>
        private Thread threadRead = null;
        private bool IsStop = false;
        private bool IsStart = false;
        private WindowText windowText = null;
        private RecognizeHandle recognizeHandle;
        /// <summary>
        /// Both accessors retry Combine or Remove until CompareExchange confirms that no other
        /// thread replaced the delegate in between, so concurrent subscriptions are not lost.
        /// </summary>
        public event RecognizeHandle RecognizeEvent
        {
            add
            {
                RecognizeHandle event1 = this.recognizeHandle;
                while (true)
                {
                    RecognizeHandle current = event1;
                    RecognizeHandle combined = (RecognizeHandle)Delegate.Combine(current, value);
                    RecognizeHandle event2 = System.Threading.Interlocked.CompareExchange<RecognizeHandle>(ref this.recognizeHandle, combined, current);
                    if (object.ReferenceEquals(event2, current))
                    {
                        break;
                    }
                    event1 = event2;
                }
            }
            remove
            {
                RecognizeHandle event1 = this.recognizeHandle;
                while (true)
                {
                    RecognizeHandle current = event1;
                    RecognizeHandle remaining = (RecognizeHandle)Delegate.Remove(current, value);
                    RecognizeHandle event2 = System.Threading.Interlocked.CompareExchange<RecognizeHandle>(ref this.recognizeHandle, remaining, current);
                    if (object.ReferenceEquals(event2, current))
                    {
                        break;
                    }
                    event1 = event2;
                }
            }
        }
        public void StartService()
        {
            // The first read happens only once FormTimeRead milliseconds have passed since this
            // call.
            int lastTime = Environment.TickCount;
            IsStart = true;
            IsStop = false;
            // If a thread already exists, a repeated call only clears IsStop and keeps that
            // thread.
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
                    // For example, with lastTime 1000 and times 200, the next read runs at tick
                    // 1200 or later.
                    if (lastTime + times <= Environment.TickCount)
                    {
                        lastTime = Environment.TickCount;
                        try
                        {
                            nCount++;
                            decimal result = decimal.MinValue;
                            bool b = windowText.read(out result);
                            // A result of decimal.MinValue counts as a failed read even when read
                            // returned true.
                            if (result == decimal.MinValue)
                            {
                                b = false;
                            }
                            if (b == true)
                            {
                                // A successful read resets the count of consecutive failures.
                                nCount = 0;
                                if (null != recognizeHandle)
                                {
                                    recognizeHandle(result, this);
                                }
                            }
                            else if (nCount > 5)//防止摄像头没插入直接返回200的100
                            {
                                // On the sixth consecutive failure nCount reaches 6, so 0 is
                                // reported and the count starts over.
                                nCount = 0;
                                if (null != recognizeHandle)
                                {
                                    recognizeHandle(0, this);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from read or from a handler are logged, and the loop
                            // keeps running.
                            LogHelper.Log.Error(MultiLanguage.GetValue(9006), ex);
                        }
                    }
                    else
                    {
                        Thread.Sleep(2);
                    }
                    // The interval is read again on every pass, so a changed FormTimeRead takes
                    // effect without a restart.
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
                    // Abort ends the loop even while a read is in progress, and any exception it
                    // throws is ignored.
                    threadRead.Abort();
                }
            }
            catch { }
            // Clearing the reference lets a later StartService create a new thread.
            threadRead = null;
        }

        public HelpFormTwo()
        {
            // One reader is created per instance and shared by every thread that StartService
            // starts.
            windowText = new WindowText();
        }
    }
}

/*
 * Implements IMoney by polling a window named "TMoneyForm" and raising RecognizeEvent with the
 * text of its first child window, converted to a decimal. A second thread keeps a helper program
 * running for as long as a kill.file marker sits in the application start folder. StartService
 * resets the flags and starts both threads. The isObjExit flag is shared by both threads:
 * StopService sets it, and so does the watcher thread when the marker file disappears, which ends
 * the polling loop too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;
using CommonHelper;
using System.Windows.Forms;
using M_Model;
using Hulu;
using LogFileHelper;


namespace RecognizeMoney
{
    public class HelperOCRNew3_4 : IMoney
    {
        /// <summary>
        /// Set true by StartService, which makes StopService wait 100 ms before aborting the
        /// threads.
        /// </summary>
        private bool isTimeout = false;
        /// <summary>
        /// Shared stop flag read by both loops on every pass.
        /// </summary>
        private bool isObjExit = false;
        private Thread threadMoneyRead;
        private Thread threadProcessClose;
        /// <summary>
        /// Raised on the polling thread, not on the thread that called StartService, so handlers
        /// that touch UI controls must marshal themselves.
        /// </summary>
        public  event RecognizeHandle RecognizeEvent;
         
        

        #region IMoney 成员
        public void StartService()
        {
            int StartTime = Environment.TickCount;
            isTimeout = true;
            isObjExit = false;
            KillOCRServiceExe();

            threadMoneyRead = new Thread(new ThreadStart(delegate
            {
                while (true)
                {
                    if (isObjExit)
                    {
                        break;
                    }

                    // Throttles reads to one per OCRMillSecond. With a value of 200, the loop
                    // sleeps 2 ms at a time until 200 ms have passed since StartTime, then resets
                    // StartTime and reads once.
                    if (Environment.TickCount - StartTime < GlobalParams.GlobalStatic.Ins.OCRMillSecond)
                    {
                        Thread.Sleep(2);
                        continue;
                    }
                    StartTime = Environment.TickCount;

                    if (this.RecognizeEvent != null)
                    {
                        // Any failure in the window lookup or the conversion is swallowed, so
                        // polling continues on the next interval.
                        try
                        {

                            // A zero handle means the window is not open, and this interval passes
                            // without raising the event.
                            IntPtr hMoneyform = CommonHelper.WinAPI.FindWindow(null, "TMoneyForm");//钱框
                       


                            if (hMoneyform != IntPtr.Zero)
                            {
                                List<IntPtr> ListChild = CommonHelper.WinAPI.EnumChildWindows(hMoneyform);
                                if (ListChild != null)
                                {
                                    if (ListChild.Count > 0)
                                    {
                                        // Only the first enumerated child's text is used, and
                                        // blank text raises nothing.
                                        var txtValue = CommonHelper.WinAPI.GetWindowText(ListChild[0]);

                                        if (!string.IsNullOrWhiteSpace(txtValue))
                                        {

                                            this.RecognizeEvent(txtValue.ToDecimal(0m), this);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }));
            threadMoneyRead.Priority = ThreadPriority.Highest;
            threadMoneyRead.Start();

            threadProcessClose = new Thread(new ThreadStart(delegate
                {
                    // FileInfo caches its state, so Refresh is called on each pass to see whether
                    // the file has been created or deleted.
                    FileInfo finfo = new FileInfo(GlobalParams.GlobalMemory.AppStartPath + "\\kill.file");
                    while (true)
                    {
                        if (isObjExit)
                        {
                            break;
                        }
                        finfo.Refresh();
                        if (finfo.Exists)
                        {
                            // The process name checked is the marker's file name without its
                            // extension. While that process runs, the loop rechecks every 500 ms.
                            if (CommonHelper.ProcessHelper.ProcessIsExist(Path.GetFileNameWithoutExtension(finfo.FullName)))
                            {
                                Thread.Sleep(500);
                            }
                            else
                            {
                                // Runs the marker file itself from its own folder with no window,
                                // then waits 5 s so the new process can appear before the next
                                // check.
                                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                                ProcessStartInfo startinfo = new ProcessStartInfo();
                                startinfo.FileName = finfo.Name;
                                startinfo.WorkingDirectory = finfo.DirectoryName;
                                startinfo.CreateNoWindow = true;
                                startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                                startinfo.UseShellExecute = false;
                                proc.StartInfo = startinfo;
                                proc.Start();
                                Thread.Sleep(5000);
                            }
                        }
                        else
                        {
                            // When the marker is missing, the flag is raised, which also stops the
                            // polling thread, and this thread returns.
                            isObjExit = true;
                            LogHelper.Log.Info("", null);
                            return;
                        }
                    }
                }));
            threadProcessClose.Priority = ThreadPriority.Highest;
            threadProcessClose.Start();

        }

        public void StopService()
        {
            // Raising the flag first lets both loops leave on their next pass before Abort is
            // called.
            isObjExit = true;
            if (isTimeout)
            {
                Thread.Sleep(100);
            }

            try
            {
                if (threadProcessClose != null)
                {
                    threadProcessClose.Abort();
                    threadProcessClose = null;
                }
                if (threadMoneyRead != null)
                {
                    threadMoneyRead.Abort();
                    threadMoneyRead = null;
                }

                // Every process is disposed after the check, whether or not it was killed. A
                // failed Kill is ignored so the scan goes on.
                foreach (Process p in Process.GetProcesses())
                {
                    if (p.StartInfo != null)
                    {
                        if (p.ProcessName.Contains("超级无敌OCR"))
                        {
                            try
                            {
                                p.Kill();

                            }
                            catch
                            {
                            }
                        }
                    }
                    p.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing. Threads are only created in StartService.
        /// </summary>
        public HelperOCRNew3_4()
        {
        }

        /// <summary>
        /// Only sets the process's current directory to the application base directory.
        /// </summary>
        private static void KillOCRServiceExe()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

        }
        #endregion
    }
}

using System;
using System.Diagnostics;
using System.IO;
using LogFileHelper;

namespace CommonHelper
{
    public static class ProcessHelper
    {
        public static bool ProcessIsExist(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public static void StartProcessWaitForExit(string fileName, string arguments)
        {
            using (Process process = Process.Start(fileName, arguments))
            {
                process.WaitForExit();
            }
        }
    }

    public static class cmdHelper
    {
        /// <summary>
        /// 把命令写入文件，成功时返回 true
        /// </summary>
        public static bool WriteCMDContent(string content, string path)
        {
            try
            {
                File.WriteAllText(path, content);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("写入命令文件失败:" + path, ex);
                return false;
            }
        }
    }
}

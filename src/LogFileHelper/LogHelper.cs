using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace LogFileHelper
{
    /// <summary>
    /// 写入 Log/RecognizeMoney.log 的日志
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog Log;

        static LogHelper()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
            FileAppender appender = new FileAppender
            {
                File = Path.Combine(GlobalParams.GlobalMemory.AppStartPath, "Log", "RecognizeMoney.log"),
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly), appender);
            Log = LogManager.GetLogger(typeof(LogHelper));
        }
    }
}

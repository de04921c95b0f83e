/*
 * Static wrapper around one log4net logger named "CDXConnectorLogger", configured from the
 * application config file through the assembly-level XmlConfigurator attribute. Info, warning and
 * debug messages are dropped unless that level is enabled; errors are always passed to log4net.
 */
using System;

using log4net;

[assembly: log4net.Config.XmlConfigurator]

namespace gov.en.ixdezo.CDXConnector
{
    public class Logger
    {
        /*
         * 
         * We are using the Log4Net API.  

         * Configuration is in the 
         *    VESConnectorServer 
         *      App.config file or 
         *    VESCDXConfig.exe.config.
         * 
         * For more information, see http://logging.apache.org/log4net/
        */

        private static readonly ILog log = LogManager.GetLogger("CDXConnectorLogger");

        public static void LogInfo(String info)
        {
            if (log.IsInfoEnabled) log.Info(info);
        }

        public static void LogWarning(String warning)
        {
            if (log.IsWarnEnabled) log.Warn(warning);
        }

        public static void LogError(String error, Exception e)
        {
            // Passing the exception lets log4net record its type and stack trace, not just the
            // message.
            log.Error(error, e);
        }

        public static void LogError(String error)
        {
            log.Error(error);
        }

        public static void LogDebug(String debugInfo)
        {
            if (log.IsDebugEnabled) log.Debug(debugInfo);
        }
    }
}

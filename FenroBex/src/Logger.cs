/*
 * Sets up log4net once, using a config file next to the executable and three per-level log file
 * paths inside a folder the caller gives. It then formats message text for one shared
 * LoggerPrinter. Each Printer overload builds one string, stores it in that printer and returns
 * it, and the caller finishes the call with ToError, ToWarn or ToInfo. InitLogger must run first
 * with a non-empty path, because until then LogPrinter is null.
 */
using System;
using log4net;
using log4net.Config;
using System.IO;
using log4net.Core;
using System.Reflection;

namespace FenroBex
{
    public class Logger
    {
        public static LoggerPrinter LogPrinter { get; private set; }
        public static string DefaultLogPath { get; private set; }

        /// <summary>
        /// Only the first call with a non-empty filePath takes effect. Later calls return at once
        /// because LogPrinter is already set.
        /// </summary>
        public static void InitLogger(string filePath, string fileTitle)
        {
            if (LogPrinter != null)
                return;

            if (string.IsNullOrEmpty(filePath))
                return;

            DefaultLogPath = filePath;

            // These global properties are set before Configure so the configuration can read them.
            // For filePath C:\Log and fileTitle App, the error file is C:\Log\App_Error.log.
            log4net.GlobalContext.Properties["ErrorLogPathName"] = Path.Combine(DefaultLogPath, $"{fileTitle}_Error.log");
            log4net.GlobalContext.Properties["WarnLogPathName"] = Path.Combine(DefaultLogPath, $"{fileTitle}_Warn.log");
            log4net.GlobalContext.Properties["InfoLogPathName"] = Path.Combine(DefaultLogPath, $"{fileTitle}_Info.log");

            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log4Net.config")));
            // The logger is named after the Logger type itself, so every message goes through this
            // one log4net logger, whatever type is passed to Printer.
            LogPrinter = new LoggerPrinter(LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType));
        }

        public static LoggerPrinter Printer(string message)
        {
            LogPrinter.SetLogMsg(message);
            return LogPrinter;
        }

        public static LoggerPrinter Printer(string message, Type type)
        {
            LogPrinter.SetLogMsg($"{type}{Environment.NewLine}{message}");
            return LogPrinter;
        }

        public static LoggerPrinter Printer(string message, Type type, string category)
        {
            LogPrinter.SetLogMsg($"{type} [{category}]{Environment.NewLine}{message}");
            return LogPrinter;
        }

        public static LoggerPrinter Printer(string message, Exception exception)
        {
            LogPrinter.SetLogMsg($"{message}{Environment.NewLine}StackTrace:{Environment.NewLine}{exception}");
            return LogPrinter;
        }

        public static LoggerPrinter Printer(string message, Exception exception, Type type)
        {
            LogPrinter.SetLogMsg($"{type}{Environment.NewLine}{message}{Environment.NewLine}StackTrace:{Environment.NewLine}{exception}");
            return LogPrinter;
        }

        /// <summary>
        /// For message x, type Program and category Main, the text is FenroBex.Program [Main], x
        /// and StackTrace: on separate lines, followed by the exception's ToString output.
        /// </summary>
        public static LoggerPrinter Printer(string message, Exception exception, Type type, string category)
        {
            LogPrinter.SetLogMsg($"{type} [{category}]{Environment.NewLine}{message}{Environment.NewLine}StackTrace:{Environment.NewLine}{exception}");
            return LogPrinter;
        }
    }
}

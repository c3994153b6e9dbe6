/*
 * Configures log4net from code instead of a config file. Log turns on basic configuration, sets
 * the level of one named logger, and attaches a new file appender to the root logger, so output
 * from any logger that reaches the root is also written to the given file. The other methods are
 * the building blocks Log uses, and each fetches its logger or repository through LogManager.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;

namespace ProFit.Setup
{
    public static class Log4NetAppender
    {
        /// <summary>
        /// These are the logger name, appender name and level that Log applies. Methods that take a
        /// loggerName parameter do not see this field, because the parameter shadows it.
        /// </summary>
        private static readonly string loggerName = "XYZ";
        private static readonly string appenderName = "DEF";
        private static readonly string loggerLevel = "ALL";

        public static ILog GetLogger(string loggerName)
        {
            return LogManager.GetLogger(loggerName);
        }

        public static Logger GetLoggerImplementation(string loggerName)
        {
            return GetLogger(loggerName).Logger as Logger;
        }

        public static void SetLevel(string loggerName, string levelName)
        {
            Logger logger = GetLoggerImplementation(loggerName);
            logger.Level = logger.Hierarchy.LevelMap[levelName];
        }

        public static void AddAppender(string loggerName, IAppender appender)
        {
            Logger logger = GetLoggerImplementation(loggerName);
            logger.AddAppender(appender);
        }

        // Yes, they intend for this all to be done through config files, but we want to
        // be able to do this dynamically.
        public static void AddAppenderToRoot(IAppender appender)
        {
            Hierarchy hierarchy = LogManager.GetRepository() as Hierarchy;
            hierarchy.Root.AddAppender(appender);
        }

        public static IAppender CreateFileAppender(string name, string fileName)
        {
            FileAppender fileAppender = new FileAppender();
            fileAppender.Name = name;
            fileAppender.File = fileName;
            // With AppendToFile false, opening the appender truncates any existing file at that
            // path instead of adding to it.
            fileAppender.AppendToFile = false;
            log4net.Layout.PatternLayout layout = new log4net.Layout.PatternLayout();
            layout.ConversionPattern = "%d [%t] %-5p %c [%x] - %m%n";
            // ActivateOptions applies the properties set above. The layout and the appender each
            // need this call before they are used.
            layout.ActivateOptions();
            fileAppender.Layout = layout;
            fileAppender.ActivateOptions();
            return fileAppender;
        }

        public static string TestLog(string testFile)
        {
            Log(testFile);
            return loggerName;
        }

        public static void Log(string fileNamePath)
        {
            BasicConfigurator.Configure();
            SetLevel(loggerName, loggerLevel);
            AddAppenderToRoot(CreateFileAppender(appenderName, fileNamePath));
        }
    }
}

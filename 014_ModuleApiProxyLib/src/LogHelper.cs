/*
 * Configures log4net from a config file the first time the static class is touched, preferring a
 * fixed subfolder of common application data over the executable's folder, and keeps watching that
 * file for edits.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;

namespace ModuleApiProxyLib
{
    internal static class LogHelper
	{
        static LogHelper()
		{
            InitializeLogger();
        }

        private static void InitializeLogger()
		{
            string logFileName = "ModuleApiProxyLib.config";
            string additionalLogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PRIVEVEX\NOAH\ConfigFiles");
            string? defaultLogDir = Path.GetDirectoryName(Environment.ProcessPath);
            string directory = string.Empty;

            // When the file exists in both places, the common application data copy wins.
            if (File.Exists(Path.Combine(additionalLogDir, logFileName)))
			{
                directory = additionalLogDir;
            }
			else if (defaultLogDir != null && File.Exists(Path.Combine(defaultLogDir, logFileName)))
			{
                directory = defaultLogDir;
            }

            // If neither file exists, the directory stays empty, so the bare file name is resolved
            // against the current working directory.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(directory, logFileName)));
        }

    }
}

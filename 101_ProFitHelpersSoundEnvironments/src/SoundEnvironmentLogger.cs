/*
 * Writes scene-tagged info messages to one logger, created on first use from the
 * ISoundEnvironmentBase type. Each message includes the environment name upper-cased with the
 * invariant culture, behind a prefix that differs between LogEntry and LogInfo.
 */
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProFit.Helpers.SoundEnvironments
{
    public sealed class SoundEnvironmentLogger
    {
        private static ProFit.Framework.Components.IBasicLog _log;

        public static ProFit.Framework.Components.IBasicLog Log
        {
            get
            {
                // The logger is fetched on the first read of Log and reused by every later call.
                if (_log == null)
                {
                    _log = BasicLogManager.GetLogger(typeof(ISoundEnvironmentBase));
                }
                return _log;
            }
        }

        public static void LogEntry(SoundEnvironment demoRoomSoundEnvironment, string message)
        {
            // For Restaurant and message m this writes "DemoRoom Volume Log ~ scene:RESTAURANT m",
            // with no separator between the scene name and the message.
            Log.Info("DemoRoom Volume Log ~ scene:" + demoRoomSoundEnvironment.ToString().ToUpper(CultureInfo.InvariantCulture) + " " + message);
        }

        public static void LogInfo(SoundEnvironment demoRoomSoundEnvironment, string message)
        {
            // For Home and message m this writes "DemoRoom Log - scene: HOME | m".
            string logMessage = String.Format(CultureInfo.InvariantCulture, "DemoRoom Log - scene: {0} | {1}",
                demoRoomSoundEnvironment.ToString().ToUpper(CultureInfo.InvariantCulture), message);

            Log.Info(logMessage);
        }


        /// <summary>
        /// Logs the volume level chosen for a movie character ("character,level").
        /// </summary>
        public static void LogDemoRoomVolumeLevel(SoundEnvironment environment, string args)
        {
            string[] messageParams = new string[2];
            // args must contain at least one comma: "Narrator,5" logs "movie character: Narrator
            // volume level: 5"; without a comma the second index throws IndexOutOfRangeException,
            // and fields after the second are ignored.
            messageParams = args.Split(',');

            StringBuilder sb = new StringBuilder("movie character: ");
            sb.Append( messageParams[0].ToString() );
            sb.Append(" volume level: ");
            sb.Append( messageParams[1].ToString() );
            string message = sb.ToString();

            LogEntry(environment, message);
        }
    }
}

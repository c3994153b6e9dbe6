/*
 * Thin log4net wrapper that logs every message at Info level under the constructor's type; the
 * two-argument form writes "name: value".
 */
using System;
using log4net;
using ProFit.Setup.InstallProcess;

namespace ProFit.Setup.ViewModel
{
    public class Log4Wrap
    {
        private readonly ILog log_;

        public Log4Wrap(Type t)
        {
            log_ = LogManager.GetLogger(t);
        }

        public void Log(string name, string value)
        {
            log_.Info(name + ": " + value);
        }

        public void Log(string value)
        {
            log_.Info(value);
        }
    }
}

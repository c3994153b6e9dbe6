/*
 * Hands out one cached logger per category name: it creates the logger on the first request and
 * returns the same instance afterwards. Added providers are kept only so Dispose can dispose them
 * before both collections are cleared.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    internal class NoahlinkWireless2LoggerFactory : ILoggerFactory
    {
        public void AddProvider(ILoggerProvider provider)
        {
            _loggerProviders.Add(provider);
        }

        public ILogger CreateLogger(string categoryName)
        {
            // GetOrAdd receives an already built logger, so one is constructed on every call even
            // when the cached instance is returned.
            return _loggers.GetOrAdd(categoryName, new NoahlinkWireless2Logger(categoryName));
        }

        public void Dispose()
        {
            foreach (var provider in _loggerProviders)
            {
                provider.Dispose();
            }

            _loggers.Clear();
            _loggerProviders.Clear();
        }

        private readonly ConcurrentDictionary<string, ILogger> _loggers = new ConcurrentDictionary<string, ILogger>();
        private readonly List<ILoggerProvider> _loggerProviders = new List<ILoggerProvider>();
    }
}

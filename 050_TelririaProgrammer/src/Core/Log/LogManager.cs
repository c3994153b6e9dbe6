using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Telriria.Programmer.Core.Log
{
    /// <summary>
    /// The programmer core's two loggers: the internal one for the core's own tracing and the public
    /// one for what its users should see. Both write through the logger factory the host installs
    /// (SetLogFactory); until then they write nowhere.
    /// </summary>
    public static class LogManager
    {
        private static ILoggerFactory _factory = NullLoggerFactory.Instance;
        private static bool _ownsFactory;

        public static TelririaLogger InternalLogger { get; private set; } = new TelririaLogger(NullLogger.Instance);

        public static TelririaLogger PublicLogger { get; private set; } = new TelririaLogger(NullLogger.Instance);

        /// <summary>
        /// Installs the factory the loggers write through. With ownsFactory set, the factory is
        /// disposed when another one replaces it.
        /// </summary>
        public static void SetLogFactory(ILoggerFactory factory, bool ownsFactory)
        {
            if (_ownsFactory && !ReferenceEquals(_factory, factory))
            {
                _factory.Dispose();
            }

            _factory = factory ?? NullLoggerFactory.Instance;
            _ownsFactory = factory != null && ownsFactory;
            InternalLogger = new TelririaLogger(_factory.CreateLogger("Telriria.Programmer.Internal"));
            PublicLogger = new TelririaLogger(_factory.CreateLogger("Telriria.Programmer"));
        }
    }
}

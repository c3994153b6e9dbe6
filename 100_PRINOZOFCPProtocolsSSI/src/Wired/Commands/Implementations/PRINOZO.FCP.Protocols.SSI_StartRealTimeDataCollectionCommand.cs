/*
 * Sends a single-byte slave command that starts real-time data collection, with the byte
 * defaulting to 0x0f. The class implements no command interface. It takes its executor through the
 * constructor as well as marking the field for injection, so it can be built directly with an
 * executor in hand.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StartRealTimeDataCollectionCommand
    {
        private readonly byte _startRealTimeDataCollectionCommandCode;


        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        public StartRealTimeDataCollectionCommand(ICanExecuteSlaveCommand connection, byte commandCode = 0x0f)
        {
            _connection = connection;
            _startRealTimeDataCollectionCommandCode = commandCode;
        }

        /// <summary>
        /// The frame is just the code byte with no payload, and it uses the executor's default
        /// response setting.
        /// </summary>
        public void StartRealTimeDataCollection()
        {
            _connection.ExecuteSlaveCommand(new[] {_startRealTimeDataCollectionCommandCode});
        }

    }
}

/*
 * Sends a single-byte slave command that stops real-time data collection, defaulting to 0x10, the
 * counterpart of the start command's 0x0f. Like that class, it takes the executor through its
 * constructor, implements no command interface and sends no payload.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StopRealTimeDataCollectionCommand
    {
        private readonly byte _stopRealTimeDataCollectionCommandCode;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        public StopRealTimeDataCollectionCommand(ICanExecuteSlaveCommand connection, byte commandCode = 0x10)
        {
            _connection = connection;
            _stopRealTimeDataCollectionCommandCode = commandCode;
        }

        public void StopRealTimeDataCollection()
        {
            _connection.ExecuteSlaveCommand(new[] {_stopRealTimeDataCollectionCommandCode});
        }

    }
}

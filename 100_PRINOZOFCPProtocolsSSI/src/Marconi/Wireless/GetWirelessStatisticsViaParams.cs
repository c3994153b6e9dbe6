/*
 * Reads wireless statistics from the device by sending a one-byte slave command and decoding the
 * reply with the given parameter definition. Each read of CurrentWirelessStatistics sends the
 * command again and asks for exactly the definition's byte size.
 */
namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Parameters.PhysicalDefinitions;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

    public class GetWirelessStatisticsViaParams : IGetWirelessStatistics
    {
        private const byte GetWirelessDataCommandCode = 0x001A;

        /// <summary>
        /// Marked as a dependency rather than set by the constructor; the property reads it on
        /// every access.
        /// </summary>
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _connection;
        private readonly ParameterDefinition<WirelessStatistics> _definition;

        public GetWirelessStatisticsViaParams(ParameterDefinition<WirelessStatistics> definition)
        {
            _definition = definition;
        }

        public WirelessStatistics CurrentWirelessStatistics => _definition.DecodeValue(
            new ArrayBackedRandomAccessBuffer(
                _connection.ProcessSlaveCommand(new[] { GetWirelessDataCommandCode }, _definition.ByteSize)));
    }
}

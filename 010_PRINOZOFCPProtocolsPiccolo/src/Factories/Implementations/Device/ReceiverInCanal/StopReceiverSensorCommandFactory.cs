namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.ReceiverInCanal
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.ReceiverInCanal;

    /// <summary>
    /// Factory to create StopReceiverSensor command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.")]
    public class StopReceiverSensorCommandFactory : DeviceSubCommandFactory, IStopReceiverSensorCommandFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StopReceiverSensorCommandFactory"/> class.
        /// </summary>
        public StopReceiverSensorCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode => 0x06;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex => 6;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType => DeviceCommandType.Receiver;

        /// <summary>
        /// Creates a new StopReceiverSensor packet.
        /// </summary>
        /// <param name="type">Sensor type.</param>
        /// <param name="mode">Sensor mode.</param>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<int> CreateCommand(ReceiverSensorType type, ReceiverSensorMode mode)
        {
            // This reuses the start factory's blacklist, so stopping is refused for exactly the
            // pairs that starting refuses. Changing that list affects both commands.
            if (StartReceiverSensorCommandFactory.ReceiverTypeAndModeBlacklist.Any(e => e.Item1 == type && e.Item2 == mode))
            {
                throw new InvalidOperationException("The type of sensor provided does not support the provided measurement mode.");
            }

            // The leading 0x02 matches the two bytes that follow, type and mode. There is no
            // sample count here, unlike the start command.
            var bytes = new List<byte> { 0x02, (byte)type, (byte)mode };
            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, GetSubCommandBytes(bytes), false, DecodeResponse);
        }

        /// <summary>
        /// The first response byte is the result, and the remaining bytes are passed on unconsumed.
        /// </summary>
        private int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var response = responseFromAid as IReadOnlyList<byte>;
            remainingBytes = ArraySegmentExtensions.Skip(responseFromAid, 1);
            return response[0];
        }
    }
}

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
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Factory to create StartReceiverSensor command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.")]
    public class StartReceiverSensorCommandFactory : DeviceSubCommandFactory, IStartReceiverSensorCommandFactory
    {
        /// <summary>
        /// A blacklist of ReceiverType and ReceiverMode combinations that are not supported values.
        /// </summary>
        public static readonly List<(ReceiverSensorType, ReceiverSensorMode)> ReceiverTypeAndModeBlacklist =
            new List<(ReceiverSensorType, ReceiverSensorMode)>
            {
                // valid ReceiverType and ReceiverMode excluded combination is: R2, CMO_CONTINUOUS
                (ReceiverSensorType.RECEIVER_R2, ReceiverSensorMode.CMO_CONTINUOUS),

                // valid ReceiverType and ReceiverMode excluded combination is: R3, CMO_CONTINUOUS
                (ReceiverSensorType.RECEIVER_R3, ReceiverSensorMode.CMO_CONTINUOUS)
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="StartReceiverSensorCommandFactory"/> class.
        /// </summary>
        public StartReceiverSensorCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode => 0x05;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex => 5;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType => DeviceCommandType.Receiver;

        /// <summary>
        /// Creates a new Start Receiver Sensor packet.
        /// </summary>
        /// <param name="type">Sensor type.</param>
        /// <param name="mode">Sensor mode.</param>
        /// <param name="numberOfSamples">Number of samples to collect.</param>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<int> CreateCommand(ReceiverSensorType type, ReceiverSensorMode mode, int numberOfSamples)
        {
            // The sample count must be between 1 and 65535 so it fits the 2-byte big-endian field
            // below.
            numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), 1, ushort.MaxValue);

            // Blacklisted type and mode pairs are rejected before any bytes are built. The range
            // check above runs first, so a bad count is reported ahead of a bad pair.
            if (ReceiverTypeAndModeBlacklist.Any(e => e.Item1 == type && e.Item2 == mode))
            {
                throw new InvalidOperationException("The type of sensor provided does not support the provided measurement mode.");
            }

            var sampleCount = (ushort)numberOfSamples;
            // The leading 0x04 matches the four bytes that follow: type, mode and the two-byte
            // sample count.
            var bytes = new List<byte> { 0x04, (byte)type, (byte)mode, sampleCount.HighByte(), sampleCount.LowByte() };
            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, GetSubCommandBytes(bytes), false, DecodeResponse);
        }

        /// <summary>
        /// The first response byte is the result. Only that byte is consumed, and the rest is
        /// handed back for further decoding.
        /// </summary>
        private int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var response = responseFromAid as IReadOnlyList<byte>;
            remainingBytes = ArraySegmentExtensions.Skip(responseFromAid, 1);
            return response[0];
        }
    }
}

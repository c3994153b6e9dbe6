/*
 * Builds the enter and exit programming-mode commands for the programming service and decodes
 * their one-byte status reply. The two concrete factories differ only in how they fold their
 * boolean options into a flag byte and in their capability bit index. The shared base class
 * supplies command code 0x08, the three-byte command layout, logging and decoding. Neither command
 * takes the programming lock. The injected logger is used by every create call and by
 * DecodeResponse on failure.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    using System;
    using PRINOZO.Common.ComponentFramework;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using static System.FormattableString;

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.", false)]
    public class RequestProgrammingModeCommandFactory : RequestProgrammingModeCommandFactoryBase, IRequestProgrammingModeCommandFactory
    {
        public IPiccoloCommand<bool> CreateEnterProgrammingModeCommand(bool forceReinitOnWirelessReconnectionTimeout)
        {
            // Only bit 0 is used here: true gives flag 0x01 and false gives 0x00.
            var forceReinitByte = (byte)(forceReinitOnWirelessReconnectionTimeout ? 0x01 : 0);

            return EnterProgrammingModeCommand(forceReinitByte);
        }

        public IPiccoloCommand<bool> CreateExitProgrammingModeCommand()
        {
            return ExitProgrammingModeCommand();
        }

        public override int CapabilityBitIndex { get; } = 0x08;
    }

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.", false)]
    public class RequestProgrammingModeCommandFactoryV1a : RequestProgrammingModeCommandFactoryBase, IRequestProgrammingModeCommandFactoryV1a
    {
        public IPiccoloCommand<bool> CreateEnterProgrammingModeCommand(bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout)
        {
            var forceReinitByte = (byte)(forceReinitOnWirelessReconnectionTimeout ? 0x01 : 0);
            var forceExitProgMode = forceExitProgrammingModeOnWirelessInactivityTimeout ? (byte)0x02 : (byte)0;

            // Bit 0 carries forceReinit and bit 1 carries forceExit, so both true give 0x01 | 0x02
            // = 0x03.
            return EnterProgrammingModeCommand((byte)(forceReinitByte | forceExitProgMode));
        }

        public IPiccoloCommand<bool> CreateExitProgrammingModeCommand()
        {
            return ExitProgrammingModeCommand();
        }

        /// <summary>
        /// The index comes from AddressRange.GetBitCount(3, 7) rather than a literal such as the
        /// 0x08 of the other factory.
        /// </summary>
        public override int CapabilityBitIndex { get; } = AddressRange.GetBitCount(3, 7);
    }

    public abstract class RequestProgrammingModeCommandFactoryBase
    {
        public byte CommandCode { get; } = 0x08;
        [NeedsDependency]
        internal readonly ICategorizedLogger _logger;

        public abstract int CapabilityBitIndex { get; }

        /// <summary>
        /// Consumes exactly one status byte. A value of 0 means success; any other value is logged
        /// as a warning and reported as false rather than thrown. An empty reply throws
        /// ArgumentOutOfRangeException, and any bytes after the status are handed back in
        /// remainingBytes.
        /// </summary>
        internal bool DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var responseFromAidBytes = (IReadOnlyList<byte>)responseFromAid;

            if (responseFromAidBytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            remainingBytes = responseFromAid.Skip(1);
            var success = responseFromAidBytes[0] == 0;				
			if (!success)
			{
				_logger.Warn(Invariant($"The aid returned error code {responseFromAidBytes[0]} while executing DevRequestProgrammingModeV1."));
			}
			return success;
		}

        protected IPiccoloCommand<bool> EnterProgrammingModeCommand(byte flag)
        {
            // The enter layout is code, 0x01, flag; for example, flag 0x03 gives 08 01 03.
            var formattedCommand = new[] { CommandCode, (byte)0x01, flag };
            _logger.Debug(() => Invariant($"Creating enter programming mode command: {formattedCommand.ToHexString(" ")}."));
            return new ExtendedPacketizationPiccoloCommand<bool>(
                PiccoloServiceType.Programming, formattedCommand, isProgrammingLockRequired: false, responseDecodingFunc: DecodeResponse);
        }

        protected IPiccoloCommand<bool> ExitProgrammingModeCommand()
        {
            // Exit puts 0x00 in the second byte and always sends a zero flag, giving 08 00 00.
            var formattedCommand = new[] { CommandCode, (byte)0x00, (byte)0x00 };
            _logger.Debug(() => Invariant($"Creating exit programming mode command: {formattedCommand.ToHexString(" ")}."));
            return new ExtendedPacketizationPiccoloCommand<bool>(
                PiccoloServiceType.Programming, formattedCommand, isProgrammingLockRequired: false, responseDecodingFunc: DecodeResponse);
        }
    }
}

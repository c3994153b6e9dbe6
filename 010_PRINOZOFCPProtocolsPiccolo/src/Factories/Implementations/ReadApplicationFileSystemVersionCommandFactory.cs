/*
 * Builds the one-byte get-version command for the application file system and decodes the reply
 * into a System.Version. CreateCommand logs the byte at debug level through the injected logger
 * and passes DecodeResponse to the command as its decoder.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetVersionV1 instead.", false)]
    public class ReadApplicationFileSystemVersionCommandFactory : IReadApplicationFileSystemVersionCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// No initializer or constructor sets this, so it is always 0.
        /// </summary>
        public int CapabilityBitIndex { get; }

        public IPiccoloCommand<Version> CreateCommand()
        {
            var formattedCommand = new[] {CommandCode};

            _logger.Debug(
                () =>
                {
                    return $"Creating get application file system version command: {formattedCommand.ToHexString(" ")}.";
                });

            // Passes false as the third argument, as the no-operation and capability commands do.
            return new ExtendedPacketizationPiccoloCommand<Version>(PiccoloServiceType.Programming,
                formattedCommand, false, DecodeResponse);
        }

        public byte CommandCode { get; } = 0x20;

        /// <summary>
        /// Needs at least two bytes: the first is the major number and the second the minor, so 01
        /// 03 yields 1.3. Any bytes after them return as remainingBytes.
        /// </summary>
        private Version DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            IReadOnlyList<byte> responseFromAidList = responseFromAid;
            if (responseFromAidList.Count < 2)
            {
                throw new ArgumentOutOfRangeException("responseFromAid",
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            remainingBytes = responseFromAid.Skip(2);
            byte majVer = responseFromAidList[0];
            byte minVer = responseFromAidList[1];
            return new Version(majVer, minVer);
        }
    }
}

/*
 * Models a Noahlink Wireless BLE programmer whose serial comes from its transceiver info.
 * OpenAsync checks its arguments, then builds the connection asynchronously from that info.
 * Equality and hashing both defer to BleProgrammer.
 */
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    [YAXLib.Attributes.YAXSerializeAs("Programmer"),
     YAXLib.Attributes.YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.AttributedFieldsOnly)]
    public class NoahlinkWirelessProgrammer : BleProgrammer, System.IEquatable<NoahlinkWirelessProgrammer>
    {
        internal static readonly ProgrammerType ProgrammerTypeName = ProgrammerType.NoahlinkWireless;

        public NoahlinkWirelessProgrammer(BleTransceiverInfo transceiverInfo)
            : base(transceiverInfo, ProgrammerTypeName)
        {
        }

        public override async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
        {
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            logger.ThrowIfNull(nameof(logger));
            // The logger is bound to this programmer's category before it is handed to the new
            // connection.
            return await NoahlinkWirelessProgrammerConnection.CreateAsync(TransceiverInfo, logger.BindCategory(this)).ConfigureAwait(false);
        }

        public override string Serial => TransceiverInfo.SerialNumber;

        public override string ToString() => "Noahlink Wireless Programmer";

        /// <summary>
        /// Hashing uses the base implementation, the same one Equals relies on, so equal
        /// programmers give equal hashes.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// A non-matching type becomes null through the cast and goes to the typed overload.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as NoahlinkWirelessProgrammer);

        public bool Equals(NoahlinkWirelessProgrammer other) => base.Equals(other);
    }
}

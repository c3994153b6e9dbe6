/*
 * Describes a Nordic BLE programmer as a YAXLib-serialized record tied to transceiver info, and
 * opens connections to it through NordicProgrammerConnection. Hashing and equality are left
 * entirely to the base programmer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;
namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    /// <summary>
    /// Only members that carry YAX attributes are serialized, and this class declares none of its
    /// own.
    /// </summary>
    [YAXSerializeAs("Programmer")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class NordicProgrammer
        : BleProgrammer
        , IEquatable<NordicProgrammer>
    {
        internal static readonly ProgrammerType ProgrammerTypeName = ProgrammerType.Nordic;

        /// <summary>
        /// Passes null transceiver info to the base. A parameterless constructor is what
        /// serializers such as YAXLib need to create instances.
        /// </summary>
        public NordicProgrammer()
            : base(null, ProgrammerTypeName)
        {
        }

        public NordicProgrammer(BleTransceiverInfo transceiverInfo)
            : base(transceiverInfo, ProgrammerTypeName)
        {
        }

        /// <summary>
        /// Checks both arguments for null before connecting. It binds the logger with this
        /// programmer as its category and builds the connection from the current TransceiverInfo.
        /// </summary>
        public override async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
        {
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            logger.ThrowIfNull(nameof(logger));

            return await NordicProgrammerConnection.CreateAsync(TransceiverInfo, logger.BindCategory(this), cancellationToken).ConfigureAwait(false);
        }

        public override string Serial => TransceiverInfo.SerialNumber;

        public override string ToString() => "Nordic Programmer";

        /// <summary>
        /// Delegates to the base so hashing stays consistent with equality, which also comes from
        /// the base.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Any object that is not a NordicProgrammer becomes null before it reaches the typed
        /// overload, so the base decides the result.
        /// </summary>
        public override bool Equals(object? obj) => Equals(obj as NordicProgrammer);

        public bool Equals(NordicProgrammer? other) => base.Equals(other);
    }
}

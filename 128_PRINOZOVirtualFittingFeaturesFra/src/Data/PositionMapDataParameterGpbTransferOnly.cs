/*
 * Carries a PositionMapDataParameter over protobuf as three plain strings, with implicit
 * conversions both ways, so the preset travels as its text form.
 */
using ProtoBuf;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    [ProtoContract]
    internal readonly struct PositionMapDataParameterGpbTransferOnly
    {
        [ProtoMember(1)]
        public string ParameterName { get; init; }

        [ProtoMember(2)]
        public string ParameterType { get; init; }

        [ProtoMember(3)]
        public string ParameterPreset { get; init; }

        /// <summary>
        /// A null parameter yields all-null fields.
        /// </summary>
        public static implicit operator PositionMapDataParameterGpbTransferOnly(PositionMapDataParameter p) => new()
        {
            ParameterName = p?.ParameterName!,
            ParameterType = p?.ParameterType!,
            ParameterPreset = p?.ParameterPreset!
        };

        /// <summary>
        /// Parses the preset text back into ApplicablePreset and PresetIndex, throwing
        /// InvalidOperationException on an unknown value.
        /// </summary>
        public static implicit operator PositionMapDataParameter(PositionMapDataParameterGpbTransferOnly g) => new(g.ParameterName, g.ParameterType, g.ParameterPreset);
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System
{
    /// <summary>
    ///     Structure for the Get Info command response
    /// </summary>
    public readonly struct GetProgrammerInfoResponse : IEquatable<GetProgrammerInfoResponse>
    {
        /// <summary>
        ///     Expected number of payload bytes in the programmer info response payload for version 1 of the Bluegiga protocol
        /// </summary>
        public const int Length = 12;

        /// <summary>
        ///     CTor for de/serialization
        /// </summary>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        /// <param name="patchVersion"></param>
        /// <param name="buildVersion"></param>
        /// <param name="linkLayerVersion"></param>
        /// <param name="bluegigaApiVersion"></param>
        /// <param name="hardwareVersion"></param>
        public GetProgrammerInfoResponse(ushort majorVersion, ushort minorVersion, ushort patchVersion,
            ushort buildVersion, ushort linkLayerVersion, byte bluegigaApiVersion,
            byte hardwareVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            PatchVersion = patchVersion;
            BuildVersion = buildVersion;
            LinkLayerVersion = linkLayerVersion;
            BluegigaProtocolApiVersion = bluegigaApiVersion;
            HardwareVersion = hardwareVersion;
        }

        /// <summary>
        ///     CTor from a byte array
        /// </summary>
        /// <param name="response"></param>
        public GetProgrammerInfoResponse(in ReadOnlySpan<byte> response)
        {
            // There are five 2-byte fields (10 bytes) and two 1-byte fields, which gives 12.
            // Shorter input throws; extra trailing bytes are ignored.
            response.Length.ThrowIfLessThan(nameof(response), Length);
            var remaining = response;
            // Each 2-byte field is parsed and then the span is advanced by 2. The field order is
            // fixed: major, minor, patch, build, link layer.
            MajorVersion = (ushort) remaining.ParseIntegerFromSpan(2);
            remaining = remaining[2..];
            MinorVersion = (ushort) remaining.ParseIntegerFromSpan(2);
            remaining = remaining[2..];
            PatchVersion = (ushort) remaining.ParseIntegerFromSpan(2);
            remaining = remaining[2..];
            BuildVersion = (ushort) remaining.ParseIntegerFromSpan(2);
            remaining = remaining[2..];
            LinkLayerVersion = (ushort) remaining.ParseIntegerFromSpan(2);
            remaining = remaining[2..];
            // This byte is at offset 10.
            BluegigaProtocolApiVersion = remaining[0];
            remaining = remaining[1..];
            // This byte is at offset 11, the last one required by Length.
            HardwareVersion = remaining[0];
        }

        /// <summary>
        ///     The programmer API's major version number
        /// </summary>
        public ushort MajorVersion { get; }

        /// <summary>
        ///     THe programmer API's minor version number
        /// </summary>
        public ushort MinorVersion { get; }

        /// <summary>
        ///     The programmer API's patch version number
        /// </summary>
        public ushort PatchVersion { get; }

        /// <summary>
        ///     The programmer API's (non-public) build version
        /// </summary>
        public ushort BuildVersion { get; }

        /// <summary>
        ///     The bluegiga device's hardware link layer version
        /// </summary>
        public ushort LinkLayerVersion { get; }

        /// <summary>
        ///     The Bluegiga protocol's major version
        /// </summary>
        public byte BluegigaProtocolApiVersion { get; }

        /// <summary>
        ///     The Bluegiga device's hardware chip version
        /// </summary>
        public byte HardwareVersion { get; }

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is GetProgrammerInfoResponse response && Equals(response);

        /// <inheritdoc />
        public bool Equals(GetProgrammerInfoResponse other) =>
            MajorVersion == other.MajorVersion
            && MinorVersion == other.MinorVersion
            && PatchVersion == other.PatchVersion
            && BuildVersion == other.BuildVersion
            && LinkLayerVersion == other.LinkLayerVersion
            && BluegigaProtocolApiVersion == other.BluegigaProtocolApiVersion
            && HardwareVersion == other.HardwareVersion;

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The multiply-and-add overflows by design. It relies on the default unchecked
            // arithmetic wrapping rather than throwing.
            var hashCode = -1685739315;
            hashCode = hashCode * -1521134295 + MajorVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + MinorVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + PatchVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + BuildVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + LinkLayerVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + BluegigaProtocolApiVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + HardwareVersion.GetHashCode();
            return hashCode;
        }

        /// <inheritdoc />
        public static bool operator ==(GetProgrammerInfoResponse left, GetProgrammerInfoResponse right) =>
            left.Equals(right);

        /// <inheritdoc />
        public static bool operator !=(GetProgrammerInfoResponse left, GetProgrammerInfoResponse right) =>
            !(left == right);
    }
}

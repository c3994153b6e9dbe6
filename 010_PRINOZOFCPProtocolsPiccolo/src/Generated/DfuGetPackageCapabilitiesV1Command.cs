namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Commands;
    using Commands.Implementations;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    #endregion

    //         TEMPLATED CODE >> DO NOT MODIFY <<

    /// <summary>
    /// This class represents Piccolo V1 deviceFirmwareUpgradeGetPackageCapabilities command. Serializes or deserializes V1 definition to the request/response objects.<br />
    /// </summary>
    public class DfuGetPackageCapabilitiesV1Command : IDfuGetPackageCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit 2 is the first one whose package format (2.1) carries integrity checks, so any bit
        /// of 2 or more implies that support.
        /// </summary>
        public const int FirstCapabilityBitValueWhichSupportsIntegrityChecks = 2;
        /// <summary>
        /// The command is supported only if this index is in the device's capability set. The
        /// constructor reads it from that set.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        /// <summary>
        /// Service ID
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Command ID
        /// </summary>
        public static byte CmdId { get; } = 0x1A;

        /// <summary>
        /// Sub-command Id
        /// </summary>
        public static byte SubcmdId { get; } = 0x09;

        /// <summary>
        /// Gets the highest supported DFU Package format version by looking at the provided device package capabilities bits.
        /// If none of the provided capabilities bits corresponds to a known DFU Package format version, the method returns false and the highestDfuPackageFormatVersion argument is null.
        /// </summary>
        /// <param name="packageCapabilityBits">The device device firmware update package capabilities bits, as gathered from the <see cref="DfuGetPackageCapabilitiesV1Command" /> request response.</param>
        /// <param name="highestPackageFormatVersion">Contains the highest supported DFU package format version.</param>
        /// <returns>Returns whether a DFU Package format version could be determined or not from the provided capabilities bits.</returns>
        public static bool TryGetHighestSupportedPackageFormatVersionFromCapabilityBits(IReadOnlyCollection<int> packageCapabilityBits, out Version highestPackageFormatVersion)
        {
            // The out value is set to null before the loop, so it is null whenever the method
            // returns false, including for an empty collection.
            highestPackageFormatVersion = null;
            // Bits are tried from highest to lowest, and the first known one wins. For example,
            // {1, 4, 9} gives 2.3: bit 9 is unknown and is skipped, and bit 4 maps to 2.3.
            foreach (int capabilityBit in packageCapabilityBits.OrderByDescending(x => x))
            {
                if (!PackageFormatVersionCapabilityBitSet.TryGetValue(capabilityBit, out Version dfuPackageFormatVersion)) continue;

                highestPackageFormatVersion = dfuPackageFormatVersion;
                return true;
            }

            // Reached when no bit is in the table. A null collection is not checked here, so the
            // ordering call throws instead.
            return false;
        }

        /// <summary>
        /// Determines the DFU Package format versions supported by a device from the provided capability bits.
        /// Capability bits that do not correspond to a known DFU Package format version are ignored.
        /// </summary>
        /// <param name="packageCapabilityBits">The capability bits obtained from GetPackageCapabilities</param>
        /// <returns>Returns a ReadOnlyCollection of DFU Package format versions supported by the device</returns>
        public static IReadOnlyCollection<Version> GetAllSupportedPackageFormatVersionsFromCapabilityBits(IReadOnlyCollection<int> packageCapabilityBits)
        {
            // Unlike the Try method, this one rejects null up front. An empty input gives an empty
            // list.
            _ = packageCapabilityBits.ThrowIfNull(nameof(packageCapabilityBits));
            // The list keeps input order and is not sorted. Any duplicate bits would show up as
            // duplicate versions.
            List<Version> dfuPackageVersion = new List<Version>(packageCapabilityBits.Count);
            foreach (int capabilityBit in packageCapabilityBits)
            {
                if (PackageFormatVersionCapabilityBitSet.TryGetValue(capabilityBit, out Version version))
                {
                    dfuPackageVersion.Add(version);
                }
            }

            return dfuPackageVersion;
        }

        public static readonly Version DifferentialDfuMinimumVersion = new Version(2, 6);
        public static readonly Version ParameterScriptFileTransferMinimumVersion = new Version(2, 5);
        public static readonly Version BookmarkDfuMinimumVersion = new Version(2, 4);
        public static readonly Version IncrementalDfuMinimumVersion = new Version(2, 3);
        public static readonly Version CompressedNvmDataMinimumVersion = new Version(2, 2);
        public static readonly Version IntegrityChecksMinimumVersion = new Version(2, 1);
        /// <summary>
        /// Bits 1 to 7 map to formats 2.0 to 2.6. The feature minimums above reuse these same
        /// objects, so a table entry and its feature always agree.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, Version> PackageFormatVersionCapabilityBitSet = new Dictionary<int, Version>
        {
            { 0x01, new Version(2, 0) },
            { 0x02, IntegrityChecksMinimumVersion },
            { 0x03, CompressedNvmDataMinimumVersion },
            { 0x04, IncrementalDfuMinimumVersion },
            { 0x05, BookmarkDfuMinimumVersion },
            { 0x06, ParameterScriptFileTransferMinimumVersion },
            { 0x07, DifferentialDfuMinimumVersion }
        };

        /// <summary>
        /// This field is never assigned in the shown code, so every command is created with the
        /// default value, false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Indicates whether this command is available on the connected device
        /// </summary>
        public bool IsSupported { get; }

        public DfuGetPackageCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // The supported flag is fixed at construction. A later change to the capabilities set
            // does not affect it.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ISet<int>> GetPackageCapabilitiesAsync()
        {
            // CreateCommand throws when the command is unsupported, before anything is logged or
            // sent.
            var command = CreateCommand();

            _logger?.Debug($"Executing DfuGetPackageCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }

            _logger?.Debug($"Creating DfuGetPackageCapabilitiesV1()");
            // The response is decoded into a set of ints, which are the package capability bits.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Returns the serialized command request parameters.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() =>
            new List<byte> { 0x1A, 0x09 };

        /// <summary>
        /// Deserializes the command request parameters.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The index reads through the backing array at Offset, so the segment must hold at
            // least two bytes before this call.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value", null);

            // When nothing follows the two ID bytes, a shared empty array is returned.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }

    public static class IDeviceFirmwareUpgradeGetPackageCapabilitiesCommandExtensions
    {
        /// <summary>
        /// Gets the DFU Package Format version of the exact device based on the Device Package capabilities.
        /// </summary>
        /// <param name="capabilitiesCommand">An interface of the type <see cref="IDfuGetPackageCapabilitiesV1Command"/>, referring to
        /// the GetPackageCapabilities command.</param>
        /// <returns>The task returns the DFU Package format version compatible with the device</returns>
        /// <exception cref="KeyNotFoundException">Thrown when the device doesn't support any known DFU Package format version</exception>
        public static async Task<Version> GetHighestSupportedPackageFormatVersionAsync(this IDfuGetPackageCapabilitiesV1Command capabilitiesCommand)
        {
            var response = await capabilitiesCommand.GetPackageCapabilitiesAsync().ConfigureAwait(false);
            // The response set is passed as a read-only collection, so the highest known bit is
            // the one chosen.
            if (!DfuGetPackageCapabilitiesV1Command.TryGetHighestSupportedPackageFormatVersionFromCapabilityBits(response.AsReadOnlyCollection(), out var highestPackageFormatVersion))
            {
                // The error lists every reported bit as hex, with each bit cast to a byte for
                // display.
                throw new KeyNotFoundException("The device does not support any known DFU package format versions. Reported capabilities: " + response.Select(cb => (byte)cb).ToHexString(" "));
            }

            return highestPackageFormatVersion;
        }
    }

    //         TEMPLATED CODE >> DO NOT MODIFY <<

}

/*
 * Requests the set of feature id capabilities from the device, with a cache check in front.
 * GetFeatureIdCapabilitiesAsync first checks, under an async lock, whether a cached set may be
 * returned. Otherwise it builds a three-byte request through CreateCommand and ToBytes and lets
 * the command processor run it, with the command type created there yielding a set of ints.
 * ClearCachedResponse empties the cache under the same lock.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

/// <summary>
/// Handles the 2 10 UiGetFeatureIdCapabilities V1 command.
/// </summary>
internal class UiGetFeatureIdCapabilitiesV1Command : IUiGetFeatureIdCapabilitiesV1Command, IIsSupportedCommand, ICommandWithCachedResponse
{
    public static byte ServiceId { get; } = 2;

    public static byte CmdId { get; } = 10;

    public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.FeatureId;

    private readonly bool _isProgrammingLockRequired;

    private readonly IPiccoloCommandProcessor _commandProcessor;

    private readonly ICategorizedLogger? _logger;


    /// <summary>
    /// IsSupported is fixed at construction by whether capability index 10 is in the given set.
    /// </summary>
    public const int CapabilityBitIndex = 10;
    public bool IsSupported { get; }

    public UiGetFeatureIdCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
    {
        _commandProcessor = commandProcessor;
        _logger = logger;
        IsSupported = capabilities.Contains(CapabilityBitIndex);
    }

    private readonly AsyncLock _cacheLock = new AsyncLock();
    private ISet<int>? _cachedResponse = null;

    public async Task<ISet<int>> GetFeatureIdCapabilitiesAsync(bool forceRead = false)
    {
        // The lock is held only for the cache check and is released before the request runs, so
        // concurrent callers may each send a request.
        using (await _cacheLock.LockAsync().ConfigureAwait(false))
        {
            // A non-null cached set is returned only when forceRead is false.
            if (!forceRead && _cachedResponse != null)
                return _cachedResponse;
        }

        var command = this.CreateCommand();

        _logger?.Debug("Executing UiGetFeatureIdCapabilitiesV1()");

        return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
    }

    public IPiccoloCommand<ISet<int>> CreateCommand()
    {
        // Throws PiccoloProtocolCommandException for an unsupported device before the request is
        // logged or built.
        if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

        _logger?.Debug("Creating UiGetFeatureIdCapabilitiesV1()");

        return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired);
    }

    /// <summary>
    /// Provides a programming model view of the configuration capabilities for the UiGetFeatureIdCapabilitiesV1 command.
    /// </summary>
    /// <returns>The list of bytes representing the byte array configuration capabilities required by the command.</returns>
    public static IReadOnlyList<byte> ToBytes()
    {
        // The request is three bytes: CmdId 10, followed by the enumeration item id as two bytes.
        var bytes = new List<byte>() { UiGetFeatureIdCapabilitiesV1Command.CmdId, };
        bytes.AddRange(((int)EnumItemId).ToBigEndianBytes(2));
        return bytes;
    }

    public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
    {
        if (bytes.Array[bytes.Offset] != CmdId)
            throw new PiccoloProtocolCommandException($"Unexpected cmdId value");

        // Bytes 1 and 2 are read as one 16-bit value and compared with the enumeration item id
        // that ToBytes writes.
        if (bytes.GetUInt16(1) != (ushort)EnumItemId)
            throw new PiccoloProtocolCommandException($"Unexpected enumItemId value");

        // After CmdId and the two-byte id, any further bytes are passed back; a segment of three
        // bytes or fewer leaves the shared empty array.
        remainingBytes = bytes.Count <= 3 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(3);
    }

    public void ClearCachedResponse()
    {
        // Uses the blocking Lock of the same AsyncLock so callers need not await; it waits while
        // an async caller holds the cache check.
        using (_cacheLock.Lock())
        {
            _cachedResponse = null;
        }
    }
}

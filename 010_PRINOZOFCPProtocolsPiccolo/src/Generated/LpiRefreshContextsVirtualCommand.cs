/*
 * Presents one refresh-contexts command over two versioned ones, sending each call to V2 when the
 * peer supports it and otherwise to V1. V2 takes 16-bit context indices directly, while the V1
 * path first narrows each index to a byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using static PiccoloProtocolExtensions;

public class LpiRefreshContextsVirtualCommand : ILpiRefreshContextsVirtualCommand
{
    private readonly ILpiRefreshContextsV1Command _lpiRefreshContextsV1;
    private readonly ILpiRefreshContextsV2Command _lpiRefreshContextsV2;

    public LpiRefreshContextsVirtualCommand(
        ILpiRefreshContextsV1Command v1Command,
        ILpiRefreshContextsV2Command v2Command)
    {
        _lpiRefreshContextsV1 = v1Command.ThrowIfNull(nameof(v1Command));
        _lpiRefreshContextsV2 = v2Command.ThrowIfNull(nameof(v2Command));
    }

    /// <summary>
    /// True when either version is available, so a caller can use this class whichever one the peer
    /// offers.
    /// </summary>
    public bool IsSupported => _lpiRefreshContextsV2.IsSupported || _lpiRefreshContextsV1.IsSupported;

    public Task RefreshAllContextsAsync()
    {
        // V2 wins whenever it is supported; otherwise the call goes to V1 without checking V1's
        // own support.
        return !_lpiRefreshContextsV2.IsSupported
            ? _lpiRefreshContextsV1.RefreshAllContextsAsync()
            : _lpiRefreshContextsV2.RefreshAllContextsAsync();
    }

    public IPiccoloCommand<INullResponse> CreateRefreshAllContextsCommand()
    {
        return !_lpiRefreshContextsV2.IsSupported
            ? _lpiRefreshContextsV1.CreateRefreshAllContextsCommand()
            : _lpiRefreshContextsV2.CreateRefreshAllContextsCommand();
    }

    public Task RefreshContextsAsync(IReadOnlyList<ushort> contextIndex)
    {
        // The null check runs before the version choice, so it applies on both paths.
        contextIndex.ThrowIfNull(nameof(contextIndex));
        if (!_lpiRefreshContextsV2.IsSupported)
        {
            // Every index must lie in 0 to 255 before the byte cast: 200 becomes byte 200, while
            // 300 throws; ToList runs the whole check before V1 is called.
            var converted = contextIndex
                .Select(x => PiccoloProtocolExtensions.ThrowIfOutOfBounds(x, nameof(contextIndex), (ushort)0, byte.MaxValue))
                .Select(x => (byte)x)
                .ToList();

            return _lpiRefreshContextsV1.RefreshContextsAsync(converted);
        }

        return _lpiRefreshContextsV2.RefreshContextsAsync(contextIndex);
    }

    /// <summary>
    /// Applies the same version choice and narrowing as RefreshContextsAsync but returns the
    /// command instead of running it.
    /// </summary>
    public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<ushort> contextIndex)
    {
        contextIndex.ThrowIfNull(nameof(contextIndex));
        if (!_lpiRefreshContextsV2.IsSupported)
        {
            var converted = contextIndex
                .Select(x => PiccoloProtocolExtensions.ThrowIfOutOfBounds(x, nameof(contextIndex), (ushort)0, byte.MaxValue))
                .Select(x => (byte)x)
                .ToList();

            return _lpiRefreshContextsV1.CreateCommand(converted);
        }

        return _lpiRefreshContextsV2.CreateCommand(contextIndex);
    }
}

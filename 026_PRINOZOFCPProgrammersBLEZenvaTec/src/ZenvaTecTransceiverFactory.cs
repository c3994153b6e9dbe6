using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec;

public class ZenvaTecTransceiverFactory : BleTransceiverFactory
{
    #region Class properties

    /// <summary>
    /// A new instance is built on every access, so callers never share one object.
    /// </summary>
    internal static BleTransceiverInfo ZenvaTecTranceiverInfo =>
        new BleTransceiverInfo(null, "ZenvaTec", null, BleTransceiverType.ZenvaTec);

    #endregion

    #region Overridden properties

    protected override ProgrammerType ProgrammerType => ProgrammerType.ZenvaTec;

    #endregion

    #region Overridden methods

    public override Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo info)
    {
        // Connections for this programmer are opened through IZenvaTecProgrammer.OpenAsync, which
        // needs a data path, peer ID and environment that this factory signature cannot carry.
        throw new InvalidOperationException(
            $"{nameof(ZenvaTecTransceiverFactory)} does not support creation of {nameof(ZenvaTecProgrammerConnection)} instances via {nameof(CreateAsync)}.");
    }

    public override Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(
        CancellationToken cancellationToken = default)
    {
        // Always reports exactly one transceiver, the fixed entry, whatever is actually in range,
        // so detection always offers the ZenvaTec programmer.
        return Task.FromResult(new List<BleTransceiverInfo>()
        {
            ZenvaTecTranceiverInfo
        }.AsReadOnlyCollection());
    }

    #endregion
}

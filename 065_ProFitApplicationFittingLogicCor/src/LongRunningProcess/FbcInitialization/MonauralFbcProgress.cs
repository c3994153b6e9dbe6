/*
 * Immutable progress report pairing a side with a progress id, raised through ProgressUpdated.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;

public class MonauralFbcProgress
{
    public MonauralFbcProgress(Side side, MonauralFbcProgressId id)
    {
        Side = side;
        Id = id;
    }

    public MonauralFbcProgressId Id { get; }

    public Side Side { get; }
}

/*
 * Undo item for real-ear data. It registers itself in the global undo manager's tracked list as
 * soon as it is built and removes itself on Dispose. Undo snapshots are the current session model
 * as UTF-8 JSON. Both restore overloads are empty.
 */
using System;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public class RemUndoItem : UndoItemBase, IDisposable
{
    private readonly AutoRealEarMeasurementDataManager _manager;

    public RemUndoItem(AutoRealEarMeasurementDataManager manager)
    {
        // The null check runs before registration, so a null manager throws before anything is
        // added to the tracked list.
        _manager = manager.ThrowIfNull(nameof(manager));

        GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.Add(this);
    }

    public override void DeserializeIntoForUndo(byte[] serializedData)
    {
    }

    public override void DeserializeIntoForUndo(byte[] serializedData, bool skipAidIsKingData)
    {
    }

    public override byte[] SerializeForUndo()
    {
        var model = _manager.GetAutoRealEarMeasurementDataModelFromCurrentSession();

        if (model == null)
        {
            // With no model in the current session, the snapshot is null rather than an empty
            // array.
            return null;
        }
        
        return Encoding.UTF8.GetBytes(model.Serialize());
    }
    
    public void Dispose()
    {
        // The tracked list holds wrapper entries, so the entry is found through its UndoItem
        // reference. Calling Dispose when no entry is found does nothing.
        var undoItemToTrack = GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.FirstOrDefault(x => x.UndoItem == this);

        if (undoItemToTrack != null)
        {
            GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.Remove(undoItemToTrack);
        }
    }
}

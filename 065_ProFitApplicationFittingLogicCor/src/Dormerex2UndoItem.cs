using PRINOZO.App.HearingAid;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore;
/// <summary>
/// Undo item that snapshots the whole bound virtual hearing aid as bytes; with nothing bound, every
/// operation is a no-op.
/// </summary>
public class Dormerex2UndoItem : UndoItemBase
{
    #region Private data members
    private readonly IUndoSerializer _undoSerializer;
    private IVirtualHearingAid _vha;
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="Dormerex2UndoItem"/> class.
    /// </summary>
    public Dormerex2UndoItem()
    {
        _undoSerializer = new UndoSerializer();
    }
    #endregion

    #region IUndoItem Interface
    /// <summary>
    /// Deserialize the serialized bytes and assign the data to the appropriate elements of this object.
    /// When called, this implies that an old state is transitioning into current state.
    /// </summary>
    /// <param name="serializedData">Bytes to be deserialized and assigned</param>
    public override void DeserializeIntoForUndo(byte[] serializedData)
    {
        // Unbound items ignore restore requests instead of failing.
        if (_vha == null)
        {
            return;
        }

        _undoSerializer.DeserializeFromBytes(_vha, serializedData);
    }

    /// <summary>
    /// Deserializes bytes to restore old data.
    /// </summary>
    /// <param name="serializedData">Byte array to deserialize from</param>
    /// <param name="skipAidIsKingData">This item is not used in Dormerex2UndoItem undo code and should be ignored</param>
    public override void DeserializeIntoForUndo(byte[] serializedData, bool skipAidIsKingData)
    {
        if (_vha == null)
        {
            return;
        }

        // The flag is ignored; both overloads restore the same way.
        _undoSerializer.DeserializeFromBytes(_vha, serializedData);
    }

    /// <summary>
    /// Serializes and returns a byte array that reflects the current state of the VHA.
    /// This is called BEFORE a user or automatic change is made to the state of the VHA,
    /// thus storing the current state as "old" and the data set here will be used to
    /// undo a change.
    /// </summary>
    /// <returns>Byte array serialized for fitting (undo/redo).</returns>
    public override byte[] SerializeForUndo()
    {
        if (_vha == null)
        {
            // Null, not an empty array, signals that there is no state to capture.
            return null;
        }

        return _undoSerializer.SerializeToBytes(_vha);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Bind this undoable object to the VHA passed in.
    /// </summary>
    /// <param name="vha"></param>
    public void BindToVirtualHearingAid(IVirtualHearingAid vha)
    {
        _vha = vha;

        // Registration happens on every bind, so binding twice without unbinding adds this item to
        // the tracked list twice.
        GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.Add(this);
    }

    /// <summary>
    /// Unbind this undoable object.
    /// </summary>
    public void UnbindFromVirtualHearingAid()
    {
        if (_vha == null)
        {
            return;
        }

        var undoItemsToTrack = GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack;
        // Only the first matching tracked entry is removed.
        var undoItemToTrack = undoItemsToTrack.Find(undoItemToTrack => this == undoItemToTrack.UndoItem);

        if (undoItemToTrack != null)
        {
            undoItemsToTrack.Remove(undoItemToTrack);
        }

        _vha = null;
    }
    #endregion
}

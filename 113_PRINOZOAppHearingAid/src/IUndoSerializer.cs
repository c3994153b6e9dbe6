using System.IO;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Writes a virtual hearing aid's state for undo and restores it into the same aid.
    /// </summary>
    public interface IUndoSerializer
    {
        void Serialize(IVirtualHearingAid source, Stream target);

        void Deserialize(Stream source, IVirtualHearingAid target);
    }
}

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// Takes only the new index. An implementer that needs the previous one must keep it itself.
    /// </summary>
    public interface IStarNormalPresetIndexChangedListener
    {
        /// <summary>
        /// Call once.
        /// This is almost like an override of OnPresetIndexChanged.
        /// There is probably a better way to allow that, but at the moment each preset has a different index. eg. relative notch is MPO AHS stars.
        /// </summary>
        /// <remarks>
        /// Normally we would want this to go through the G20.VirtualFitting.Engine.OnSelectPreset method, but Star only needs
        /// to update PresetIndex exactly once when a change is made on the Star Settings Page or from the Hardware buttons
        /// and the move to Star Normal notification is happening. This is a way we could override the MPO AHS StarNormal index.
        /// </remarks>
        void OnStarNormalPresetIndexChanged(int newStarNormalPresetIndex);
    }
}

using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Factories
{
    /// <summary>
    /// Action Factory for ConsiderListeningCheckAction
    /// </summary>
    public class ConsiderListeningCheckActionFactory : ExpertAssistantActionFactoryBase<ConsiderListeningCheckAction>
    {
        #region Protected methods

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the Expert Assistant system's action factories.
        /// </summary>
        /// <param name="vha">The virtual hearing aid the Expert Assistant is running on.</param>
        /// <returns>True if the virtual hearing aid is supported, False otherwise.</returns>
        protected override bool IsSupported(IVirtualHearingAid vha)
        {
            // Supported on every device; the virtual hearing aid is not inspected.
            return true;
        }

        #endregion
    }
}

/*
 * Offers a listening-check suggestion that touches no device parameter. Its name and undo keys
 * come from DORMEREX2StringKeys, CanApply is false, and Apply only returns a result carrying a
 * fixed message key.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class ConsiderListeningCheckAction : IExpertAssistantAction
    {
        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_ConsiderListeningCheck.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_ConsiderListeningCheck_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            return new ExpertAssistantActionResult("PFS_UI_Fitting_ExpertAssistant_NoSoftwareActionAvailable");
        }

        public bool CanApply
        {
            get { return false; }
        }

        public bool ApplyBinaurally
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true for every index, so the suggestion is offered for all presets even though
        /// nothing can be applied.
        /// </summary>
        public bool IsAvailableForPreset(int presetIndex)
        {
            return true;
        }
    }
}

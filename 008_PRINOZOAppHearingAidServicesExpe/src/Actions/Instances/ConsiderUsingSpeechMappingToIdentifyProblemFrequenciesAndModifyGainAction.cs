/*
 * Represents a speech-mapping suggestion that the software does not carry out itself. The name and
 * undo keys are read from DORMEREX2StringKeys on each get, CanApply stays false, and Apply returns
 * a result naming the no-software-action key.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class ConsiderUsingSpeechMappingToIdentifyProblemFrequenciesAndModifyGainAction : IExpertAssistantAction
    {
        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_ConsiderUsingSpeechMappingToIdentifyProblemFrequenciesAndModifyGain.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_ConsiderUsingSpeechMappingToIdentifyProblemFrequenciesAndModifyGain_Undo.ToString(); }
        }

        /// <summary>
        /// presetIndex plays no part, so the same message key comes back for any preset.
        /// </summary>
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
        /// Returns true regardless of presetIndex.
        /// </summary>
        public bool IsAvailableForPreset(int presetIndex)
        {
            return true;
        }
    }
}

/*
 * Lowers one preset's frequency translation gain by handing the virtual hearing aid, the preset
 * index and an offset of -1 to ExpertAssistantCommonFunctions. The action is always applicable,
 * marked binaural and offered for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseFrequencyTranslationGainAction : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor and passed unchanged to the helper on each Apply call.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseFrequencyTranslationGainAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseFrequencyTranslationGain.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseFrequencyTranslationGain_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // How the -1 offset changes the stored setting is settled inside the helper, and its
            // result is returned as is.
            return ExpertAssistantCommonFunctions.FrequencyTranslationGainAdjustmentOffset(_virtualHearingAid, presetIndex, -1);
        }

        public bool CanApply
        {
            get { return true; }
        }

        public bool ApplyBinaurally
        {
            get { return true; }
        }

        public bool IsAvailableForPreset(int presetIndex)
        {
            return true;
        }
    }
}

/*
 * Lowers maximum output in the 3125 to 16000 range of one preset by calling
 * MaxOutputDeltaAdjustmentByFrequency with a delta of -1. The action is always applicable, marked
 * binaural and offered for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseHighFrequencyMaximumOutput3125to16000Action : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and every Apply passes it unchanged to the helper.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseHighFrequencyMaximumOutput3125to16000Action(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseHighFrequencyMaximumOutput3125to16000.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseHighFrequencyMaximumOutput3125to16000_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // The maximum-output step is -1, half the -2 used by the gain actions. The helper
            // decides which bands lie between 3125 and 16000.
            return ExpertAssistantCommonFunctions.MaxOutputDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -1, 3125, 16000);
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

/*
 * Lowers maximum output of one preset by one step across the whole frequency range through
 * MaxOutputDeltaAdjustmentByFrequency. The action is always applicable, marked binaural and
 * offered for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseMaximumOutput1Action : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and each Apply hands it unchanged to the helper.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseMaximumOutput1Action(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseMaximumOutput1.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseMaximumOutput1_Undo.ToString(); }
        }

        /// <summary>
        /// int.MinValue and int.MaxValue are the widest bounds an int can hold, so no band
        /// frequency lies outside them. The delta passed is -1, and the helper's result is returned
        /// as is.
        /// </summary>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // This action doesn't care about the frequency, so we are doing a full spectrum adjustment
            return ExpertAssistantCommonFunctions.MaxOutputDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -1, int.MinValue, int.MaxValue);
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

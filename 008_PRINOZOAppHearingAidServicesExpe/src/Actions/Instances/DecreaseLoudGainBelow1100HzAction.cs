/*
 * Applies a -2 delta to loud gain of one preset between bounds 0 and 1250 through
 * GainLoudDeltaAdjustmentByFrequency. The action is always applicable, marked binaural and offered
 * for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseLoudGainBelow1100HzAction : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and every Apply passes it to the helper unchanged.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseLoudGainBelow1100HzAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseLoudGainBelow1100Hz.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseLoudGainBelow1100Hz_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // The lower bound here is 0, whereas the all-gains low-band actions use 100. Which
            // bands count as inside 0 to 1250 is decided by the helper.
            return ExpertAssistantCommonFunctions.GainLoudDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -2, 0, 1250);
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

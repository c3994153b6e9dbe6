/*
 * Applies a -2 delta through the loud-gain helper, GainLoudDeltaAdjustmentByFrequency, to the 3125
 * to 16000 range of one preset. The action is always applicable, marked binaural and offered for
 * every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseHighFrequencyGain3125to16000Action : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and every Apply passes it to the helper unchanged.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseHighFrequencyGain3125to16000Action(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseHighFrequencyGain3125to16000.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseHighFrequencyGain3125to16000_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // The arguments after the preset index are delta, lower bound and upper bound. The
            // helper settles which bands fall between 3125 and 16000.
            return ExpertAssistantCommonFunctions.GainLoudDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -2, 3125, 16000);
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

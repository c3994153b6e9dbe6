/*
 * Lowers loud gain of one preset by passing the virtual hearing aid, the preset index and a delta
 * of -2 to GainLoudDeltaAdjustment. The action is always applicable, marked binaural and offered
 * for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseLoudGainAction : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and each Apply hands it unchanged to the helper.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseLoudGainAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseLoudGain.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseLoudGain_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Unlike the ByFrequency helpers, this call takes no frequency bounds, so any band
            // selection is left entirely to GainLoudDeltaAdjustment.
            return ExpertAssistantCommonFunctions.GainLoudDeltaAdjustment(_virtualHearingAid, presetIndex, -2);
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

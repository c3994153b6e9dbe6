/*
 * Lowers all gains of one preset by calling AllGainsDeltaAdjustmentByFrequency with a delta of -2
 * and bounds 750 and 1750. The action is always applicable, marked binaural and offered for every
 * preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseMidFrequencyGain750to1750Action : IExpertAssistantAction  
    {
        /// <summary>
        /// Set once by the constructor, and each Apply hands it to the helper unchanged.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseMidFrequencyGain750to1750Action(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseMidFrequencyGain750to1750.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseMidFrequencyGain750to1750_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // The arguments after the preset index are delta, lower bound and upper bound. The
            // helper decides which bands lie between 750 and 1750.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -2, 750, 1750);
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

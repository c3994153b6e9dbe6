/*
 * Lowers all gains of one preset above a lower bound of 2000 by calling
 * AllGainsDeltaAdjustmentByFrequency with a delta of -2 and an upper bound of 16000. The action is
 * always applicable, marked binaural and offered for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseHighFrequencyGainOver2KAction : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and each Apply hands it to the helper unchanged.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseHighFrequencyGainOver2KAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseHighFrequencyGainOver2k.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseHighFrequencyGainOver2k_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
                
            // The arguments after the preset index are delta, lower bound and upper bound. The
            // helper picks the bands that lie between 2000 and 16000.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -2, 2000, 16000);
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

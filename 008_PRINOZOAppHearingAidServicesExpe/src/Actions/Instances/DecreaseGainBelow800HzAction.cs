/*
 * Lowers all gains of one preset by calling AllGainsDeltaAdjustmentByFrequency with a delta of -2
 * and bounds 100 and 938. The action is always applicable, marked binaural and offered for every
 * preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseGainBelow800HzAction : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and each Apply passes it unchanged to the helper.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseGainBelow800HzAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseGainBelow800Hz.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseGainBelow800Hz_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // The arguments after the preset index are delta, lower bound and upper bound. The
            // helper determines which bands lie between 100 and 938.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -2, 100, 938);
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

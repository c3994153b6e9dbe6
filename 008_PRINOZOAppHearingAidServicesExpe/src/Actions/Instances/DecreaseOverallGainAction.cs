/*
 * Lowers all gains of one preset by a delta of -2 across the whole frequency range through
 * AllGainsDeltaAdjustmentByFrequency. The action is always applicable, marked binaural and offered
 * for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseOverallGainAction : IExpertAssistantAction
    {
        /// <summary>
        /// Set once by the constructor, and each Apply hands it to the helper unchanged.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseOverallGainAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseOverallGain.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseOverallGain_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // int.MinValue and int.MaxValue are the widest bounds an int can hold, so no band
            // frequency is excluded by range.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -2, int.MinValue, int.MaxValue);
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

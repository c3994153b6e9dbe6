/*
 * Lowers all gains of one preset by calling AllGainsDeltaAdjustmentByFrequency with a delta of -1
 * and bounds 938 and 1250. The action is always applicable, marked binaural and offered for every
 * preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseMidFrequencyGain938to1250Action : IExpertAssistantAction  
    {
        /// <summary>
        /// Set once by the constructor, and every Apply passes it unchanged to the helper.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseMidFrequencyGain938to1250Action(IVirtualHearingAid vha)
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
            // This takes a -1 step over 938 to 1250, a narrower band and a smaller step than
            // DecreaseMidFrequencyGain750to1750Action's -2 over 750 to 1750.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, -1, 938, 1250);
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

/*
 * Lowers one preset's frequency translation range by passing the virtual hearing aid, the preset
 * index and a delta of -1 to FrequencyTranslationRangeDeltaAdjustment. The action is always
 * applicable, marked binaural and listed for every preset.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    public class DecreaseFrequencyTranslationRangeAction : IExpertAssistantAction
    {
        /// <summary>
        /// Assigned once in the constructor, and each Apply call hands it to the helper unchanged.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        public DecreaseFrequencyTranslationRangeAction(IVirtualHearingAid vha)
        {
            _virtualHearingAid = vha;
        }

        public string NameStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseFrequencyTranslationRange.ToString(); }
        }

        public string UndoStringKey
        {
            get { return DORMEREX2StringKeys.App_ExpertAssistant_ExpertAssistantAction_DecreaseFrequencyTranslationRange_Undo.ToString(); }
        }

        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Only the -1 step is fixed here; how it changes the stored range is left to the
            // helper.
            return ExpertAssistantCommonFunctions.FrequencyTranslationRangeDeltaAdjustment(_virtualHearingAid, presetIndex, -1);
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

/*
 * Supplies fine-tuning view models with factory delegates that take a fitting instrument and a
 * channel index and build adjustment info for one control of that channel. Each delegate asks the
 * subclass's GetMecoControls for the instrument's controls and picks the entry at the index. It
 * pairs that entry with the current preset index, an increase/decrease undo text and session-notes
 * details. Those details hold a label/value description, built from the same string key and the
 * channel's display centre frequency, and a preset index chosen through the overridable
 * SessionNotesAdjustment. Up/down and position delegates come in pairs with matching arguments.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FineTuning
{
    /// <summary>
    /// Subclasses choose which controls are adjusted by implementing GetMecoControls, and can
    /// redirect the session-notes category by overriding SessionNotesAdjustment.
    /// </summary>
    public abstract class FineTuningAdjustmentSettings : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Called on every delegate invocation, so the controls are looked up again for each
        /// instrument passed in rather than cached.
        /// </summary>
        protected abstract IMecoControls GetMecoControls(IFittingInstrument fi);

        protected FineTuningAdjustmentSettings(IFittingViewModelContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Each read of these properties returns a new lambda. idxFreq must be a valid index into
        /// both the chosen control list and the instrument's MecoProductChannels, because
        /// CreateDescriptionString indexes the channels with the same value. MaxOutput is indexed
        /// through an IReadOnlyList&lt;IAdjustment&lt;int&gt;&gt; cast, so the element is an int
        /// adjustment.
        /// </summary>
        public GetUpDownAdjustmentByIndex GetMaxOutputUpDownAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(((IReadOnlyList<IAdjustment<int>>)GetMecoControls(fi).MaxOutput)[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730626)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730626)), true);

        public GetUpDownAdjustmentByIndex GetLoudSoundsUpDownAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).UnconstrainedGainLoud[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730627)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730627)), true);

        public GetUpDownAdjustmentByIndex GetSoftSoundsUpDownAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).UnconstrainedGainSoft[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730628)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730628)), true);

        public GetUpDownAdjustmentByIndex GetAverageSoundsUpDownAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).UnconstrainedGainModerate[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730629)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730629)), true);

        /// <summary>
        /// Unlike the Opal2 variant, this uses the overload that gets an empty string in place of
        /// undo text and session-notes details.
        /// </summary>
        public GetUpDownAdjustmentByIndex GetAllSoundsUpDownAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).AllGains[idxFreq], fi.CurrentPresetIndex, string.Empty, true);

        public GetUpDownAdjustmentByIndex GetOpal2AllSoundsUpDownAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).AllGains[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730630)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730630)), true);

        /// <summary>
        /// The position delegates repeat the up/down ones above with identical arguments; only the
        /// delegate type differs.
        /// </summary>
        public GetPositionAdjustmentByIndex GetMaxOutputAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(((IReadOnlyList<IAdjustment<int>>)GetMecoControls(fi).MaxOutput)[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730626)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730626)), true);

        public GetPositionAdjustmentByIndex GetLoudSoundsAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).UnconstrainedGainLoud[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730627)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730627)), true);

        public GetPositionAdjustmentByIndex GetSoftSoundsAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).UnconstrainedGainSoft[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730628)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730628)), true);

        public GetPositionAdjustmentByIndex GetAverageSoundsAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).UnconstrainedGainModerate[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730629)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730629)), true);

        /// <summary>
        /// Built exactly like GetOpal2AllSoundsAdjustment, and, unlike
        /// GetAllSoundsUpDownAdjustment, it carries undo text and session-notes details.
        /// </summary>
        public GetPositionAdjustmentByIndex GetAllSoundsAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).AllGains[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730630)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730630)), true);

        public GetPositionAdjustmentByIndex GetOpal2AllSoundsAdjustment =>
            (fi, idxFreq) =>
                CreateAdjustmentInfo(GetMecoControls(fi).AllGains[idxFreq], fi.CurrentPresetIndex, CreateAdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.STR_NAN_1730630)), CreateSessionNotesAdjustmentDetails(fi, CreateDescriptionString(fi, idxFreq, ProFitStringKeys.STR_NAN_1730630)), true);

        /// <summary>
        /// Overriding this changes the session-notes category. For FineTuningStarMirrorSignalNormal
        /// it also changes which preset index is recorded.
        /// </summary>
        protected virtual SessionNotesAdjustment SessionNotesAdjustment => SessionNotesAdjustment.FineTuningAdjustment;

        private SessionNotesAdjustmentDetails CreateSessionNotesAdjustmentDetails(IFittingInstrument fi, (string label, string value) description)
        {
            // For the star-mirror category the note records the virtual hearing aid's star-normal
            // preset instead of the current one, while CreateAdjustmentInfo still receives
            // fi.CurrentPresetIndex.
            var presetIndex = SessionNotesAdjustment == SessionNotesAdjustment.FineTuningStarMirrorSignalNormal
                ? PresetUtils.GetStarNormalPresetIndex(fi.VirtualHearingAid)
                : fi.CurrentPresetIndex;
            return SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                SessionNotesAdjustment,
                description,
                presetIndex);
        }

        private AdjustmentUndoTextInfo CreateAdjustmentUndoTextInfo(string baseText)
        {
            // Every undo text built here gets the false flag and the IncreaseDecrease option.
            return new AdjustmentUndoTextInfo(baseText, false, UndoTextTypeOption.IncreaseDecrease);
        }

        private (string label, string value) CreateDescriptionString(IFittingInstrument instrument, int frequencyIndex, ProFitStringKeys levelStringKey)
        {
            // The label is for display: translated text, with the centre frequency formatted in
            // the current culture.
            var label = string.Join(" ",
                UITranslator.GetString(levelStringKey),
                UITranslator.GetFormattedString(ProFitStringKeys.STR_NAN_1730622,
                    instrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels[frequencyIndex].DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.CurrentCulture)));

            // The value uses normalized strings and invariant-culture number formatting, so its
            // frequency text does not depend on the user's culture settings.
            var value = string.Join(" ",
                UITranslator.GetNormalizedString(levelStringKey),
                UITranslator.GetNormalizedFormattedString(ProFitStringKeys.STR_NAN_1730622,
                    instrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels[frequencyIndex].DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            return (label, value);
        }
    }
}

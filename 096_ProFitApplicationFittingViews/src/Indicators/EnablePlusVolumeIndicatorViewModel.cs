/*
 * View model for an indicator group that splits its individual indicators into one enable
 * indicator and a set of volume indicators. The model supplies the ID that marks the enable
 * indicator and the label for the volume rows, and the constructor captures both once. The two row
 * properties are computed from IndividualIndicators on each read, so the refresh override raises
 * change notifications for them after the base rebuilds the list. A static factory, passed to the
 * base constructor as a delegate, maps a style category to the resource name, string keys and
 * tracking entries for the voice or tone variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore.Indicators;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.Indicators
{
    public class EnablePlusVolumeIndicatorViewModel : CompositeIndicatorWithIndicatorGroupViewModel
    {
        #region Member Variables

        /// <summary>
        /// Kept so both row properties can filter IndividualIndicators by event ID; set once from
        /// the model.
        /// </summary>
        private readonly IndicatorEvent _enableIndicatorID;

        #endregion //Member Variables

        #region Properties

        /// <summary>
        /// Single throws if no indicator or more than one carries the enable ID, so the list must
        /// hold exactly one match.
        /// </summary>
        public IndividualIndicatorViewModel EnableIndicator => IndividualIndicators.Single(indicator => indicator.IndicatorEvent == _enableIndicatorID);

        /// <summary>
        /// Every indicator not matching the enable ID, re-evaluated on each enumeration rather than
        /// cached.
        /// </summary>
        public IEnumerable<IndividualIndicatorViewModel> VolumeIndicators => IndividualIndicators.Where(indicator => indicator.IndicatorEvent != _enableIndicatorID);

        public string VolumeIndicatorsLabel { get; }

        #endregion //Properties

        #region Constructors

        public EnablePlusVolumeIndicatorViewModel(EnablePlusVolumeIndicatorModel model,
                                                  IGenerateToneSequenceProvider generateToneSequenceProvider,
                                                  IMediaPlayerService mediaPlayerService,
                                                  IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context, GetIndicatorGroupStringData)
        {
            _enableIndicatorID = model.EnableIndicatorID;
            VolumeIndicatorsLabel = model.VolumeLabel;
        }

        /// <summary>
        /// Builds the tracking value from the group ID's name and a style word: Voice gives "Voice"
        /// and every other category gives "Tone", so (Streaming, Ringtone) yields "Streaming Tone".
        /// </summary>
        private static string GetDataTrackingValue(IndicatorGroupId indicatorGroupId, IndicatorStyleCategory indicatorStyleCategory)
        {
            var style = indicatorStyleCategory == PRINOZO.VirtualFitting.Features.Indicators.IndicatorStyleCategory.Voice ?
                        "Voice" :
                        "Tone";

            // Invariant formatting keeps the tracking value independent of the current culture.
            return FormattableString.Invariant($"{indicatorGroupId} {style}");
        }

        private static IndicatorGroupStringData GetIndicatorGroupStringData(IndicatorStyleCategory indicatorStyleCategory)
        {
            switch (indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Voice:
                    return new IndicatorGroupStringData(
                        "AccessoryStreamingSpeech",
                        ProFitStringEnums.ProFitStringKeys.IDS_OTHER_PLUS_V_CONTROL,
                        ProFitStringEnums.ProFitStringKeys.IND_PLUSV_VOICE_DESC,
                        new KeyValuePair<string, string>("Indicator Reset Clicked", GetDataTrackingValue(IndicatorGroupId.Streaming, IndicatorStyleCategory.Voice)),
                        new KeyValuePair<string, string>("Indicator Level Increased", GetDataTrackingValue(IndicatorGroupId.Streaming, IndicatorStyleCategory.Voice)),
                        new KeyValuePair<string, string>("Indicator Level Decreased", GetDataTrackingValue(IndicatorGroupId.Streaming, IndicatorStyleCategory.Voice)));

                case IndicatorStyleCategory.Ringtone:
                    return new IndicatorGroupStringData(
                        "AccessoryStreamingTone",
                        ProFitStringEnums.ProFitStringKeys.IDS_OTHER_PLUS_T_CONTROL,
                        ProFitStringEnums.ProFitStringKeys.IND_PLUSV_VOICE_DESC,
                        new KeyValuePair<string, string>("Indicator Reset Clicked", GetDataTrackingValue(IndicatorGroupId.Streaming, IndicatorStyleCategory.Ringtone)),
                        new KeyValuePair<string, string>("Indicator Level Increased", GetDataTrackingValue(IndicatorGroupId.Streaming, IndicatorStyleCategory.Ringtone)),
                        new KeyValuePair<string, string>("Indicator Level Decreased", GetDataTrackingValue(IndicatorGroupId.Streaming, IndicatorStyleCategory.Ringtone)));

                // Categories other than Voice and Ringtone are rejected rather than given default
                // strings.
                default:
                    throw new ArgumentOutOfRangeException(nameof(indicatorStyleCategory));
            }
        }

        #endregion //Constructors

        /// <summary>
        /// Both row properties are read from IndividualIndicators, which each activation replaces;
        /// the rows bound to them are told here.
        /// </summary>
        protected override void RefreshIndividualIndicators()
        {
            // The base runs first so the two getters read the newly built list when bindings
            // re-query them.
            base.RefreshIndividualIndicators();
            OnPropertyChanged(nameof(EnableIndicator));
            OnPropertyChanged(nameof(VolumeIndicators));
        }
    }
}

/*
 * Builds the five rows of a device-guide table on volume-control indicator sounds. Each row uses a
 * side's speech indicator text where one exists and translated tone descriptions otherwise. Rows
 * run from the maximum-volume event down to the minimum, and their template-name lists repeat
 * IndicatorTemplateName 5, 4, 3, 2 and 1 times in that order. Each row's enabled flag joins the
 * base class's volume display switch with whether either side has that event's adjustment at true.
 * The list is built on first read and cached, and tinnitus and balance enabled states are always
 * hidden.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Undo;
using ProFit.RemoteProgramming;
using ProFit.Resources.GlobalResources;
using PRINOZO.App.HearingAid.Services;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.ProductSelection;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class IndicatorSoundsControlViewModelVolumeSpeech : IndicatorSoundsControlViewModelBase
    {
        #region Private variables

        /// <summary>
        /// Filled on the first read of IndicatorSoundsItems. Later reads return this same list
        /// without querying the sides again.
        /// </summary>
        private IList<IndicatorSoundsItem> _indicatorSoundsItems;

        #endregion

        #region Constructor

        /// <summary>
        /// IndicatorSoundsControlViewModel constructor
        /// </summary>
        /// <param name="instruments">The instruments of a fitting</param>
        public IndicatorSoundsControlViewModelVolumeSpeech(IReadOnlyPair<IFittingInstrument> instruments)
            : base(instruments, true, false, false)
        {
        }

        #endregion Constructor

        #region Public Methods and Properties

        /// <summary>
        /// Overridden to false, so this speech variant never shows a tinnitus or balance enabled
        /// state.
        /// </summary>
        public override bool ShouldShowTinnitusIndicatorEnabledState
        {
            get { return false; }
        }

        public override bool ShouldShowBalanceIndicatorEnabledState
        {
            get { return false; }
        }

        public override IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems
        {
            get
            {
                if (_indicatorSoundsItems != null)
                {
                    return _indicatorSoundsItems;
                }

                var result = new List<IndicatorSoundsItem>();

                // With no non-blank speech text for VCMax, the row falls back to the beep tone
                // name and the count format filled with 5, joined by " - ".
                var max = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCMax, VolumeSide);
                if (string.IsNullOrWhiteSpace(max))
                {
                    max = FormattableString.Invariant($"{DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.BeepTone)} - {string.Format(CultureInfo.CurrentCulture, DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.BeepToneCountFormat), 5)}");
                }

                // Enabled only when the base class shows volume enabled state and at least one
                // side has the VCMax adjustment at true. Every other row applies the same test to
                // its own event.
                var greaterMaxOrMaxItem = new IndicatorSoundsItem
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 5),
                    IndicatorDescription = max,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCMax, true, VolumeSide)
                };

                result.Add(greaterMaxOrMaxItem);

                string incrDecr = null;

                // Only list Increase / Decrease like VC Left/Right if at least one indicator is programmed
                if (GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCIncrease, VolumeSide) != null)
                {
                    // Reached only when the VCIncrease text is non-null, not merely non-blank. The
                    // invariant interpolation renders a null decrement as empty, so "Up" and null
                    // give "Up/".
                    var increment = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCIncrease, VolumeSide);
                    var decrement = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCDecrease, VolumeSide);
                    incrDecr = FormattableString.Invariant($"{increment}/{decrement}");
                }
                else
                {
                    // Without increase text, the up/down row shows only the translated beep word.
                    incrDecr = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Beep);
                }

                var adjustedUpOrDownItem = new IndicatorSoundsItem
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 4),
                    IndicatorDescription = incrDecr,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCIncrease, true, VolumeSide)
                };

                result.Add(adjustedUpOrDownItem);

                // Uses the same fallback pattern as the maximum row, with the programmed tone name
                // and a count of 3.
                var programmed = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCProgrammed, VolumeSide);
                if (string.IsNullOrWhiteSpace(programmed))
                {
                    programmed = FormattableString.Invariant($"{DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.ProgrammedTone)} - {string.Format(CultureInfo.CurrentCulture, DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.BeepToneCountFormat), 3)}");
                }

                var progSetItem = new IndicatorSoundsItem
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 3),
                    IndicatorDescription = programmed,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCProgrammed, true, VolumeSide)
                };

                result.Add(progSetItem);

                // This down/minimum row tests VCDecrease instead of VCIncrease. It shows the
                // increase/decrease pair whenever decrease text exists and the beep word
                // otherwise.
                if (GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCDecrease, VolumeSide) != null)
                {
                    var increment = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCIncrease, VolumeSide);
                    var decrement = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCDecrease, VolumeSide);
                    incrDecr = FormattableString.Invariant($"{increment}/{decrement}");
                }
                else
                {
                    incrDecr = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Beep);
                }

                var adjustedDownOrMinItem = new IndicatorSoundsItem
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 2),
                    IndicatorDescription = incrDecr,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCDecrease, true, VolumeSide)
                };

                result.Add(adjustedDownOrMinItem);

                var min = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCMin, VolumeSide);
                if (string.IsNullOrWhiteSpace(min))
                {
                    // The minimum row's fallback joins the minimum tone name to the translated
                    // single-count word rather than a formatted count.
                    min = FormattableString.Invariant($"{DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.MinimumTone)} - {DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Single)}");
                }

                var atMinItem = new IndicatorSoundsItem
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 1),
                    IndicatorDescription = min,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCMin, true, VolumeSide)
                };

                result.Add(atMinItem);

                // Stored before returning, so the getter builds the rows only once per instance.
                _indicatorSoundsItems = result;

                return _indicatorSoundsItems;
            }
        }

        /// <summary>
        /// Read from the translator on every access rather than cached like the rows.
        /// </summary>
        public override string Disclaimer => DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.SpeechSoundsDisclaimer);

        #endregion Public Methods and Properties
    }
}

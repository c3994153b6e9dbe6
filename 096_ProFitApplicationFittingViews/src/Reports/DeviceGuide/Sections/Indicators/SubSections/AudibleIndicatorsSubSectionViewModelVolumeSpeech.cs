/*
 * Builds the audible-indicator rows for volume-control events in the Device Guide. It prefers the
 * speech indicator text set on the instruments and falls back to translated beep descriptions. The
 * base class is set up for volume only, and the tinnitus and balance enabled-state columns are
 * turned off. IndicatorSoundsItems makes five rows, in the order maximum, up/down, programmed,
 * smaller and minimum, with the indicator template repeated 5, 4, 3, 2 and 1 times. The list is
 * built on the first read and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System.Globalization;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections
{
    public class AudibleIndicatorsSubSectionViewModelVolumeSpeech : AudibleIndicatorsSubSectionViewModelBase
    {
        /// <summary>
        /// Filled on the first read of IndicatorSoundsItems and never rebuilt, so later changes to
        /// the instruments' adjustments do not show up in the rows.
        /// </summary>
        private IList<IndicatorSoundsItem> _indicatorSoundsItems;

        /// <summary>
        /// Passes volume support as true and tinnitus and CROS support as false to the base class.
        /// </summary>
        public AudibleIndicatorsSubSectionViewModelVolumeSpeech(
                IReadOnlyPair<IFittingInstrument> instruments)
            : base(instruments, supportVolume: true, supportTinnitus: false, supportCros: false)
        {
        }

        /// <summary>
        /// Always false in this variant, which hides the tinnitus enabled-state for every row.
        /// </summary>
        public override bool ShouldShowTinnitusIndicatorEnabledState
        {
            get { return false; }
        }

        /// <summary>
        /// Always false as well, which hides the balance enabled-state.
        /// </summary>
        public override bool ShouldShowBalanceIndicatorEnabledState
        {
            get { return false; }
        }

        public override IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems
        {
            get
            {
                // Returns the cached rows, so the lookups below run only once per instance.
                if (_indicatorSoundsItems != null)
                {
                    return _indicatorSoundsItems;
                }

                List<IndicatorSoundsItem> indicatorSoundsItems = new List<IndicatorSoundsItem>();

                string maxVolumeIndicatorDescription = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCMax, VolumeSide);
                // Null, empty or whitespace speech text all count as missing here, so any of them
                // falls back to the translated text.
                if (string.IsNullOrWhiteSpace(maxVolumeIndicatorDescription))
                {
                    string maxString = DeviceGuideTranslator.GetString(ProFitStringKeys.SoundBook_MaximumReached);
                    // Fills the X3Beeps format with the count 5, using the current culture; the
                    // row also repeats the template 5 times.
                    string threeBeepsString = string.Format(CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.X3Beeps), 5);
                    // Gives "<max text> - <beeps text>". Invariant formatting only sets the
                    // layout, because both parts are already translated.
                    maxVolumeIndicatorDescription = FormattableString.Invariant($"{maxString} - {threeBeepsString}");
                }

                // The enabled flag needs the base's volume flag and an adjustment for VCMax on
                // VolumeSide set to true.
                IndicatorSoundsItem maxVolumeIndicatorSoundsItem = new IndicatorSoundsItem()
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 5),
                    IndicatorDescription = maxVolumeIndicatorDescription,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCMax, position: true, side: VolumeSide)
                };
                indicatorSoundsItems.Add(maxVolumeIndicatorSoundsItem);

                string volumeUpDownIndicatorDescription;
                // Unlike the maximum row, only null falls back here; empty or whitespace speech
                // text is still used. With increase text "A" and decrease text "B", the
                // description is "A/B". A null decrease value becomes empty in the interpolation,
                // giving "A/".
                if (GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCIncrease, VolumeSide) != null)
                {
                    var increaseVolume = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCIncrease, VolumeSide);
                    var decreaseVolume = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCDecrease, VolumeSide);
                    volumeUpDownIndicatorDescription = FormattableString.Invariant($"{increaseVolume}/{decreaseVolume}");
                }
                else
                {
                    volumeUpDownIndicatorDescription = DeviceGuideTranslator.GetString(ProFitStringKeys.SoundBook_UpDownVolume);
                }

                IndicatorSoundsItem volumeUpDownIndicatorSoundsItem = new IndicatorSoundsItem()
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 4),
                    IndicatorDescription = volumeUpDownIndicatorDescription,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCIncrease, position: true, side: VolumeSide)
                };
                // Second row: the template is repeated 4 times and its flag follows VCIncrease.
                indicatorSoundsItems.Add(volumeUpDownIndicatorSoundsItem);

                string programmedVolumeIndicatorDescription = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCProgrammed, VolumeSide);
                // Whitespace-or-empty check, like the maximum row.
                if (string.IsNullOrWhiteSpace(programmedVolumeIndicatorDescription))
                {
                    string moreString = DeviceGuideTranslator.GetString(ProFitStringKeys.SoundBook_MoreVolumeControl);
                    // The same X3Beeps format is used, filled with 3 instead of 5.
                    string twoBeepsString = string.Format(CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.X3Beeps), 3);
                    programmedVolumeIndicatorDescription = FormattableString.Invariant($"{moreString} - {twoBeepsString}");
                }

                IndicatorSoundsItem programmedVolumeIndicatorSoundsItem = new IndicatorSoundsItem()
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 3),
                    IndicatorDescription = programmedVolumeIndicatorDescription,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCProgrammed, position: true, side: VolumeSide)
                };
                indicatorSoundsItems.Add(programmedVolumeIndicatorSoundsItem);

                string smallerVolumeIndicatorDescription;
                // This row tests the decrease text for null but builds the same increase/decrease
                // text as the up/down row, so both rows can show the same description. Only the
                // template count (2) and the VCDecrease enabled flag differ.
                if (GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCDecrease, VolumeSide) != null)
                {
                    var increaseVolume = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCIncrease, VolumeSide);
                    var decreaseVolume = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCDecrease, VolumeSide);
                    smallerVolumeIndicatorDescription = FormattableString.Invariant($"{increaseVolume}/{decreaseVolume}");
                }
                else
                {
                    // The fallback is the same up/down translation as the second row.
                    smallerVolumeIndicatorDescription = DeviceGuideTranslator.GetString(ProFitStringKeys.SoundBook_UpDownVolume);
                }

                IndicatorSoundsItem smallerVolumeIndicatorSoundsItem = new IndicatorSoundsItem()
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 2),
                    IndicatorDescription = smallerVolumeIndicatorDescription,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCDecrease, position: true, side: VolumeSide)
                };
                indicatorSoundsItems.Add(smallerVolumeIndicatorSoundsItem);

                string minimumVolumeIndicatorDescription = GetSpeechIndicatorStringIfAvailable(IndicatorEvent.VCMin, VolumeSide);
                if (string.IsNullOrWhiteSpace(minimumVolumeIndicatorDescription))
                {
                    string minimumString = DeviceGuideTranslator.GetString(ProFitStringKeys.SoundBook_MinimumReached);
                    // The second part of the minimum fallback uses the SoundBook_TinnitusReset
                    // translation.
                    string oneBeepString = DeviceGuideTranslator.GetString(ProFitStringKeys.SoundBook_TinnitusReset);
                    minimumVolumeIndicatorDescription = FormattableString.Invariant($"{minimumString} - {oneBeepString}");
                }

                // Last row: one template, and its flag follows VCMin.
                IndicatorSoundsItem minimumVolumeIndicatorSoundsItem = new IndicatorSoundsItem()
                {
                    IndicatorTemplateNames = Enumerable.Repeat(IndicatorTemplateName, 1),
                    IndicatorDescription = minimumVolumeIndicatorDescription,
                    IsIndicatorEnabledForVolume = ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCMin, position: true, side: VolumeSide)
                };
                indicatorSoundsItems.Add(minimumVolumeIndicatorSoundsItem);

                // Cached only after all five rows have been built.
                _indicatorSoundsItems = indicatorSoundsItems;

                return _indicatorSoundsItems;
            }
        }

        /// <summary>
        /// A fixed translated disclaimer for this volume-only variant.
        /// </summary>
        public override string Disclaimer
        {
            get { return DeviceGuideTranslator.GetString(ProFitStringKeys.DisclaimerAudibleIndicators03); }
        }
    }
}

/*
 * Builds the tone variant of the indicator-sounds table. Rows are computed on first read and
 * cached, in the order maximum, step up, home, step down and minimum. Each row is added only when
 * its entry in a five-key availability map reports some support. A row's volume, tinnitus or
 * balance flag needs the matching support flag, the matching visibility property and an enabled
 * indicator for that row's event. Balance is driven by the CROS support flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.Features.Indicators;
using static System.FormattableString;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Concrete implementation of IndicatorSoundsControlViewModelBase for tones.
    /// </summary>
    public class IndicatorSoundsControlViewModelTone : IndicatorSoundsControlViewModelBase
    {
        /// <summary>
        /// Null until the first read of IndicatorSoundsItems, then holds the finished list for the
        /// lifetime of the instance.
        /// </summary>
        private IList<IndicatorSoundsItem> _indicatorSoundsItems;

        /// <summary>
        /// Only forwards to the base, which computes VolumeSide before any row is built.
        /// </summary>
        public IndicatorSoundsControlViewModelTone(IReadOnlyPair<IFittingInstrument> instruments, bool supportVolume,
            bool supportTinnitus, bool supportCros)
            : base(instruments,
                supportVolume, supportTinnitus, supportCros)
        {
        }

        public override bool ShouldShowTinnitusIndicatorEnabledState => SupportTinnitus;

        /// <summary>
        /// Balance visibility follows the CROS support flag.
        /// </summary>
        public override bool ShouldShowBalanceIndicatorEnabledState => SupportCros;

        public override IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems
        {
            get
            {
                // Once built, the list is returned as is, so indicator changes made afterwards do
                // not appear.
                if (_indicatorSoundsItems != null)
                {
                    return _indicatorSoundsItems;
                }

                var itemList = new List<IndicatorSoundsItem>();
                // Keys run from 5 for the maximum row down to 1 for the minimum row.
                var indicatorAvailabilityMatrix = GetIndicatorAvailabilityMatrix();

                // Setup applicable state for displaying the VCMax case
                var maxTonesState = indicatorAvailabilityMatrix[5];
                // Every map entry is built from the same three flags, so the five rows appear or
                // vanish together. With all support flags false, the list is empty.
                if (maxTonesState.AnyIndicatorAvailable)
                {
                    var vcMaxTone = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_MaxVolume);
                    // The translated clicks template is filled with 5 using the current culture,
                    // while the join below uses the invariant culture.
                    var volumeClicks = string.Format(CultureInfo.CurrentCulture,
                        DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_Clicks), 5);

                    var vcMaxItem = new IndicatorSoundsItem
                    {
                        PositionDescription = null,
                        IndicatorDescription = Invariant($"{vcMaxTone} - {volumeClicks}"),
                        IsIndicatorEnabledForVolume = indicatorAvailabilityMatrix[5].VolumeAvailable && ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCMax, true, VolumeSide),
                        IsIndicatorEnabledForTinnitus = indicatorAvailabilityMatrix[5].TinnitusAvailable && ShouldShowTinnitusIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.TinnitusMax, true),
                        IsIndicatorEnabledForBalance = indicatorAvailabilityMatrix[5].BalanceAvailable && ShouldShowBalanceIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.BalanceMax, true)
                    };
                    itemList.Add(vcMaxItem);
                }

                // Setup applicable state for displaying the Volume Changed Up case
                var upTonesState = indicatorAvailabilityMatrix[4];
                if (upTonesState.AnyIndicatorAvailable)
                {
                    // Step rows carry no click count; their per-step text is drawn with the click
                    // text style named in the override.
                    var vcItem = new IndicatorSoundsItem
                    {
                        PositionDescription = null,
                        IndicatorDescription = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_ClickPerStep),
                        IndicatorDescriptionTemplateNameOverride = ClickTextStyleName,
                        IsIndicatorEnabledForVolume = indicatorAvailabilityMatrix[4].VolumeAvailable && ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCIncrease, true, VolumeSide),
                        IsIndicatorEnabledForTinnitus = indicatorAvailabilityMatrix[4].TinnitusAvailable && ShouldShowTinnitusIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.TinnitusIncrease, true),
                        IsIndicatorEnabledForBalance = indicatorAvailabilityMatrix[4].BalanceAvailable && ShouldShowBalanceIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.BalanceIncrease, true)
                    };
                    itemList.Add(vcItem);
                }

                // Setup applicable state for displaying the VCHome case
                var homeTonesState = indicatorAvailabilityMatrix[3];
                // For the home row, volume is checked against VCProgrammed, while tinnitus and
                // balance use their Home events.
                if (homeTonesState.AnyIndicatorAvailable)
                {
                    var vcHomeTone = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_StartVolume);
                    // Home uses 3 clicks, between the 5 of the maximum row and the single click of
                    // the minimum row.
                    var volumeClicks = string.Format(CultureInfo.CurrentCulture,
                        DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_Clicks), 3);
                    var vcItem = new IndicatorSoundsItem
                    {
                        PositionDescription = null,
                        IndicatorDescription = Invariant($"{vcHomeTone} - {volumeClicks}"),
                        IsIndicatorEnabledForVolume = indicatorAvailabilityMatrix[3].VolumeAvailable && ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCProgrammed, true, VolumeSide),
                        IsIndicatorEnabledForTinnitus = indicatorAvailabilityMatrix[3].TinnitusAvailable && ShouldShowTinnitusIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.TinnitusHome, true),
                        IsIndicatorEnabledForBalance = indicatorAvailabilityMatrix[3].BalanceAvailable && ShouldShowBalanceIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.BalanceHome, true)
                    };
                    itemList.Add(vcItem);
                }

                // Setup applicable state for displaying the Volume Changed Down case
                var downTonesState = indicatorAvailabilityMatrix[2];
                if (downTonesState.AnyIndicatorAvailable)
                {
                    // Step down mirrors step up, with the same text and style, but checks the
                    // decrease events.
                    var vcItem = new IndicatorSoundsItem
                    {
                        PositionDescription = null,
                        IndicatorDescription = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_ClickPerStep),
                        IndicatorDescriptionTemplateNameOverride = ClickTextStyleName,
                        IsIndicatorEnabledForVolume = indicatorAvailabilityMatrix[2].VolumeAvailable && ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCDecrease, true, VolumeSide),
                        IsIndicatorEnabledForTinnitus = indicatorAvailabilityMatrix[2].TinnitusAvailable && ShouldShowTinnitusIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.TinnitusDecrease, true),
                        IsIndicatorEnabledForBalance = indicatorAvailabilityMatrix[2].BalanceAvailable && ShouldShowBalanceIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.BalanceDecrease, true)
                    };
                    itemList.Add(vcItem);
                }

                // Setup applicable state for displaying the VCMin case
                var minTonesState = indicatorAvailabilityMatrix[1];
                if (minTonesState.AnyIndicatorAvailable)
                {
                    var vcMinTone = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_MinVolume);
                    // The minimum row uses a separate one-click string instead of filling the
                    // clicks template with 1.
                    var volumeClicks = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_OneClick);
                    var vcMinItem = new IndicatorSoundsItem
                    {
                        PositionDescription = null,
                        IndicatorDescription = Invariant($"{vcMinTone} - {volumeClicks}"),
                        IsIndicatorEnabledForVolume = indicatorAvailabilityMatrix[1].VolumeAvailable && ShouldShowVolumeIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.VCMin, true, VolumeSide),
                        IsIndicatorEnabledForTinnitus = indicatorAvailabilityMatrix[1].TinnitusAvailable && ShouldShowTinnitusIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.TinnitusMin, true),
                        IsIndicatorEnabledForBalance = indicatorAvailabilityMatrix[1].BalanceAvailable && ShouldShowBalanceIndicatorEnabledState && EitherSideHasAdjustmentSetToPosition(IndicatorEvent.BalanceMin, true)
                    };
                    itemList.Add(vcMinItem);
                }

                // Cached only after all five checks have run, so a throw during building leaves
                // the cache null and the next read tries again.
                _indicatorSoundsItems = itemList;
                return _indicatorSoundsItems;
            }
        }

        /// <summary>
        /// Translated on each read and not cached.
        /// </summary>
        public override string Disclaimer => DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl_Disclaimer);

        /// <summary>
        /// Each entry receives the same three support flags, so the map only fixes which keys exist
        /// and the row each key stands for.
        /// </summary>
        private IDictionary<int, IndicatorAvailability> GetIndicatorAvailabilityMatrix()
        {
            var availabilityMatrix = new Dictionary<int, IndicatorAvailability>();
            var maxTones = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
            var upTones = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
            var homeTones = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
            var downTones = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
            var minTones = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
            availabilityMatrix.Add(5, maxTones);
            availabilityMatrix.Add(4, upTones);
            availabilityMatrix.Add(3, homeTones);
            availabilityMatrix.Add(2, downTones);
            availabilityMatrix.Add(1, minTones);

            return availabilityMatrix;
        }

        /// <summary>
        /// Part of the indicator composition matrix for IndicatorSoundsControlViewModelBase.
        /// </summary>
        private struct IndicatorAvailability
        {
            /// <summary>
            /// Copies of the support flags, taken when the map is built.
            /// </summary>
            public bool VolumeAvailable;
            public bool TinnitusAvailable;
            public bool BalanceAvailable;

            /// <summary>
            /// Parameter order is volume, tinnitus, balance; the map passes SupportVolume,
            /// SupportTinnitus and SupportCros in that order.
            /// </summary>
            public IndicatorAvailability(bool vcAvailable, bool tinnitusAvailable, bool balanceAvailable)
            {
                VolumeAvailable = vcAvailable;
                TinnitusAvailable = tinnitusAvailable;
                BalanceAvailable = balanceAvailable;
            }

            /// <summary>
            /// True when at least one flag is set. For example, volume false, tinnitus true and
            /// balance false gives true, so the row is shown and only its tinnitus flag can become
            /// true.
            /// </summary>
            public bool AnyIndicatorAvailable => VolumeAvailable || TinnitusAvailable || BalanceAvailable;
        }
    }
}

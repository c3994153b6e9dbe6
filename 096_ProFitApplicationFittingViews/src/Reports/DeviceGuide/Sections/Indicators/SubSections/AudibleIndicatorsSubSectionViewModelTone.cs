/*
 * Builds the tone-style rows of the audible indicators sub-section on the device guide report. The
 * rows are produced once, on first read of IndicatorSoundsItems. That getter walks indicator
 * positions 5 down to 1 and adds one row for each position whose row in the availability matrix
 * reports any feature. Each row has three enabled flags, one for volume, tinnitus and balance. A
 * flag is set only when the feature is supported and one of the matching indicator events is
 * enabled on the instruments.
 */
#region

using System.Collections.Generic;
using System.Globalization;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFitStringEnums;
using static System.FormattableString;

#endregion

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections;

/// <summary>
/// A <see cref="IndicatorStyle.Tone"/> specialization of <see cref="AudibleIndicatorsSubSectionViewModelBase"/>
/// </summary>
public class AudibleIndicatorsSubSectionViewModelTone :
    AudibleIndicatorsSubSectionViewModelBase
{
    #region construction

    /// <summary>
    /// Adds no state of its own; the base constructor stores the instruments and support flags and
    /// works out VolumeSide before any row can be built.
    /// </summary>
    public AudibleIndicatorsSubSectionViewModelTone(IReadOnlyPair<IFittingInstrument> instruments,
                                                    bool supportVolume, bool supportTinnitus, bool supportCros)
        : base(instruments, supportVolume, supportTinnitus, supportCros)
    {
    }

    #endregion

    #region Shared/common view-model properties

    /// <summary>
    /// Tinnitus is gated twice: once here and once by the matrix's TinnitusAvailable, and both come
    /// from the same constructor flag.
    /// </summary>
    public override bool ShouldShowTinnitusIndicatorEnabledState => SupportTinnitus;

    /// <summary>
    /// The balance column is gated by the CROS support flag, not by a separate balance flag.
    /// </summary>
    public override bool ShouldShowBalanceIndicatorEnabledState => SupportCros;

    /// <summary>
    /// Stays null until the first read of IndicatorSoundsItems, then holds the same list for later
    /// reads.
    /// </summary>
    private IList<IndicatorSoundsItem> _indicatorSoundsItems;

    /// <summary>
    /// Instrument indicator state is read only on the first get, so the rows show the enabled
    /// states as they were then.
    /// </summary>
    public override IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems
    {
        get
        {
            // NOTE: These properties are immutable once the VM is constructed,
            //       so it's safe to cache the mutable result collection object.
            if (_indicatorSoundsItems != null) return _indicatorSoundsItems;

            // Rows are added from position 5 down to 1, so the list runs from the maximum row to
            // the minimum row.
            var result = new List<IndicatorSoundsItem>();
            // Only keys 1 to 5 exist, so indexing any other position would throw
            // KeyNotFoundException; each avail[n] read returns a copy of the struct.
            var avail = GetIndicatorAvailabilityMatrix(); // Access by tone indicator position (1 to 5)

            // Every matrix row is built from the same three flags, so this test gives the same
            // answer for all five positions. For example, with only volume supported, all five
            // rows are added, and each row's tinnitus and balance flags are false through
            // short-circuiting.
            if (avail[5].AnyIndicatorAvailable)
            {
                // Maximum row: its description joins the volume label with the numbered position
                // text, formatted with 5 in the current culture.
                var description = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_AUDIBLE_VOLUME);

                var position = string.Format(CultureInfo.CurrentCulture,
                                             DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_NUMERIC_INDICATOR_POSITION),
                                             5);

                // Volume events are checked only on VolumeSide, while tinnitus and balance events
                // use the default Binaural and so check both sides. A flag is true only if some
                // checked side has that event's indicator with Enabled.Position set to true; a
                // side with no such indicator counts as false.
                result.Add(new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorDescription = Invariant($"{description} - {position}"),
                    IsIndicatorEnabledForVolume = avail[5].VolumeAvailable
                                                  && ShouldShowVolumeIndicatorEnabledState
                                                  && EitherSideHasAdjustmentSetToPosition
                                                     (IndicatorEvent.VCMax, true, VolumeSide),
                    IsIndicatorEnabledForTinnitus = avail[5].TinnitusAvailable
                                                    && ShouldShowTinnitusIndicatorEnabledState
                                                    // SPECIAL: Tinnitus order does not change
                                                    && EitherSideHasAdjustmentSetToPosition
                                                       (IndicatorEvent.TinnitusMax, true),
                    IsIndicatorEnabledForBalance = avail[5].BalanceAvailable
                                                   && ShouldShowBalanceIndicatorEnabledState
                                                   // SPECIAL: Balance order does not change
                                                   && EitherSideHasAdjustmentSetToPosition
                                                      (IndicatorEvent.BalanceMax, true),
                });
            }

            // Position 4 is the step up toward maximum, shown as click text rather than a numbered
            // tone.
            if (avail[4].AnyIndicatorAvailable)
            {
                // Shares its description string and click text style with the position 2 row; they
                // differ only in checking Increase events here and Decrease events there.
                result.Add(new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorDescription = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_BTN_CLICK_FROM_MAX_TO_RANGE_DESCRIPTION),
                    IndicatorDescriptionTemplateNameOverride = ClickTextStyleName,
                    IsIndicatorEnabledForVolume = avail[4].VolumeAvailable
                                                  && ShouldShowVolumeIndicatorEnabledState
                                                  && EitherSideHasAdjustmentSetToPosition
                                                     (IndicatorEvent.VCIncrease, true, VolumeSide),
                    IsIndicatorEnabledForTinnitus = avail[4].TinnitusAvailable
                                                    && ShouldShowTinnitusIndicatorEnabledState
                                                    && EitherSideHasAdjustmentSetToPosition
                                                       (IndicatorEvent.TinnitusIncrease, true),
                    IsIndicatorEnabledForBalance = avail[4].BalanceAvailable
                                                   && ShouldShowBalanceIndicatorEnabledState
                                                   && EitherSideHasAdjustmentSetToPosition
                                                      (IndicatorEvent.BalanceIncrease, true),
                });
            }

            // Programmed (home) row at the middle position, labelled with the number 3 in the same
            // way as the position 5 row.
            if (avail[3].AnyIndicatorAvailable)
            {
                var description = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_PROGRAMMED_VOLUME);

                var position = string.Format(CultureInfo.CurrentCulture,
                                             DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_NUMERIC_INDICATOR_POSITION),
                                             3);
                // Volume uses VCProgrammed, while tinnitus and balance use their Home events for
                // this same middle row.
                result.Add(new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorDescription = Invariant($"{description} - {position}"),
                    IsIndicatorEnabledForVolume = avail[3].VolumeAvailable
                                                  && ShouldShowVolumeIndicatorEnabledState
                                                  && EitherSideHasAdjustmentSetToPosition
                                                     (IndicatorEvent.VCProgrammed, true, VolumeSide),
                    IsIndicatorEnabledForTinnitus = avail[3].TinnitusAvailable
                                                    && ShouldShowTinnitusIndicatorEnabledState
                                                    // SPECIAL: Tinnitus order does not change
                                                    && EitherSideHasAdjustmentSetToPosition
                                                       (IndicatorEvent.TinnitusHome, true),
                    IsIndicatorEnabledForBalance = avail[3].BalanceAvailable
                                                   && ShouldShowBalanceIndicatorEnabledState
                                                   // SPECIAL: Balance order does not change
                                                   && EitherSideHasAdjustmentSetToPosition
                                                      (IndicatorEvent.BalanceHome, true),
                });
            }

            // Position 2 is the step down toward minimum, using the same click text and style as
            // position 4.
            if (avail[2].AnyIndicatorAvailable)
            {
                // If the volume indicators are enabled on one side only, VolumeSide restricts the
                // VCDecrease check to that side.
                result.Add(new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorDescription = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_BTN_CLICK_FROM_MAX_TO_RANGE_DESCRIPTION),
                    IndicatorDescriptionTemplateNameOverride = ClickTextStyleName,
                    IsIndicatorEnabledForVolume = avail[2].VolumeAvailable
                                                  && ShouldShowVolumeIndicatorEnabledState
                                                  && EitherSideHasAdjustmentSetToPosition
                                                     (IndicatorEvent.VCDecrease, true, VolumeSide),
                    IsIndicatorEnabledForTinnitus = avail[2].TinnitusAvailable
                                                    && ShouldShowTinnitusIndicatorEnabledState
                                                    // SPECIAL: Tinnitus order does not change
                                                    && EitherSideHasAdjustmentSetToPosition
                                                       (IndicatorEvent.TinnitusDecrease, true),
                    IsIndicatorEnabledForBalance = avail[2].BalanceAvailable
                                                   && ShouldShowBalanceIndicatorEnabledState
                                                   // SPECIAL: Balance order does not change
                                                   && EitherSideHasAdjustmentSetToPosition
                                                      (IndicatorEvent.BalanceDecrease, true),
                });
            }

            // The minimum row carries no number; its text pairs the minimum volume label with the
            // limit indicators label.
            if (avail[1].AnyIndicatorAvailable)
            {
                var description = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_MINIMUM_VOLUME);
                // Both strings come from the translator, so the joined text follows the current
                // report language.
                var limitDescription = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_LIMIT_INDICATORS);

                // Checks the Min events, which pair with the Max events checked in the position 5
                // row.
                result.Add(new IndicatorSoundsItem
                {
                    PositionDescription = null,
                    IndicatorDescription = Invariant($"{description} - {limitDescription}"),
                    IsIndicatorEnabledForVolume = avail[1].VolumeAvailable
                                                  && ShouldShowVolumeIndicatorEnabledState
                                                  && EitherSideHasAdjustmentSetToPosition
                                                     (IndicatorEvent.VCMin, true, VolumeSide),
                    IsIndicatorEnabledForTinnitus = avail[1].TinnitusAvailable
                                                    && ShouldShowTinnitusIndicatorEnabledState
                                                    // SPECIAL: Tinnitus order does not change
                                                    && EitherSideHasAdjustmentSetToPosition
                                                       (IndicatorEvent.TinnitusMin, true),
                    IsIndicatorEnabledForBalance = avail[1].BalanceAvailable
                                                   && ShouldShowBalanceIndicatorEnabledState
                                                   // SPECIAL: Balance order does not change
                                                   && EitherSideHasAdjustmentSetToPosition
                                                      (IndicatorEvent.BalanceMin, true),
                });
            }

            // The list is cached even when it is empty, so a VM with no supported features never
            // rebuilds it.
            _indicatorSoundsItems = result;
            return _indicatorSoundsItems;
        }
    }

    /// <summary>
    /// Shown whenever HasDisclaimer is true; in the base that follows HasClicks, which is always
    /// true.
    /// </summary>
    public override string Disclaimer => DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICE_GUIDE_INDICATOR_DESCRIPTIONS_APPLY_DISCLAIMER);

    #endregion

    /// <summary>
    /// Maps each tone position to the features that can be shown there; the caller relies on keys 1
    /// to 5 all being present.
    /// </summary>
    private IDictionary<int, IndicatorAvailability> GetIndicatorAvailabilityMatrix()
    {
        var indicatorAvailabilityMatrix = new Dictionary<int, IndicatorAvailability>();

        // All five entries get identical values from the constructor's support flags; the variable
        // names only tell the positions apart.
        var increaseMax = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
        var maxRange = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
        var programmed = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
        var rangeMin = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
        var decreaseMin = new IndicatorAvailability(SupportVolume, SupportTinnitus, SupportCros);
        // Keys run from 5 at the top to 1 at the bottom, matching the order in which the getter
        // reads them.
        indicatorAvailabilityMatrix.Add(5, increaseMax);
        indicatorAvailabilityMatrix.Add(4, maxRange);
        indicatorAvailabilityMatrix.Add(3, programmed);
        indicatorAvailabilityMatrix.Add(2, rangeMin);
        indicatorAvailabilityMatrix.Add(1, decreaseMin);
        return indicatorAvailabilityMatrix;
    }

    /// <summary>
    /// A private value type, so each dictionary read hands back an independent copy.
    /// </summary>
    private struct IndicatorAvailability
    {
        public bool VolumeAvailable;
        public bool TinnitusAvailable;
        public bool BalanceAvailable;

        #region construction

        public IndicatorAvailability(bool vcAvailable, bool tinnitusAvailable, bool balanceAvailable)
        {
            VolumeAvailable = vcAvailable;
            TinnitusAvailable = tinnitusAvailable;
            BalanceAvailable = balanceAvailable;
        }

        #endregion

        /// <summary>
        /// False only when all three features are unsupported; in that case the getter adds no rows
        /// at all.
        /// </summary>
        public bool AnyIndicatorAvailable => VolumeAvailable || TinnitusAvailable || BalanceAvailable;
    }
}

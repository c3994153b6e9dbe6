/*
 * Base view model for Device Guide pages that list indicator sounds. It stores the instrument pair
 * and the volume, tinnitus and balance support flags, and works out once at construction which
 * side has an enabled volume-control indicator. It also provides helpers that look up per-side
 * indicators, speech labels and volume step counts. Subclasses supply the rows, the disclaimer and
 * the tinnitus and balance visibility, reading VolumeSide and the helpers while they build rows.
 * Each lookup walks instrument, virtual hearing aid and indicators feature with null propagation,
 * so a missing link counts as no indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// This is intended to be a base class for any Device Guide page need's to show indicator sounds.
    /// </summary>
    public abstract class IndicatorSoundsControlViewModelBase : PropertyChangedViewModel
    {
        //DeviceGuideResources.xaml
        protected const string ClickTextStyleName = "clickTextStyle";

        //DeviceGuideResources.xaml
        protected const string IndicatorTemplateName = "solidToneTemplate";

        public abstract bool ShouldShowTinnitusIndicatorEnabledState { get; }

        public abstract bool ShouldShowBalanceIndicatorEnabledState { get; }

        public abstract IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems { get; }

        public abstract string Disclaimer { get; }

        protected IndicatorSoundsControlViewModelBase(
            IReadOnlyPair<IFittingInstrument> instruments,
            bool supportVolume,
            bool supportTinnitus,
            bool supportCros)
        {
            // Instruments must be assigned before SetVolumeSidePropertiesAndFields runs, because
            // that call reads it to compute VolumeSide.
            Instruments = instruments;
            SupportVolume = supportVolume;
            SupportTinnitus = supportTinnitus;
            SupportCros = supportCros;

            SetVolumeSidePropertiesAndFields();

            // The notification comes after the volume-side computation, so anything reading the
            // rows in response sees the final VolumeSide.
            OnPropertyChanged(nameof(IndicatorSoundsItems));
        }

        /// <summary>
        /// All indicators types shown in this control support Clicks and/or speech.
        /// </summary>
        public bool HasClicks => true;

        /// <summary>
        /// Defaults to the support flag, and derived classes may override it. Tone rows also need
        /// this to be true before a volume row can show as enabled.
        /// </summary>
        public virtual bool ShouldShowVolumeIndicatorEnabledState => SupportVolume;

        /// <summary>
        /// Always true, because HasClicks is fixed at true.
        /// </summary>
        public bool HasDisclaimer => HasClicks;

        /// <summary>
        /// Shows VolumeSide only when volume indicators are enabled on both sides; every other
        /// case, including right-only, shows the left icon.
        /// </summary>
        public FittingSide SideIconForVolume => BothSideSupportVolume ? VolumeSide : FittingSide.Left;

        /// <summary>
        /// Set once in the constructor and not recomputed if the instruments change later.
        /// </summary>
        public FittingSide VolumeSide { get; private set; }

        protected IReadOnlyPair<IFittingInstrument> Instruments { get; }

        protected bool SupportVolume { get; }

        protected bool SupportTinnitus { get; }

        protected bool SupportCros { get; }

        /// <summary>
        /// True only when VolumeSide is Binaural.
        /// </summary>
        protected bool BothSideSupportVolume { get; private set; }

        /// <summary>
        /// Builds a new one-element list on each access.
        /// </summary>
        protected static IEnumerable<string> ClickIndicatorTemplateNameEnumerable
            => new List<string>
            {
                "clickEllipseTemplate"
            };

        /// <summary>
        /// True when any single side within the given side has at least one volume-control
        /// indicator whose Enabled position is true. The default checks both sides.
        /// </summary>
        public static bool DeviceHasVolumeIndicatorsEnabled(IReadOnlyPair<IFittingInstrument> instruments, FittingSide side = FittingSide.Binaural)
        {
            return DeviceHasIndicatorsEnabled(ev => ev.IsVolumeControlIndicator, instruments, side);
        }

        /// <summary>
        /// True as soon as one side has one volume-control indicator that is both enabled and
        /// styled as speech, even if other indicators on that side use other styles.
        /// </summary>
        public static bool DeviceHasAllVolumeIndicatorsAsSpeech(IReadOnlyPair<IFittingInstrument> instruments, FittingSide side = FittingSide.Binaural)
        {
            return DeviceIndicatorIsSpeech(ev => ev.IsVolumeControlIndicator, instruments, side);
        }

        public static bool DeviceHasTinnitusIndicatorsEnabled(IReadOnlyPair<IFittingInstrument> instruments, FittingSide side = FittingSide.Binaural)
        {
            return DeviceHasIndicatorsEnabled(ev => ev.IsTinnitusIndicator, instruments, side);
        }

        public static bool DeviceHasBalanceIndicatorsEnabled(IReadOnlyPair<IFittingInstrument> instruments, FittingSide side = FittingSide.Binaural)
        {
            return DeviceHasIndicatorsEnabled(ev => ev.IsBalanceIndicator, instruments, side);
        }

        /// <summary>
        /// Looks up the indicator for the event on each side from GetSingleDormerex2SideIterator
        /// and stops at the first whose Enabled position equals the requested value. A missing
        /// indicator or a null Enabled never matches, even when the request is for false.
        /// </summary>
        protected bool EitherSideHasAdjustmentSetToPosition(IndicatorEvent ev, bool position, FittingSide side = FittingSide.Binaural)
        {
            return side.GetSingleDormerex2SideIterator().Any(
                singleSide =>
                {
                    var indicator = GetIndicator(singleSide.ToFittingSide(), ev);
                    return indicator != null && indicator.Enabled?.Position == position;
                });
        }

        /// <summary>
        /// Returns the translated speech label of the first side, in iterator order, whose
        /// indicator for the event uses speech. Returns null when no side does. Later sides are not
        /// consulted once a match is found.
        /// </summary>
        protected string GetSpeechIndicatorStringIfAvailable(IndicatorEvent ev, FittingSide side = FittingSide.Binaural)
        {
            string speechStringIfAvailable = null;
            foreach (var singleSide in side.GetSingleDormerex2SideIterator())
            {
                var indicator = GetIndicator(singleSide.ToFittingSide(), ev);
                if (indicator != null && indicator.IndicatorStyle.Position == IndicatorStyle.Speech)
                {
                    speechStringIfAvailable = DeviceGuidePageViewModel.DeviceGuideTranslator
                        .GetMelverexString(
                            indicator.IndicatorStyle.PositionMap[indicator.IndicatorStyle.Position].LabelStringKey);
                    break;
                }
            }
            return speechStringIfAvailable;
        }

        private IIndicator GetIndicator(FittingSide singleSide, IndicatorEvent ev) => GetIndicator(this.Instruments, singleSide, ev);

        /// <summary>
        /// True when at least one instrument exposes a volume control scheme adjustment; the side
        /// argument is not used.
        /// </summary>
        protected bool EitherSideSupportsVolumeControlScheme()
        {
            return Instruments.Either(
                (fi, side) => GetVolumeControlSchemeAdjustment(fi) != null);
        }

        /// <summary>
        /// Yields null when the instrument, its virtual hearing aid or its indicators feature is
        /// absent.
        /// </summary>
        protected static IAdjustment<IndicatorVolumeControlScheme> GetVolumeControlSchemeAdjustment(IFittingInstrument fi)
        {
            return fi?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.VolumeControlSchemeAdjustment;
        }

        /// <summary>
        /// None gives 0, so only Left, Right or Both ever report steps. With Both, the
        /// larger count wins; for example 4 and 6 usable upward steps give 6.
        /// </summary>
        protected int GetVolumeStepsAboveHome()
        {
            if (VolumeSide == FittingSide.None)
            {
                return 0;
            }

            return VolumeSide.GetSingleSideIterator()
                    .Max(side => GetVolumeControlFeature(Instruments[side])?.NumberOfUsableStepsUpward ?? 0);
        }

        /// <summary>
        /// Mirror of GetVolumeStepsAboveHome using downward steps. A side whose volume control
        /// feature is missing counts as 0.
        /// </summary>
        protected int GetVolumeStepsBelowHome()
        {
            if (VolumeSide == FittingSide.None)
            {
                return 0;
            }

            return VolumeSide.GetSingleSideIterator()
                    .Max(side => GetVolumeControlFeature(Instruments[side])?.NumberOfUsableStepsDownward ?? 0);
        }

        /// <summary>
        /// A side whose instrument lacks an indicators feature gives null and counts as false. The
        /// result is true once one side has an enabled indicator whose type passes the filter.
        /// </summary>
        private static bool DeviceHasIndicatorsEnabled(
            Func<IndicatorEvent, bool> filterByEvent, IReadOnlyPair<IFittingInstrument> instruments,
            FittingSide side = FittingSide.Binaural)
        {
            return side.GetSingleSideIterator()
                .Any(singleSide =>
                {
                    var indicators = GetIndicatorsFilteredByEvent(instruments[singleSide], filterByEvent);
                    if (indicators == null)
                    {
                        return false;
                    }
                    return indicators.Any(i => i.Enabled?.Position == true);
                });
        }

        /// <summary>
        /// Same walk as DeviceHasIndicatorsEnabled, but an indicator counts only if it is enabled
        /// and its style is speech.
        /// </summary>
        private static bool DeviceIndicatorIsSpeech(
            Func<IndicatorEvent, bool> filterByEvent, IReadOnlyPair<IFittingInstrument> instruments,
            FittingSide side = FittingSide.Binaural)
        {
            return side.GetSingleSideIterator()
                .Any(singleSide =>
                {
                    var indicators = GetIndicatorsFilteredByEvent(instruments[singleSide], filterByEvent);
                    if (indicators == null)
                    {
                        return false;
                    }
                    return indicators.Any(i => i.Enabled?.Position == true && i.IndicatorStyle?.Position == IndicatorStyle.Speech);
                });
        }

        /// <summary>
        /// The != true test covers both a missing feature, where the null-conditional yields null,
        /// and an event that is absent from the dictionary.
        /// </summary>
        private static IIndicator GetIndicator(IReadOnlyPair<IFittingInstrument> instruments, FittingSide singleSide, IndicatorEvent ev)
        {
            IIndicator indicator = null;
            var indicators = instruments[singleSide]?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>();
            if (indicators?.Indicators.TryGetValue(ev, out indicator) != true)
            {
                return null;
            }

            return indicator;
        }

        /// <summary>
        /// Gives GetTrueSide a per-instrument test that is true when any volume-control indicator
        /// is enabled. A null instrument or feature makes the test false rather than throwing.
        /// </summary>
        private void SetVolumeSidePropertiesAndFields()
        {
            VolumeSide = Instruments.GetTrueSide(inst => GetIndicatorsFilteredByEvent(inst, ev => ev.IsVolumeControlIndicator)
                        ?.Any(i =>
                        {
                            return i?.Enabled?.Position == true;
                        }) == true);

            BothSideSupportVolume = VolumeSide == FittingSide.Binaural;
        }

        private static IVolumeControlFeature GetVolumeControlFeature(IFittingInstrument fi)
        {
            return fi?.VirtualHearingAid?.GetComponent<IVolumeControlFeature>();
        }

        /// <summary>
        /// ToList takes a snapshot on each call. The result is null, not empty, when the feature
        /// chain is broken, so callers check for null.
        /// </summary>
        private static IEnumerable<IIndicator> GetIndicatorsFilteredByEvent(IFittingInstrument fi, Func<IndicatorEvent, bool> filterByEvent)
        {
            return fi?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.Indicators.Values.Where(i => filterByEvent.Invoke(i.IndicatorType)).ToList();
        }
    }
}

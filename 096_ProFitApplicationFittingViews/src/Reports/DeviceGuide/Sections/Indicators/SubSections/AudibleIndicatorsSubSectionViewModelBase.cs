#region

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

#endregion

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections;

/// <summary>
/// "Base" view-model for an "Audible Indicators" sub-section on this device guide (FPM) report.
/// </summary>
public abstract class AudibleIndicatorsSubSectionViewModelBase : PropertyChangedViewModel
{
    protected const string ClickTextStyleName = "clickTextStyle";
    protected const string IndicatorTemplateName = "solidToneTemplate";

    /// <summary>
    /// Caches the instruments and support flags, then resolves the volume side before any property
    /// can be read, because SideIconForVolume and the tone rows both depend on VolumeSide.
    /// </summary>
    protected AudibleIndicatorsSubSectionViewModelBase(IReadOnlyPair<IFittingInstrument> instruments,
                                                       bool supportVolume, bool supportTinnitus, bool supportCros)
    {
        Instruments = instruments;
        SupportVolume = supportVolume;
        SupportTinnitus = supportTinnitus;
        SupportCros = supportCros;
        // This must run after Instruments is assigned, since it reads the instruments' volume
        // control indicators.
        SetVolumeSidePropertiesAndFields();

        // A couple of shared/common properties
        OnPropertyChanged(nameof(IndicatorSoundsItems));
    }

    #region Shared/common view-model properties

    public abstract bool ShouldShowTinnitusIndicatorEnabledState { get; }

    public bool HasClicks => true;

    public abstract bool ShouldShowBalanceIndicatorEnabledState { get; }

    public virtual bool ShouldShowVolumeIndicatorEnabledState => SupportVolume;

    public abstract IEnumerable<IndicatorSoundsItem> IndicatorSoundsItems { get; }

    public bool HasDisclaimer => HasClicks;

    public abstract string Disclaimer { get; }

    /// <summary>
    /// When only one side has volume indicators enabled, the icon falls back to Left rather than
    /// that side, so the icon and VolumeSide can differ.
    /// </summary>
    public FittingSide SideIconForVolume => BothSideSupportVolume ? VolumeSide : FittingSide.Left;

    /// <summary>
    /// This is Both only when both instruments have at least one enabled volume control indicator.
    /// Otherwise it is whatever GetTrueSide returns for a single qualifying side or for none.
    /// </summary>
    public FittingSide VolumeSide { get; private set; }

    #endregion

    #region Shared/common helper properties

    /// <summary>
    /// A new list is built on every read, so callers can change the result without affecting later
    /// reads.
    /// </summary>
    protected static IEnumerable<string> ClickIndicatorTemplateNameEnumerable => new List<string>
    {
        "clickEllipseTemplate",
    };

    protected IReadOnlyPair<IFittingInstrument> Instruments { get; }
    protected bool SupportVolume { get; }
    protected bool SupportTinnitus { get; }
    protected bool SupportCros { get; }
    protected bool BothSideSupportVolume { get; private set; }

    #endregion

    #region Functions which provide more specific information about the instruments associated with this object

    /// <summary>
    /// Retrieves the volume control indicator events from the instrument pair that are enabled
    /// and (optionally) restricted to a specific side.  If either the left *OR* right side has
    /// any such events enabled, then this function evaluates to `true`.
    /// </summary>
    public static bool DeviceHasVolumeIndicatorsEnabled(IReadOnlyPair<IFittingInstrument> instruments,
                                                       FittingSide side = FittingSide.Binaural)
    {
        return DeviceHasIndicatorsEnabled(ev => ev.IsVolumeControlIndicator, instruments, side);
    }

    /// <summary>
    /// Returns true if any side has a volume indicator that is both enabled and set to speech.
    /// Despite the name, this does not require all of them to be speech.
    /// </summary>
    public static bool DeviceHasAllVolumeIndicatorsAsSpeech(IReadOnlyPair<IFittingInstrument> instruments,
                                                            FittingSide side = FittingSide.Binaural)
    {
        return DeviceIndicatorIsSpeech(ev => ev.IsVolumeControlIndicator, instruments, side);
    }

    public static bool DeviceHasTinnitusIndicatorsEnabled(IReadOnlyPair<IFittingInstrument> instruments,
                                                          FittingSide side = FittingSide.Binaural)
    {
        return DeviceHasIndicatorsEnabled(ev => ev.IsTinnitusIndicator, instruments, side);
    }

    public static bool DeviceHasBalanceIndicatorsEnabled(IReadOnlyPair<IFittingInstrument> instruments,
                                                         FittingSide side = FittingSide.Binaural)
    {
        return DeviceHasIndicatorsEnabled(ev => ev.IsBalanceIndicator, instruments, side);
    }

    #endregion

    /// <summary>
    /// Assists subclasses which consume the hearing instruments to understand whether
    /// either side (optionally restricted to <paramref name="side"/>) has the audible
    /// indicator <paramref name="ev"/> enabled state set to <paramref name="position"/>.
    /// </summary>
    protected bool EitherSideHasAdjustmentSetToPosition(IndicatorEvent ev, bool position,
                                                        FittingSide side = FittingSide.Binaural)
    {
        // Any() stops at the first side that matches. A missing instrument, feature or indicator
        // counts as no match, so an empty side never makes this true.
        return side.GetSingleDormerex2SideIterator().Any(singleSide =>
        {
            var i = GetIndicator(singleSide.ToFittingSide(), ev);
            // A null Enabled gives a null position, which equals neither true nor false, so an
            // unknown state matches no requested position.
            return i?.Enabled?.Position == position;
        });
    }

    /// <summary>
    /// A very specific helper that will retrieve the corresponding label string
    /// from an indicator on the hearing instrument pair if the indicator's configuration indicates it's
    /// using <see cref="IndicatorStyle.Speech"/> (as opposed to a "tone").
    /// <para/>
    /// The first non-<c>null</c> qualifying result from the left or right side is returned.  If none indicator
    /// qualifies as a speech indicator, function will return <c>null</c>.
    /// </summary>
    protected string GetSpeechIndicatorStringIfAvailable(IndicatorEvent ev, FittingSide side = FittingSide.Binaural)
    {
        string result = null;

        foreach (var singleSide in side.GetSingleDormerex2SideIterator())
        {
            var indicator = GetIndicator(singleSide.ToFittingSide(), ev);
            // Left is checked before right, so when both sides use speech the left side's label
            // wins.
            if (indicator != null && indicator.IndicatorStyle.Position == IndicatorStyle.Speech)
            {
                // This assumes PositionMap has an entry for the current Speech position; a missing
                // key would throw rather than return null.
                result = DeviceGuideTranslator.GetMelverexString(indicator.IndicatorStyle.PositionMap[indicator.IndicatorStyle.Position].LabelStringKey);
                break;
            }
        }

        return result;
    }

    private IIndicator GetIndicator(FittingSide singleSide, IndicatorEvent ev)
    {
        return GetIndicator(Instruments, singleSide, ev);
    }

    #region Shared/common helper methods

    private static bool DeviceHasIndicatorsEnabled(Func<IndicatorEvent, bool> filterByEvent,
                                                   IReadOnlyPair<IFittingInstrument> instruments,
                                                   FittingSide side = FittingSide.Binaural)
    {
        // This iterator is indexed straight into the pair, while the instance helpers go through
        // the PRINOZO iterator and ToFittingSide.
        return side.GetSingleSideIterator().Any(singleSide =>
        {
            var indicators = GetIndicatorsFilteredByEvent(instruments[singleSide], filterByEvent);
            // The comparison with true turns a null list, from a missing instrument or hearing
            // aid, into false instead of throwing.
            return indicators?.Any(i => i.Enabled?.Position ?? false) == true;
        });
    }

    private static bool DeviceIndicatorIsSpeech(Func<IndicatorEvent, bool> filterByEvent,
                                                IReadOnlyPair<IFittingInstrument> instruments,
                                                FittingSide side = FittingSide.Binaural)
    {
        return side.GetSingleSideIterator().Any(singleSide =>
        {
            var indicators = GetIndicatorsFilteredByEvent(instruments[singleSide], filterByEvent);
            return indicators?.Any(i => (i.Enabled?.Position ?? false) &&
                                        i.IndicatorStyle?.Position == IndicatorStyle.Speech) == true;
        });
    }

    private static IIndicator GetIndicator(IReadOnlyPair<IFittingInstrument> instruments,
                                           FittingSide singleSide, IndicatorEvent ev)
    {
        // The chain short-circuits to null for a missing instrument, hearing aid or feature. The
        // comparison with true then yields null, not an exception.
        return instruments[singleSide]?.VirtualHearingAid?
            .GetComponent<IIndicatorsFeature>()?
            .Indicators.TryGetValue(ev, out var indicator) == true
            ? indicator
            : null;
    }

    private void SetVolumeSidePropertiesAndFields()
    {
        // Each instrument votes on whether it has any enabled volume indicator, and GetTrueSide
        // maps those votes to a side.
        VolumeSide = Instruments.GetTrueSide(inst =>
        {
            var indicators = GetIndicatorsFilteredByEvent(inst, ev => ev.IsVolumeControlIndicator);
            return indicators?.Any(i => i?.Enabled?.Position ?? false) == true;
        });
        BothSideSupportVolume = VolumeSide == FittingSide.Binaural;
    }

    private static IVolumeControlFeature GetVolumeControlFeature(IFittingInstrument fi)
    {
        return fi?.VirtualHearingAid?.GetComponent<IVolumeControlFeature>();
    }

    private static List<IIndicator> GetIndicatorsFilteredByEvent(IFittingInstrument fi,
                                                                 Func<IndicatorEvent, bool> filterByEvent)
    {
        // As in GetIndicator, an instrument without an indicators feature yields null here.
        return fi?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.Indicators.Values
            .Where(i => filterByEvent.Invoke(i.IndicatorType))
            .ToList();
    }

    #endregion
}

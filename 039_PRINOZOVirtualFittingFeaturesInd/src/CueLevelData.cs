/*
 * Holds cue tone parameter value providers for indicator events. It also holds pre- and post-cue
 * frequency lists with an index for each, and a map of change tones keyed by preset memory index.
 * SetCueLevelTonePvps and GetCueLevelTonePvps route an IndicatorEvent to one of fifteen nullable
 * properties by matching the event's string form against IndicatorEvent member names. Both methods
 * use the same fifteen names mapped to the same properties, so a list stored under an event is
 * read back under that event. Events outside those fifteen are ignored on set and give null on
 * get.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

public class CueLevelData
{
    /// <summary>
    /// Each nullable list is null until SetCueLevelTonePvps or its own setter assigns it, so a null
    /// read can mean the list was never supplied.
    /// </summary>
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? LowBatteryCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? TransmitterLowBatteryCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? MuteCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? TransmitterMuteCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? PowerOffCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? TransmitterPowerOffCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? AlertSentCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? AlertReceivedCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? AlertCanceledCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? AlertFailureCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? VcMaximumCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? VcMinimumCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? VcProgrammedCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? VcIncreaseCueTonePvps { get; set; }
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>? VcDecreaseCueTonePvps { get; set; }
    public IReadOnlyList<double>? PreCueFrequencies { get; set; }
    /// <summary>
    /// Defaults to 0 and is stored as given; this class does not relate it to PreCueFrequencies or
    /// check its range.
    /// </summary>
    public int PreCueToneIndex { get; set; }
    public IReadOnlyList<double>? PostCueFrequencies { get; set; }
    /// <summary>
    /// Defaults to 0 and is stored as given; this class does not relate it to PostCueFrequencies or
    /// check its range.
    /// </summary>
    public int PostCueToneIndex { get; set; }

    /// <summary>
    /// A dictionary of preset memory indexes and their relative tone pvps.
    /// </summary>
    public Dictionary<int, IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>> PerPresetMemoryChangeTonePvps { get; } = new();

    /// <summary>
    /// Replaces any earlier list for the matched event; a later call for the same event overwrites
    /// it.
    /// </summary>
    public void SetCueLevelTonePvps(IndicatorEvent indicatorEvent, IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>> cueTonePvps)
    {
        // The event is cast to string and compared with nameof values, which are the bare member
        // names such as "LowBattery". An event whose string form matches none of the cases falls
        // through without storing anything.
        switch ((string)indicatorEvent)
        {
            case nameof(IndicatorEvent.LowBattery):
                LowBatteryCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.PrivateTransmitterLowBattery):
                TransmitterLowBatteryCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.Mute):
                MuteCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.PrivateTransmitterMute):
                TransmitterMuteCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.PowerOff):
                PowerOffCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.PrivateTransmitterPowerOff):
                TransmitterPowerOffCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.EmergencyManagementAlertSent):
                AlertSentCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.EmergencyManagementAlertReceived):
                AlertReceivedCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.EmergencyManagementAlertCanceled):
                AlertCanceledCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.EmergencyManagementCommunicationFailure):
                AlertFailureCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.VCMax):
                VcMaximumCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.VCMin):
                VcMinimumCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.VCProgrammed):
                VcProgrammedCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.VCIncrease):
                VcIncreaseCueTonePvps = cueTonePvps;
                break;
            case nameof(IndicatorEvent.VCDecrease):
                VcDecreaseCueTonePvps = cueTonePvps;
                break;
        }
    }

    /// <summary>
    /// Mirror of SetCueLevelTonePvps with the same fifteen names. Any other event reaches the
    /// discard arm and returns null, which callers cannot tell apart from a listed event whose list
    /// was never set.
    /// </summary>
    public IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>?
        GetCueLevelTonePvps(IndicatorEvent indicatorEvent) => (string)indicatorEvent switch
        {
            nameof(IndicatorEvent.LowBattery) => LowBatteryCueTonePvps,
            nameof(IndicatorEvent.PrivateTransmitterLowBattery) => TransmitterLowBatteryCueTonePvps,
            nameof(IndicatorEvent.Mute) => MuteCueTonePvps,
            nameof(IndicatorEvent.PrivateTransmitterMute) => TransmitterMuteCueTonePvps,
            nameof(IndicatorEvent.PowerOff) => PowerOffCueTonePvps,
            nameof(IndicatorEvent.PrivateTransmitterPowerOff) => TransmitterPowerOffCueTonePvps,
            nameof(IndicatorEvent.EmergencyManagementAlertSent) => AlertSentCueTonePvps,
            nameof(IndicatorEvent.EmergencyManagementAlertReceived) => AlertReceivedCueTonePvps,
            nameof(IndicatorEvent.EmergencyManagementAlertCanceled) => AlertCanceledCueTonePvps,
            nameof(IndicatorEvent.EmergencyManagementCommunicationFailure) => AlertFailureCueTonePvps,
            nameof(IndicatorEvent.VCMax) => VcMaximumCueTonePvps,
            nameof(IndicatorEvent.VCMin) => VcMinimumCueTonePvps,
            nameof(IndicatorEvent.VCProgrammed) => VcProgrammedCueTonePvps,
            nameof(IndicatorEvent.VCIncrease) => VcIncreaseCueTonePvps,
            nameof(IndicatorEvent.VCDecrease) => VcDecreaseCueTonePvps,
            _ => null
        };
}

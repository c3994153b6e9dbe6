using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;

/// <summary>
/// This migration strategy for Variegated TaRTs (multi-tone parametersq) seeks to balance the advantage of passthrough of tone parameter configurations, 
/// where possible - particularly when we aren't dealing with enable/disable settings - with a fixed penalty, which is a severe hit to download speed,
/// that we pay whenever we do trivial passthrough of new multi-tones from old data to a new firmware image. Specifically, where the multi-tone parameters
/// are content (probably enable/disable), if the same values are used in the same elements, we can pass that content through. Where they aren't, it
/// needs to be converted back to the native representation. Outside that, we don't pass multi-tones through, because it's dirty to have things out of
/// place in the target firmware to the point where it might be pruned and pushed to a future target firmware update.
/// </summary>
public interface IMultiToneParameterMigration
{
    /// <summary>
    /// Returns the multi-tone values for the target image. Where the source and target
    /// configurations match element for element, the source multi-tones pass through. Otherwise the
    /// target ship settings are used or the values are converted back to native form, and only
    /// entries selected by the preservation set are considered. A null provider override means the
    /// default frequency and level provider is used.
    /// </summary>
    DigitalInstrumentValues GetMigratedTargetImageMultiTones(DigitalInstrumentValues sourceValues,
        DigitalInstrumentValues targetShipSettings, ILogicalEntityPreservationSet preservationset,
        IFrequencyAndLevelParameterProvider? frequencyAndLevelParameterProviderOverride = null);

    /// <summary>
    /// Takes a collection of native <see cref="DigitalInstrumentValues"/>, translates them to multi-tones, writes the translated 
    /// multi-tones, and returns a tuple of (a) native digital instrument values converted to
    /// multi-tones, but *marked* with all sourceValuesParametersIdentifiers as FOR DATA ONLY, and (b) the
    /// collection of parameter identifiers that *don't have multitone representations in the first place, so we couldn't translate them,
    /// and that aren't data-only, so it is definitely the caller's responsibility to treat them appropriately.
    /// </summary>
    (DigitalInstrumentValues, IReadOnlyCollection<ParameterIdentifier>)
        GetNativeDigitalInstrumentValuesFromMultiTones(DigitalInstrumentValues values,
            IFrequencyAndLevelParameterProvider? frequencyAndLevelParameterProviderOverride = null);

    /// <summary>
    /// Takes native <see cref="DigitalInstrumentValues" />, converts to multi-tones, and returns them with all of
    /// the native source values parameters marked as <c>IsMarkedDataOnly</c>,
    /// so that we can pass through values untouched, if configuration is identical.
    /// </summary>
    DigitalInstrumentValues CreateMultiTonesFromNativeDigitalInstrumentValues(DigitalInstrumentValues nativeInstrumentValues,
        IFrequencyAndLevelParameterProvider? frequencyAndLevelParameterProviderOverride = null);
}

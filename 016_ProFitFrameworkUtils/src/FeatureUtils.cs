/*
 * Extension methods on a virtual hearing aid that answer capability questions. Each one checks one
 * of three things: whether a feature component is present through GetComponent, whether a preset
 * property is non-null, or whether a connectivity flag or configuration value is set. All but
 * HasVisibleAutoStreamingMemory accept null. For null, each of those returns false except
 * SupportsSingleMicNoiseReduction, which negates SupportsMNR. IsCrosDevice builds on SupportsCros.
 */
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.RemoteProgramming;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Framework.Utils;

public static class FeatureUtils
{
    public static bool SupportsEar2EarPhoneStreaming(this IVirtualHearingAid? vha)
    {
        // Looks at the preset at index 1. The result is true as soon as its streaming mode is
        // non-null, whatever that mode is.
        return vha?.GetComponent<IAudioInputFeature>()?.FeaturePresets[1]?.Ear2EarPhoneStreamingMode != null;
    }

    public static bool IsBluetoothToMobileDevice([NotNullWhen(true)] this IVirtualHearingAid? vha)
    {
        // Comparing with true turns a null hearing aid into false. NotNullWhen(true) lets callers
        // use vha without a null check after a true result.
        return vha?.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.ClassicA2DP) == true;
    }

    public static bool HasVisibleAutoStreamingMemory(this IVirtualHearingAid vha)
    {
        // Needs a non-null hearing aid. The result is true with at least one auto streaming
        // preset.
        return vha.PresetConfiguration.AutoStreamingPresets.Count > 0;
    }

    public static bool SupportsMNR(this IVirtualHearingAid? vha)
    {
        // Reads the preset at index 0. A null at any step of the chain yields false.
        return vha?
            .GetComponent<IAdvancedEnvironmentClassificationFeature>()?
            .FeaturePresets[0]?
            .SupportsMonauralNoiseReduction ?? false;
    }

    public static bool SupportsSingleMicNoiseReduction(this IVirtualHearingAid? vha)
    {
        // Because this is a plain negation, it is true for a null hearing aid or when the
        // classification component is missing.
        return !SupportsMNR(vha);
    }

    public static bool SupportsCloudFeatures(this IVirtualHearingAid? vha)
    {
        // True whenever the cloud programming value is present, even if that value says disabled.
        return vha?.GetComponent<IRemoteProgrammingFeature>()?.IsCloudProgrammingEnabled != null;
    }

    public static bool SupportsE2ECommunication([NotNullWhen(true)] this IVirtualHearingAid? vha)
    {
        return vha?.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.CommunicationE2E) == true;
    }

    public static bool SupportsSlotBasedBluetoothStreamingAccessories(this IVirtualHearingAid? vha)
    {
        return vha?.GetComponent<IAccessoriesFeature>()?.BleAccessories is not null;
    }

    public static bool SupportsLEAudioAccessories(this IVirtualHearingAid? vha)
    {
        return vha?.GetComponent<IAccessoriesLEAudioFeature>() is not null;
    }

    public static bool SupportsDedicatedMusic(this IVirtualHearingAid? vha)
    {
        return vha?.GetComponent<IMusicFeature>() is not null;
    }

    public static bool IsCrosDevice(this IVirtualHearingAid? vha)
    {
        // SupportsCros returns false for null first, so the second access to vha only runs on a
        // non-null instance. The aid must be both eligible and have a type other than None.
        return SupportsCros(vha) && vha.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.None;
    }

    public static bool SupportsCros(this IVirtualHearingAid? vha)
    {
        if (vha is null)
            return false;
        return vha.HearingAidConfiguration.IsEligibleForCros;
    }
}

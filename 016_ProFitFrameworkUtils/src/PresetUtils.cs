/*
 * Provides extension helpers that read a virtual hearing aid's preset configuration and feature
 * components. The helpers answer three kinds of question: which preset indices are visible, base
 * or editable, either for one instrument or merged across two; what kind a single preset is
 * (custom, fitting, auto-streaming, enabled, dedicated music, linked); and what localized label an
 * environment gets. A missing instrument usually gives an empty list, false or null, but some
 * helpers dereference it directly. Labels are resolved in stages:
 * GetLocalizedCurrentEnvironmentName reads the preset's environment, GetLocalizedName handles
 * special cases, and GetLocalizedAndNormalizedEnvironmentPosition looks up the adjustment's label
 * key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.Features.AudioInput;

namespace ProFit.Framework.Utils
{
    public static class PresetUtils
    {
        /// <summary>
        /// A null instrument gives a new empty list. PresetConfiguration itself is not
        /// null-checked, so a non-null instrument must carry one.
        /// </summary>
        public static IEnumerable<int> GetProductIndicesForInstrument(this IVirtualHearingAid? vha) => vha?.PresetConfiguration.ProductPresets ?? new List<int>();
        /// <summary>
        /// Merges the fitting presets of up to two instruments, keeping the first instrument's
        /// order. Example: vha1 {0,1,2} and vha2 {1,3} give {0,1,2,3}. With vha2 null, vha1's list
        /// is returned as-is, so any repeats inside it survive.
        /// </summary>
        public static IEnumerable<int> GetVisiblePresetIndicesForAllInstruments(this IVirtualHearingAid? vha1, IVirtualHearingAid? vha2)
        {
            var visiblePresets = new List<int>();

            if (vha1 != null)
            {
                visiblePresets.AddRange(vha1.PresetConfiguration.FittingPresets);
            }

            if (vha2 != null)
            {
                // Union removes duplicates from both sides, including repeats already in the first
                // list.
                visiblePresets = visiblePresets.Union(vha2.PresetConfiguration.FittingPresets).ToList();
            }

            return visiblePresets;
        }

        public static IEnumerable<int> GetVisiblePresetIndicesForInstrument(this IVirtualHearingAid vha)
            => vha.PresetConfiguration.FittingPresets;

        /// <summary>
        /// Linear search over the fitting presets; throws if vha is null.
        /// </summary>
        public static bool ContainsVisiblePresetIndex(this IVirtualHearingAid vha, int index)
            => GetVisiblePresetIndicesForInstrument(vha).Any(mem => mem == index);

        /// <summary>
        /// Base presets are fitting presets minus auto-streaming presets, per instrument, then
        /// merged. Example: vha1 fitting {0,1,2} with auto {2} gives {0,1}; vha2 fitting {0,3} with
        /// no auto gives the result {0,1,3}. Except also removes repeats.
        /// </summary>
        public static IEnumerable<int> GetBasePresetIndicesForAllInstruments(this IVirtualHearingAid? vha1, IVirtualHearingAid? vha2)
        {
            var basePresets = new List<int>();

            if (vha1 != null)
            {
                basePresets.AddRange(vha1.PresetConfiguration.FittingPresets.Except(vha1.PresetConfiguration.AutoStreamingPresets));
            }

            if (vha2 != null)
            {
                basePresets = basePresets.Union(vha2.PresetConfiguration.FittingPresets.Except(vha2.PresetConfiguration.AutoStreamingPresets)).ToList();
            }

            return basePresets;
        }

        /// <summary>
        /// Extends bool, so a call reads flag.GetAllEditablePresets(vha). With cloud support, the
        /// result is a lazy Union over a snapshot of the fitting presets plus the live mobile
        /// presets, evaluated when enumerated. Without it, a list that may hold repeats is
        /// returned.
        /// </summary>
        public static IEnumerable<int> GetAllEditablePresets(this bool cloudSupportEnabled, IVirtualHearingAid vha)
        {
            var editablePresets = vha.PresetConfiguration.FittingPresets.ToList();
            if (cloudSupportEnabled)
            {
                return editablePresets.Union(vha.PresetConfiguration.MobilePresets);
            }
            else
            {
                return editablePresets;
            }
        }

        /// <summary>
        /// Each instrument uses its own cloud flag, so one side can include mobile presets while
        /// the other does not.
        /// </summary>
        public static IEnumerable<int> GetAllEditablePresetsForAllInstruments(bool cloudSupportEnabled1, IVirtualHearingAid? vha1, bool cloudSupportEnabled2, IVirtualHearingAid? vha2)
        {
            var editablePresets = new List<int>();

            if (vha1 != null)
            {
                editablePresets.AddRange(GetAllEditablePresets(cloudSupportEnabled1, vha1));
            }

            if (vha2 != null)
            {
                editablePresets = editablePresets.Union(GetAllEditablePresets(cloudSupportEnabled2, vha2)).ToList();
            }

            return editablePresets;
        }

        /// <summary>
        /// Passing null as the second instrument reduces the merge to this instrument's fitting
        /// presets minus its auto-streaming presets. A null vha yields an empty list.
        /// </summary>
        public static IEnumerable<int> GetBaseMemoryIndicesForInstrument(IVirtualHearingAid vha)
        {
            return PresetUtils.GetBasePresetIndicesForAllInstruments(vha, null);
        }

        /// <summary>
        /// False when the instrument or the feature is absent, or when the index is not among
        /// PresetIndexes. The membership test runs before the indexer, so a missing preset is never
        /// looked up.
        /// </summary>
        public static bool IsPresetEnabled(this IVirtualHearingAid? vha, int presetIndex)
        {
            var presetEnabled = vha?.GetComponent<IPresetEnabledFeature>();
            return (presetEnabled != null) &&
                   presetEnabled.FeaturePresets.PresetIndexes.Contains(presetIndex) &&
                   presetEnabled.FeaturePresets[presetIndex].IsPresetEnabled.Position;
        }

        /// <summary>
        /// Custom presets here are exactly the mobile presets of the configuration.
        /// </summary>
        public static bool IsCustomPreset(this IVirtualHearingAid? vha, int presetIndex)
        {
            if (vha == null)
            {
                return false;
            }
            return vha.PresetConfiguration.MobilePresets.Contains(presetIndex);
        }

        /// <summary>
        /// A null at any step, or an Enabled value of false, gives false.
        /// </summary>
        public static bool IsCustomPresetInRotation(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<IPresetEnabledFeature>()?.IsCustomPresetInRotation?.Enabled == true;
        }

        /// <summary>
        /// Null instrument gives false rather than throwing.
        /// </summary>
        public static bool IsFittingPreset(this IVirtualHearingAid? vha, int presetIndex)
        {
            if (vha == null)
            {
                return false;
            }
            return vha.PresetConfiguration.FittingPresets.Contains(presetIndex);
        }

        /// <summary>
        /// Returns null for a null instrument even though the parameter is declared non-nullable.
        /// The helpers below rely on this null.
        /// </summary>
        public static IEnvironmentsFeature? GetEnvironmentsFeature(this IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }
            return vha.GetComponent<IEnvironmentsFeature>();
        }

        /// <summary>
        /// Only a null instrument or a missing feature yields null. The FeaturePresets indexer
        /// itself is not guarded against an unknown index.
        /// </summary>
        public static IEnvironmentsFeaturePreset? GetEnvironmentsFeaturePreset(IVirtualHearingAid vha, int presetIndex)
        {
            return GetEnvironmentsFeature(vha)?.FeaturePresets[presetIndex];
        }

        public static IAdjustment<EnvironmentName>? GetEnvironmentsAdjustment(this IVirtualHearingAid vha, int presetIndex)
        {
            return GetEnvironmentsFeaturePreset(vha, presetIndex)?.Environment;
        }

        /// <summary>
        /// Guarded against null like the other classifiers even though the parameter is
        /// non-nullable.
        /// </summary>
        public static bool IsAutoStreamingPreset(this IVirtualHearingAid vha, int index)
        {
            if (vha == null)
            {
                return false;
            }
            return vha.PresetConfiguration.AutoStreamingPresets.Contains(index);
        }

        /// <summary>
        /// The null-forgiving operator only silences the annotation. A null vha still reaches
        /// GetEnvironmentsFeature, which returns null, so the result is null.
        /// </summary>
        public static EnvironmentName? GetPresetEnvironment(this IVirtualHearingAid? vha, int presetIndex)
        {
            return GetEnvironmentsFeaturePreset(vha!, presetIndex)?.Environment?.Position;
        }

        /// <summary>
        /// Input sources that map to no preset index are never dedicated music presets.
        /// </summary>
        public static bool IsDedicatedMusicPreset(this IVirtualHearingAid vha, MecoModelInputSource inputSource)
        {
            int? optPresetIndex = inputSource.ToOptionalPresetIndex();
            return optPresetIndex.HasValue && IsDedicatedMusicPreset(vha, optPresetIndex.Value);
        }

        /// <summary>
        /// A null instrument or absent MECO feature gives false through the null checks. Any
        /// exception from the preset lookup is swallowed, written to debug output, and also
        /// reported as false.
        /// </summary>
        public static bool IsDedicatedMusicPreset(this IVirtualHearingAid vha, int presetIndex)

        {
            try
            {
                return vha?.GetComponent<IMecoFeature>()?.FeaturePresets[presetIndex].GetIsDedicatedMusicEnabled() ?? false;
            }
            catch
            {
                Debug.WriteLine("ERROR: Should not have Environment Preset with no MECO preset");
                return false;
            }
        }

        /// <summary>
        /// Delegates to the environments feature's own lookup. The feature is passed along without
        /// a null check.
        /// </summary>
        public static int GetStarNormalPresetIndex(this IVirtualHearingAid vha) => GetEnvironmentsFeature(vha).GetStarNormalPresetIndex();

        public static int GetNormalPresetsCount(IVirtualHearingAid vha)
        {
            // Counts presets whose environment position is Normal, giving 0 when the instrument,
            // feature or preset collection is null.
            return GetEnvironmentsFeature(vha)?.FeaturePresets?.Count(x => x.Environment.Position == EnvironmentName.Normal) ?? 0;
        }

        /// <summary>
        /// Gives each of the 41 listed environment names a distinct rank from 0 to 40, so ordering
        /// by value reproduces the listed sequence. A name not listed has no entry, and the indexer
        /// throws on it.
        /// </summary>
        public static Dictionary<EnvironmentName, int> OrderedEnvironmentNames { get; } = new Dictionary<EnvironmentName, int>
        {
            { EnvironmentName.Normal,                                 0 },
            { EnvironmentName.SmallGroup,                             1 },
            { EnvironmentName.Crowd,                                  2 },
            { EnvironmentName.Restaurant,                             3 },
            { EnvironmentName.Traffic,                                4 },
            { EnvironmentName.Tinnitus,                               5 },
            { EnvironmentName.Theatre,                                6 },
            { EnvironmentName.Music,                                  7 },
            { EnvironmentName.MusicClassical,                         8 },
            { EnvironmentName.MusicJazz,                              9 },
            { EnvironmentName.MusicCountry,                          10 },
            { EnvironmentName.MusicRock,                             11 },
            { EnvironmentName.PediatricNoise,                        12 },
            { EnvironmentName.Television,                            13 },
            { EnvironmentName.AutomaticWirelessOff,                  14 },
            { EnvironmentName.Outdoors,                              15 },
            { EnvironmentName.Mute,                                  16 },
            { EnvironmentName.Streaming,                             17 },
            { EnvironmentName.Telephone,                             18 },
            { EnvironmentName.AutomaticTelephone,                    19 },
            { EnvironmentName.Telecoil,                              20 },
            { EnvironmentName.AutomaticTelecoil,                     21 },
            { EnvironmentName.DirectAudioInput,                      22 },
            { EnvironmentName.NormalOffset0db,                       23 },
            { EnvironmentName.NormalOffsetMinus6db,                  24 },
            { EnvironmentName.NormalOffsetMinus10db,                 25 },
            { EnvironmentName.NormalOffsetMinus16db,                 26 },
            { EnvironmentName.NormalOffsetMinus40db,                 27 },
            { EnvironmentName.ReceiveStreamingFromAcoustic,          28 },
            { EnvironmentName.ReceiveStreamingFromAcousticMicOn0dB,  29 },
            { EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus3dB, 30 },
            { EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus6dB, 31 },
            { EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus9dB, 32 },
            { EnvironmentName.ReceiveStreamingFromNonAcoustic,       33 },
            { EnvironmentName.ReceiveStreamingFromNonAcousticMicOn0dB, 34 },
            { EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus3dB, 35 },
            { EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus6dB, 36 },
            { EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus9dB, 37 },
            { EnvironmentName.TelecoilLoop,                          38 },
            { EnvironmentName.Disabled,                              39 },
            { EnvironmentName.PatientConfigured,                     40 },
        };

        /// <summary>
        /// No null guards: a missing audio input feature causes a NullReferenceException.
        /// </summary>
        public static IAudioInputFeaturePreset GetAudioInputFeaturePreset(IVirtualHearingAid vha, int presetIndex)
        {
            return vha.GetComponent<IAudioInputFeature>().FeaturePresets[presetIndex];
        }

        /// <summary>
        /// Null at any step (instrument, feature or preset) yields null instead of throwing.
        /// </summary>
        public static IAdjustment<bool>? GetIsPresetLinkedAdjustment(this IVirtualHearingAid? vha, int presetIndex)
        {
            return vha?.GetComponent<IPresetLinkingFeature>()?.FeaturePresets[presetIndex]?.IsPresetLinked;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when there is no instrument or linking feature.
        /// </summary>
        public static IEnumerable<int>? GetLinkedPresetIndexes(this IVirtualHearingAid? vha)
        {
            return vha?.GetComponent<IPresetLinkingFeature>()?.GetLinkedPresetIndexes();
        }

        /// <summary>
        /// Reads the adjustment's Position, so only an active true setting counts.
        /// </summary>
        public static bool IsOneWayPresetLinkingActive(this IVirtualHearingAid? vha)
        {
            return vha?.GetComponent<IPresetLinkingFeature>()?.IsOneWayPresetLinkingActive.Position == true;
        }

        /// <summary>
        /// Tests Enabled on the IsPresetLinked adjustment, not its Position, so a preset can be
        /// linkable without currently being linked.
        /// </summary>
        public static bool IsPresetLinkable(IVirtualHearingAid virtualHearingAid, int preset)
        {
            return GetIsPresetLinkedAdjustment(virtualHearingAid, preset)?.Enabled == true;
        }

        /// <summary>
        /// A null at any step, or a false flag, gives false.
        /// </summary>
        public static bool HasAtLeastTwoLinkedPresets(IVirtualHearingAid? vha)
        {
            return vha?.GetComponent<IPresetLinkingFeature>()?.HasAtLeastTwoLinkedPresets == true;
        }

        /// <summary>
        /// A two-argument call binds here rather than to the overload with a defaulted parameter.
        /// Sender-side streaming is true only when the preset's ear-to-ear phone streaming mode is
        /// Transmitter; a null mode counts as false.
        /// </summary>
        public static string GetLocalizedCurrentEnvironmentName(this IVirtualHearingAid vha, int presetIndex)
        {
            bool isSenderSideStreaming = vha.GetComponent<IAudioInputFeature>().FeaturePresets[presetIndex].Ear2EarPhoneStreamingMode?.Position == PhoneStreamingMode.Transmitter;
            return GetLocalizedCurrentEnvironmentName(vha, presetIndex, isSenderSideStreaming);
        }

        /// <summary>
        /// With no environments feature for the instrument, the environment is null and an empty
        /// string is returned.
        /// </summary>
        public static string GetLocalizedCurrentEnvironmentName(this IVirtualHearingAid vha, int presetIndex, bool isSenderSideStreaming = false)
        {
            EnvironmentName? currPreset = GetPresetEnvironment(vha, presetIndex);
            return currPreset?.GetLocalizedName(vha, presetIndex, isSenderSideStreaming)
                   ?? string.Empty;
        }

        /// <summary>
        /// Instruments without Bluetooth programming from mobile get an empty label. A null vha
        /// skips that check and goes straight to the cloud-support test. The label then depends on
        /// cloud support: the HOME_TELECOIL string without it, HOME_CUSTOM_PRESET with it.
        /// </summary>
        public static string GetGenericLocalizedMobileMemoryLabel(IVirtualHearingAid vha)
        {
            if (vha is not null && !vha.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))
            {
                return string.Empty;
            }

            if (!FeatureUtils.SupportsCloudFeatures(vha))
            {
                return UITranslator.GetString(ProFitStringKeys.HOME_TELECOIL);
            }

            return UITranslator.GetString(ProFitStringKeys.HOME_CUSTOM_PRESET);
        }

        /// <summary>
        /// Custom presets show the generic mobile label; the others show their index plus one in
        /// the current culture. Example: non-custom presets {0,4} become "1" and "5".
        /// </summary>
        public static string[] GetDispayableProgramIndices(IVirtualHearingAid vha, IEnumerable<int> presets)
        {
            return presets.Select(x => IsCustomPreset(vha, x)
                ? GetGenericLocalizedMobileMemoryLabel(vha)
                : (x + 1).ToString(CultureInfo.CurrentCulture)).ToArray();
        }

        /// <summary>
        /// The checks run in order and the first match wins: the starred normal preset, then
        /// patient-configured presets, then auto-streaming labels, and finally the adjustment's own
        /// label. The auto-streaming labels depend on mobile programming support.
        /// </summary>
        public static string GetLocalizedName(this EnvironmentName envName, IVirtualHearingAid vha, int presetIndex, bool isSenderSideStreaming = false)
        {
            vha.ThrowIfNull(nameof(vha));

            // Short-circuiting means the star index is only computed for Normal environments.
            if (envName == EnvironmentName.Normal && presetIndex == GetStarNormalPresetIndex(vha))
            {
                return NGTranslationUtils.GetMelverexString("Adjustment_Environment_NormalStar");
            }

            if (envName == EnvironmentName.PatientConfigured)
            {
                return GetGenericLocalizedMobileMemoryLabel(vha);
            }

            // Without mobile programming, an auto-streaming preset is labelled by its state:
            // Streaming gives TELECOIL_INACTIVE and Disabled gives TELECOIL_ACTIVE. Other
            // environments fall through to the general lookup.
            if (!vha.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))
            {
                if (envName == EnvironmentName.Streaming && IsAutoStreamingPreset(vha, presetIndex))
                {
                    return UITranslator.GetString(ProFitStringKeys.TELECOIL_INACTIVE);
                }

                if (envName == EnvironmentName.Disabled && IsAutoStreamingPreset(vha, presetIndex))
                {
                    return UITranslator.GetString(ProFitStringKeys.TELECOIL_ACTIVE);
                }
            }
            else if (IsAutoStreamingPreset(vha, presetIndex))
            {
                return UITranslator.GetString(ProFitStringKeys.MICROPHONE_OPTIONS);
            }

            // Needs an environments adjustment for this preset; the null-forgiving operator only
            // suppresses the warning. The normalized half of the pair is discarded.
            var pair = GetLocalizedAndNormalizedEnvironmentPosition(GetEnvironmentsAdjustment(vha, presetIndex)!, envName, isSenderSideStreaming);
            return pair.localized;
        }

        /// <summary>
        /// Builds one translation key and resolves it twice, once as a display string and once as a
        /// normalized string. The environment must be present in the adjustment's PositionMap.
        /// </summary>
        public static (string localized, string normalized) GetLocalizedAndNormalizedEnvironmentPosition(IAdjustment<EnvironmentName> adjustment, EnvironmentName environment, bool isSenderSideStreaming = false)
        {
            // The suffix is added only when the caller is sender-side and the environment is a
            // transmitter environment. Example: a label key K becomes K_Streaming.
            string streamingPostfix = isSenderSideStreaming && environment.IsTransmitterEnvironment ? "_Streaming" : string.Empty;
            // Invariant formatting keeps the key independent of the current culture.
            string key = FormattableString.Invariant($"{adjustment.PositionMap[environment].LabelStringKey}{streamingPostfix}");
            string translated = NGTranslationUtils.GetMelverexString(key);
            string normalized = NGTranslationUtils.GetNormalizedMelverexString(key);
            return (translated, normalized);
        }
    }
}

/*
 * Swap-fits tinnitus settings from a source hearing aid. Feature-wide adjustments are copied
 * first, then the custom stimulus results if the source wizard has run, and finally each supported
 * preset through ForEachSupportedPreset with the supplied preset map. Within each preset, the
 * stimulus mode, modulation rate and microphone mute are copied. The bands then go through
 * GetBandToBandMappingArray, which lets source and destination have different band counts by
 * routing both through the same sixteen hearing loss frequencies. The destination's stimulus mode
 * enabled state is saved before the copy and restored after it.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    /// <summary>
    /// Relies on the base class to walk the supported presets; this class supplies only the
    /// per-preset copy.
    /// </summary>
    public class TinnitusSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceTinnitusFeature = sourceVirtualHearingAid.GetComponent<ITinnitusFeature>();
            // A missing source feature leaves every destination tinnitus setting untouched.
            if (sourceTinnitusFeature == null)
            {
                return;
            }

            // These three are copied even when the adjustments are disabled. Only the attenuation
            // limit passes true as the second argument.
            _tinnitusFeature.AttenuationLimit.SwapFromAdjustmentIgnoringEnabled(sourceTinnitusFeature.AttenuationLimit, true);
            _tinnitusFeature.StepSize.SwapFromAdjustmentIgnoringEnabled(sourceTinnitusFeature.StepSize, false);
            _tinnitusFeature.ReserveOutput.SwapFromAdjustmentIgnoringEnabled(sourceTinnitusFeature.ReserveOutput, false);

            // All three conditions must hold. When the source wizard has not run, the destination
            // keeps its own custom stimulus data, even if its own wizard has run.
            if (sourceTinnitusFeature.CustomStimulusSubFeature != null && 
                _tinnitusFeature.CustomStimulusSubFeature != null &&
                sourceTinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRun)
            {
                // The detection levels, masking levels and could-not-test flags are each assigned
                // in one step, replacing whatever the destination held.
                _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels = 
                    sourceTinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels;
                _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels =
                    sourceTinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels;
                _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels =
                    sourceTinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels;
                // Because the condition above required the source flag to be true, this always
                // sets the destination flag to true.
                _tinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRun =
                    sourceTinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRun;
            }


            // The lambda receives the destination preset and the index of its mapped source
            // preset. The receiver-change flag and preset map pass straight through to the base
            // helper.
            ForEachSupportedPreset(_tinnitusFeature, (destPreset, sourceIndex) =>
            {
                var sourcePreset = sourceTinnitusFeature.FeaturePresets[sourceIndex];
                
                //The IsEnabled state does not need to be swapped fit along with the rest of the preset. It should only affect which
                //presets are active in a given program, and will not affect the visible UI for an individual preset.
                bool isInitiallyEnabled = destPreset.TinnitusStimulusMode.Enabled;
                // Turned on only for the copy below, which uses plain SwapFromAdjustment rather
                // than the ignoring-enabled variant. The saved value is put back at the end.
                destPreset.TinnitusStimulusMode.Enabled = true;

                destPreset.TinnitusStimulusMode.SwapFromAdjustment(sourcePreset.TinnitusStimulusMode, false);
                // Modulation rate uses the ignoring-enabled variant. Microphone mute, like
                // stimulus mode, uses the plain swap.
                destPreset.RateOfStimulusModulation.SwapFromAdjustmentIgnoringEnabled(sourcePreset.RateOfStimulusModulation, false);
                destPreset.IsMicrophoneMuted.SwapFromAdjustment(sourcePreset.IsMicrophoneMuted, false);

                // The source band count comes from the source aid's channel configuration, while
                // the destination count comes from the preset's own band list. A count other than
                // 4, 6, 8, 10, 13 or 16 on either side throws NotSupportedException.
                int bandCount = sourceVirtualHearingAid.ChannelConfiguration.TinnitusProductChannels.Count;
                int[] bandToBandMapping = GetBandToBandMappingArray(bandCount);
                int[] destBandToBandMapping = GetBandToBandMappingArray(destPreset.Bands.Count);

                // Both mappings have 16 entries, one per hearing loss frequency. Each destination
                // band reads the source band covering the first frequency that falls in it.
                for (var i = 0; i < bandToBandMapping.Length; i++)
                {
                    // Only the first frequency entry of each destination band triggers a copy, so
                    // each destination index in the table is written once. Example with a 4-band
                    // source and a 6-band destination: i=0 copies source 0 to dest 0, i=1 copies
                    // source 0 to dest 1, and i=2 copies source 1 to dest 2. Then i=3 is skipped
                    // because dest 2 repeats, i=4 copies source 2 to dest 3, i=6 copies source 2
                    // to dest 4, and i=10 copies source 3 to dest 5.
                    if (i == 0 || destBandToBandMapping[i] != destBandToBandMapping[i - 1])
                    {
                        // Going the other way, a 16-band source into a 4-band destination copies
                        // source bands 0, 2, 4 and 8, those at the 250, 750, 1500 and 6000
                        // entries, and ignores the rest.
                        destPreset.Bands[destBandToBandMapping[i]].SwapFromAdjustment(sourcePreset.Bands[bandToBandMapping[i]], false);
                    }
                }

                // Restores the value saved before the copy, so the destination preset's enabled
                // state ends exactly as it started.
                destPreset.TinnitusStimulusMode.Enabled = isInitiallyEnabled;
            }, isDuringReceiverChange, presetMap);
        }

        /// <summary>
        /// A map for transferring of tinnitus bands regardless of the number of bands or
        /// frequency ranges. Will still align tinnitus bands to corresponding hearing loss
        /// frequency ranges.
        /// </summary>
        public static int[] GetBandToBandMappingArray(int bandCount)
        {
            // Each table holds sixteen entries, one per hearing loss frequency named in its
            // comments, and each value is the band covering that frequency. Entries never
            // decrease, which the caller's change detection relies on.
            switch (bandCount)
            {
                case 4:
                    // With 4 bands, band 0 covers 250 and 500, band 1 covers 750 and 1000, band 2
                    // covers 1500 to 4000, and band 3 covers everything from 6000 up.
                    return new[]
                    {       //HL  250
                        0,
                                0,  //500
                                    1,  //750
                                        1,  //1000
                                            2,  //1500
                                                2,  //2000
                                                    2,  //3000
                                                        2,  //4000
                                                            3,  //6000
                                                                3,  //8000
                                                                    3,  //10000
                                                                        3,  //12000
                                                                            3,  //14000
                                                                                3,  //16000
                                                                                    3,  //18000
                                                                                        3   //20000
                    };
                case 6:
                    return new[]
                    {       //HL  250
                        0,
                                1,  //500
                                    2,  //750
                                        2,  //1000
                                            3,  //1500
                                                3,  //2000
                                                    4,  //3000
                                                        4,  //4000
                                                            4,  //6000
                                                                4,  //8000
                                                                    5,  //10000
                                                                        5,  //12000
                                                                            5,  //14000
                                                                                5,  //16000
                                                                                    5,  //18000
                                                                                        5   //20000
                    };
                case 8:
                    return new[]
                    {       //HL  250
                        0,
                                1,  //500
                                    2,  //750
                                        3,  //1000
                                            4,  //1500
                                                4,  //2000
                                                    5,  //3000
                                                        5,  //4000
                                                            6,  //6000
                                                                6,  //8000
                                                                    6,  //10000
                                                                        6,  //12000
                                                                            7,  //14000
                                                                                7,  //16000
                                                                                    7,  //18000
                                                                                        7   //20000
                    };
                case 10:
                    return new[]
                    {       //HL  250
                        0,
                                1,  //500
                                    2,  //750
                                        3,  //1000
                                            4,  //1500
                                                5,  //2000
                                                    6,  //3000
                                                        6,  //4000
                                                            7,  //6000
                                                                7,  //8000
                                                                    8,  //10000
                                                                        8,  //12000
                                                                            9,  //14000
                                                                                9,  //16000
                                                                                    9,  //18000
                                                                                        9   //20000
                    };
                // In the 13-band table, entry 10 covers 10000 and 12000, and entry 11 covers
                // everything from 14000 up.
                case 13:
                    return new[]
                    {       //HL  250
                        0,
                                1,  //500
                                    2,  //750
                                        3,  //1000
                                            4,  //1500
                                                5,  //2000
                                                    6,  //3000
                                                        7,  //4000
                                                            8,  //6000
                                                                9,  //8000
                                                                    10, //10000
                                                                        10, //12000
                                                                            11, //14000
                                                                                11, //16000
                                                                                    11, //18000
                                                                                        11  //20000
                    };
                // With 16 bands the mapping is the identity: each frequency entry points at the
                // band of the same index.
                case 16:
                    return new[]
                    {       //HL  250
                        0,
                                1,  //500
                                    2,  //750
                                        3,  //1000
                                            4,  //1500
                                                5,  //2000
                                                    6,  //3000
                                                        7,  //4000
                                                            8,  //6000
                                                                9,  //8000
                                                                    10, //10000
                                                                        11, //12000
                                                                            12, //14000
                                                                                13, //16000
                                                                                    14, //18000
                                                                                        15  //20000
                    };
                default:
                    // In the caller, this fires after the preset's stimulus mode, modulation rate
                    // and mute have been copied but before any of its bands.
                    throw new NotSupportedException("Unknown band count when getting band mapping.");
            }
        }

    }
}

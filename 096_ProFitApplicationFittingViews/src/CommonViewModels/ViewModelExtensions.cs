/*
 * Builds the ordered list of sound-class view models for a view model that is both a
 * SupportedSideAdjustmentFittingViewModel and an ISoundClassProvider. A class is added only when
 * at least one supported side's instrument exposes an adjustment of that type at its current
 * preset, and the order of the checks fixes the display order. Each entry gets a ClassType, a
 * display text, TimeType None and sometimes an ear-to-ear type. No entry is refreshed here, so
 * RefreshAdjustmentContexts must still run before any entry holds adjustments.
 */
using System.Linq;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    /// <summary>
    /// Common methods to support binding ViewModel objects
    /// </summary>
    internal static class ViewModelExtensions
    {
        public static void CreateSoundClassList<TViewModel>(this TViewModel vm, IWinningTranslatedSynonymProvider wtsp) where TViewModel : SupportedSideAdjustmentFittingViewModel, ISoundClassProvider
        {
            // The same collection instance is reused, so bindings to it see the clear and the adds
            // as collection changes. Entries are disposed before Clear so that each one's
            // SoundClassAdjustment is released.
            if (vm.SoundClasses != null)
            {
                foreach (var ch in vm.SoundClasses)
                {
                    ch.Dispose();
                }
                vm.SoundClasses.Clear();
            }
            else
            {
                vm.SoundClasses = new System.Collections.ObjectModel.ObservableCollection<SoundClassViewModel>();
            }

            // Records whether the monaural NR class was added; the Machine entry uses this later
            // to pick its label.
            var monoNRSupported = false;

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.MonauralNoiseReduction))
            {
                monoNRSupported = true;
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.MonauralNoiseReduction, TimeType = AdjustmentClassType.None, SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NoiseReductionLabel) });
            }

            // Binaural NR is probed with bool as the value type, while every other class here is
            // probed with int.
            if (IsFeatureAvailable<bool>(vm, AdjustmentClassType.BinauralNoiseReduction))
            {
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.BinauralNoiseReduction, TimeType = AdjustmentClassType.None, SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BinauralNRLabel) });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.SMNR))
            {
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.SMNR, TimeType = AdjustmentClassType.None, SoundClassText = wtsp.GetWinningTranslatedSynonym(Synonyms.NoiseReductionPlus, false) });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.Quiet))
            {
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.Quiet, TimeType = AdjustmentClassType.None, SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.QuietLabel) });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.TransientNoiseReduction))
            {
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.TransientNoiseReduction, TimeType = AdjustmentClassType.None, SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ImpulseReductionLabel) });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.Wind))
            {
                // Setting an ear-to-ear type makes the entry's refresh look for an ear-to-ear
                // adjustment; entries left at None skip that step.
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.Wind, TimeType = AdjustmentClassType.None, SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WindNoise), EarToEarType = AdjustmentClassType.WindE2E });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.Machine))
            {
                // When monaural NR is present, this entry is labelled with the Advanced string
                // instead of MachineNoise.
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp)
                {
                    ClassType = AdjustmentClassType.Machine,
                    TimeType = AdjustmentClassType.None,
                    SoundClassText = monoNRSupported ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Advanced) : ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MachineNoise),
                    EarToEarType = AdjustmentClassType.MachineE2E
                });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.Music))
            {
                // Music uses the SoundClassAutoMusicViewModel subclass, is marked as not enabled
                // in the cloud, and shows the information icon.
                vm.SoundClasses.Add(new SoundClassAutoMusicViewModel(vm, wtsp)
                {
                    ClassType = AdjustmentClassType.Music,
                    TimeType = AdjustmentClassType.None,
                    SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoMusic),
                    EarToEarType = AdjustmentClassType.MusicE2E,
                    EnabledInCloud = false,
                    ShowInformationIcon = true
                });
            }

            if (IsFeatureAvailable<int>(vm, AdjustmentClassType.FastCompressorStrength))
            {
                // EarToEarType is set to FastCompressorStrength itself, so the refresh looks up
                // the ear-to-ear adjustment under the same class type as the position slider.
                vm.SoundClasses.Add(new SoundClassViewModel(vm, wtsp) { ClassType = AdjustmentClassType.FastCompressorStrength, TimeType = AdjustmentClassType.None, SoundClassText = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FastCompression), EarToEarType = AdjustmentClassType.FastCompressorStrength });
            }
        }

        /// <summary>
        /// True when any side produced by GetSingleDormerex2SideIterator for the supported side has
        /// an instrument with a hearing aid and an adjustment of classType at its current preset.
        /// Any stops at the first match, and sides without an instrument or hearing aid count as
        /// lacking the feature.
        /// </summary>
        private static bool IsFeatureAvailable<T>(BinauralFittingViewModel vm, AdjustmentClassType classType)
        {
            return vm.SupportedSide.GetSingleDormerex2SideIterator().Any(side =>
            {
                var fi = vm.GetInstrument(side);
                if (fi?.VirtualHearingAid == null)
                {
                    return false;
                }

                var adj = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<T>(classType, fi.VirtualHearingAid, fi.CurrentPresetIndex);
                return adj != null;
            });
        }
    }
}

/*
 * Recomputes the soft, moderate and loud threshold kneepoints (TK1 to TK3) of a meco preset from
 * the electro-acoustic model and writes them back into that preset. Fields marked NeedsDependency
 * are filled by the component framework. After that, OnDependenciesResolved indexes the preset
 * controls and the optional streaming controls by model input source, and subscribes to fit depth
 * changes. An update looks up the controls for a source and derives the soft level from the
 * current environment. It then takes the Piccolo path, which negates and rounds the values and
 * writes all three segments, or the other path, which snaps the values to the parameter quantum
 * and writes only the segments that changed. A fit depth change reruns the update for every
 * indexed source.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;

namespace PRINOZO.VirtualFitting.Services.ThresholdKneepointUpdate.Implementation
{
    public class FourSegmentThresholdKneepointUpdateService : IThresholdKneepointUpdateService, IVirtualFittingService, IDependencyResolutionListener
    {
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        [NeedsDependency]
        private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;

        [NeedsDependency]
        private readonly IInputStimulusDataProvider _inputStimulusDataProvider;
        
        [NeedsDependency]
        private readonly ISoftLevelOffsetProvider _softLevelOffsetProvider;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        /// <summary>
        /// Marked not required; it is read only through the null-conditional operator, so without
        /// it no streaming controls are indexed.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IStreamingFeature _streamingFeature;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        private readonly IThresholdKneepointGenerator _thresholdKneepointGenerator;

        /// <summary>
        /// Set by the factory from the firmware platform; it chooses
        /// UpdatePiccoloThresholdKneepoints over UpdateSsiThresholdKneepoints.
        /// </summary>
        private readonly bool _isPiccolo;

        /// <summary>
        /// Filled in OnDependenciesResolved, so an update that runs before that finds no entry and
        /// throws InvalidOperationException.
        /// </summary>
        private readonly IDictionary<MecoModelInputSource, IMecoControls> _mecoControlsDictionary;

        public FourSegmentThresholdKneepointUpdateService(IThresholdKneepointGenerator thresholdKneepointGenerator, IHearingAidConfiguration hearingAidConfiguration, bool isPiccolo)
        {
            {
                _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
                _thresholdKneepointGenerator = thresholdKneepointGenerator.ThrowIfNull(nameof(thresholdKneepointGenerator));
                _isPiccolo = isPiccolo;
                _mecoControlsDictionary = new Dictionary<MecoModelInputSource, IMecoControls>();
            }
        }

        public void OnDependenciesResolved()
        {
            // Without a fit depth control, thresholds are recomputed only through explicit update
            // calls.
            if (_acousticOptionsFeature?.FitDepth != null)
            {
                _acousticOptionsFeature.FitDepth.PositionChanged += FitDepth_PositionChanged;
            }

            if (_mecoFeature.FeaturePresets != null)
            {
                foreach (IMecoControls mecoControls in _mecoFeature.FeaturePresets)
                {
                    // Indexer assignment, so a later preset with the same input source replaces an
                    // earlier one rather than throwing.
                    _mecoControlsDictionary[mecoControls.ModelInputSource] = mecoControls;
                }
            }

            if (_streamingFeature?.StreamingMecoControls != null)
            {
                var mecoControls = _streamingFeature.StreamingMecoControls;
                // Streaming controls are added last and replace any preset that shares their input
                // source.
                _mecoControlsDictionary[mecoControls.ModelInputSource] = mecoControls;
            }
        }

        public void UpdateThresholdKneepoints(int presetIndex, bool isNonAcoustic, bool isMusic, bool isDisabled)
        {
            // Negative indexes are rejected before they are converted to a model input source.
            presetIndex.ThrowIfNegative(nameof(presetIndex));

            UpdateThresholdKneepoints(presetIndex.ToMecoModelInputSource(), isNonAcoustic, isMusic, isDisabled);
        }

        public void UpdateThresholdKneepoints(MecoModelInputSource modelInputSource, bool isNonAcoustic, bool isMusic, bool isDisabled)
        {
            // Disabled environments return before any check, so conflicting flags or an unknown
            // source are not reported for them.
            if (isDisabled)
            {
                return;
            }

            if (isNonAcoustic && isMusic)
            {
                throw new ArgumentException(FormattableString.Invariant($"More than one input is true: non acoustic = {isNonAcoustic}, music = {isMusic}"));
            }

            // Fails when OnDependenciesResolved has not run or when no preset or streaming control
            // uses this source.
            if (!_mecoControlsDictionary.TryGetValue(modelInputSource, out var mecoControls))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot find {nameof(IMecoControls)} object for input source {modelInputSource}."));
            }

            // In test mode the flags and the source are still checked above, but no thresholds are
            // recomputed.
            if (_fittingConfigurationFeature.IsInTestMode())
            {
                return;
            }

            var currentEnvironment = mecoControls.GetCurrentEnvironment();

            // The soft level is 50 plus an environment-specific offset; an offset of 5 gives 55,
            // while the moderate and loud levels stay fixed at 65 and 80.
            var level = 50 + _softLevelOffsetProvider.GetSoftLevelOffset(currentEnvironment);

            // Both paths dereference this cast result, so the controls must implement the
            // interface.
            var mecoParameterAccess = mecoControls as IMecoThresholdKneepointParameterAccess;

            if (_isPiccolo)
            {
                UpdatePiccoloThresholdKneepoints(level, 65, 80, mecoParameterAccess, isNonAcoustic, isMusic);
            }
            else
            {
                var mecoParameterValueAccess = mecoControls as IModelInputMecoPreset;

                UpdateSsiThresholdKneepoints(level, 65, 80, mecoParameterAccess, mecoParameterValueAccess, isNonAcoustic, isMusic);
            }
        }

        private void UpdatePiccoloThresholdKneepoints(int softLevel, int moderateLevel, int loudLevel, IMecoThresholdKneepointParameterAccess mecoThresholdKneepointParameterAccess, bool isNonAcoustic, bool isMusic)
        {
            // Generated values are negated and rounded half away from zero, so 47.5 becomes -48.
            IReadOnlyList<double> softThresholdValues = GenerateThresholds(softLevel, isNonAcoustic, isMusic).SelectToArray(t => Math.Round(t * -1, MidpointRounding.AwayFromZero));

            // For non-music input, the moderate and loud curves are the soft curve shifted by the
            // level difference. With soft level 50 the offsets are 15 and 30, so a soft value of
            // -40 gives -55 and -70.
            double loudOffsetFromSoft = loudLevel - softLevel;
            double moderateOffsetFromSoft = moderateLevel - softLevel;
            
            // Music instead generates each curve from the model at its own level.
            IReadOnlyList<double> moderateThresholdValues = isMusic
                ? GenerateThresholds(moderateLevel, isNonAcoustic, isMusic).SelectToArray(t => Math.Round(t * -1, MidpointRounding.AwayFromZero))
                : softThresholdValues.SelectToReadOnlyList(s => s - moderateOffsetFromSoft);

            IReadOnlyList<double> loudThresholdValues = isMusic
                ? GenerateThresholds(loudLevel, isNonAcoustic, isMusic).SelectToArray(t => Math.Round(t * -1, MidpointRounding.AwayFromZero))
                : softThresholdValues.SelectToReadOnlyList(s => s - loudOffsetFromSoft);

            // All three collections are written on every call, with no change check.
            SetThresholdsIntoPiccoloMecoPreset(mecoThresholdKneepointParameterAccess, softThresholdValues, moderateThresholdValues, loudThresholdValues);
        }

        private static void SetThresholdsIntoPiccoloMecoPreset(IMecoThresholdKneepointParameterAccess mecoThresholdKneepointParameterAccess, IReadOnlyList<double> softThresholdValues, IReadOnlyList<double> moderateThresholdValues, IReadOnlyList<double> loudThresholdValues)
        {
            mecoThresholdKneepointParameterAccess.UpdateTK1ParameterValueCollection(softThresholdValues);
            mecoThresholdKneepointParameterAccess.UpdateTK2ParameterValueCollection(moderateThresholdValues);
            mecoThresholdKneepointParameterAccess.UpdateTK3ParameterValueCollection(loudThresholdValues);
        }

        private void UpdateSsiThresholdKneepoints(int softLevel, int moderateLevel, int loudLevel, IMecoThresholdKneepointParameterAccess mecoThresholdKneepointParameterAccess, IModelInputMecoPreset mecoParameterValueAccess, bool isNonAcoustic, bool isMusic)
        {
            // The first quantum step of TK1 serves as the rounding grid for all three curves.
            var quantumValue = mecoThresholdKneepointParameterAccess.ThresholdKneepoint1ParameterValueCollection.QuantumValue[0].DigitalValue;

            // Values keep their sign and are snapped to multiples of the quantum; with a quantum
            // of 2, 47.3 becomes 48.
            IReadOnlyList<double> softThresholdValues = GenerateThresholds(softLevel, isNonAcoustic, isMusic).SelectToArray(t => Math.Round(t / quantumValue) * quantumValue);

            // The level offsets are snapped to the same grid: with soft level 55 and quantum 2,
            // the loud offset of 25 becomes 24 and the moderate offset of 10 stays 10.
            var loudOffsetFromSoft = Math.Round((loudLevel - softLevel) / quantumValue) * quantumValue;
            var moderateOffsetFromSoft = Math.Round((moderateLevel - softLevel) / quantumValue) * quantumValue;

            // Non-music curves add the offset here, whereas the Piccolo path subtracts it from
            // negated values.
            IReadOnlyList<double> moderateThresholdValues = isMusic
                ? GenerateThresholds(moderateLevel, isNonAcoustic, isMusic).SelectToArray(t => Math.Round(t / quantumValue) * quantumValue)
                : softThresholdValues.SelectToReadOnlyList(s => s + moderateOffsetFromSoft);

            IReadOnlyList<double> loudThresholdValues = isMusic
                ? GenerateThresholds(loudLevel, isNonAcoustic, isMusic).SelectToArray(t => Math.Round(t / quantumValue) * quantumValue)
                : softThresholdValues.SelectToReadOnlyList(s => s + loudOffsetFromSoft);

            SetThresholdsIntoMecoPreset(mecoThresholdKneepointParameterAccess, mecoParameterValueAccess, softThresholdValues, moderateThresholdValues, loudThresholdValues);
        }

        private static void SetThresholdsIntoMecoPreset(IMecoThresholdKneepointParameterAccess mecoThresholdKneepointParameterAccess, IModelInputMecoPreset mecoParameterValueAccess, IReadOnlyList<double> softThresholdValues, IReadOnlyList<double> moderateThresholdValues, IReadOnlyList<double> loudThresholdValues)
        {
            // TK1 is rebuilt as a fresh list and sent through UpdateTK1ParameterValueCollection,
            // while the TK2 and TK3 value objects are edited in place and their collections
            // reassigned.
            var newTk1ThresholdVaues = new List<double>();

            // A missing TK2 or TK3 collection leaves its adapter null, so that segment is skipped
            // entirely.
            var tk2Adapter = mecoThresholdKneepointParameterAccess.ThresholdKneepoint2ParameterValueCollection == null ? null : new List<IAcousticValuePair<double>>();
            var tk3Adapter = mecoThresholdKneepointParameterAccess.ThresholdKneepoint3ParameterValueCollection == null ? null : new List<IAcousticValuePair<double>>();

            var changedTk1 = false;
            var changedTk2 = false;
            var changedTk3 = false;

            // TK1's count sets the loop length; the three curves, the preset's TK1 values and any
            // TK2 and TK3 collections are all indexed up to it.
            for (var i = 0; i < mecoThresholdKneepointParameterAccess.ThresholdKneepoint1ParameterValueCollection.ParameterValue.Count; i++)
            {
                // Differences of 0.01 or less count as unchanged; TK1 is compared against the
                // preset's current values, not against the parameter collection.
                if (Math.Abs(mecoParameterValueAccess.ThresholdKneepoint1[i] - softThresholdValues[i]) > 0.01)
                {
                    changedTk1 = true;
                }
                newTk1ThresholdVaues.Add(softThresholdValues[i]);

                if (tk2Adapter != null)
                {
                    var kneePointObject = mecoThresholdKneepointParameterAccess.ThresholdKneepoint2ParameterValueCollection.ParameterValue[i];

                    if (Math.Abs(kneePointObject.DigitalValue - moderateThresholdValues[i]) > 0.01)
                    {
                        // The existing value object is mutated and reused, so a reassigned list
                        // keeps the same objects with new digital values.
                        kneePointObject.DigitalValue = moderateThresholdValues[i];
                        changedTk2 = true;
                    }

                    tk2Adapter.Add(kneePointObject);
                }

                if (tk3Adapter != null)
                {
                    var kneePointObject = mecoThresholdKneepointParameterAccess.ThresholdKneepoint3ParameterValueCollection.ParameterValue[i];

                    if (Math.Abs(kneePointObject.DigitalValue - loudThresholdValues[i]) > 0.01)
                    {
                        kneePointObject.DigitalValue = loudThresholdValues[i];
                        changedTk3 = true;
                    }

                    tk3Adapter.Add(kneePointObject);
                }
            }

            // Each segment is written back only when at least one entry moved by more than 0.01.
            if (changedTk1)
            {
                mecoThresholdKneepointParameterAccess.UpdateTK1ParameterValueCollection(newTk1ThresholdVaues);
            }

            if (tk2Adapter != null && changedTk2)
            {
                mecoThresholdKneepointParameterAccess.ThresholdKneepoint2ParameterValueCollection.ParameterValue = tk2Adapter;
            }

            if (tk3Adapter != null && changedTk3)
            {
                mecoThresholdKneepointParameterAccess.ThresholdKneepoint3ParameterValueCollection.ParameterValue = tk3Adapter;
            }
        }

        /// <summary>
        /// Every curve comes from the same injected models and configuration; only the level and
        /// the two flags vary between calls.
        /// </summary>
        private IReadOnlyList<double> GenerateThresholds(int level, bool isNonAcoustic, bool isMusic)
        {
            return _thresholdKneepointGenerator.GenerateThresholds(
                isNonAcoustic, isMusic, level,
                _electroAcousticModel, _modelSpectrumProvider, _inputStimulusDataProvider, _acousticViewConversionDataProvider,
                _hearingAidConfiguration, _acousticOptionsFeature, _channelConfiguration);
        }

        /// <summary>
        /// Runs on each fit depth change, taking each source's flags from that source's own current
        /// environment.
        /// </summary>
        private void FitDepth_PositionChanged(object sender, PositionChangedEventArgs<FitDepth> e)
        {
            foreach (var kvp in _mecoControlsDictionary)
            {
                var environment = kvp.Value.GetCurrentEnvironment();
                // Music is recognised by equality with EnvironmentName.Music, and disabled
                // environments return early inside the update.
                UpdateThresholdKneepoints(kvp.Key, environment.IsNonAcousticEnvironment, environment == EnvironmentName.Music, environment.IsDisabledEnvironment);
            }
        }
    }
}

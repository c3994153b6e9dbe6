/*
 * Exposes a fitting's feedback-cancellation state as typed parameter values. Two boolean flags
 * together encode the canceller's initialization state, and up to six max-stable-gain curves exist
 * only when the constructor flags ask for them. Callers write the curves through
 * SetMaxStableGainModelInput and read them back through the nullable curve properties, which
 * return null for curves never created. Each change a curve provider reports is relayed as a
 * Global ModelChanged event, and every write of the initialization state raises
 * FeedbackCancellationInitializationStateChanged. A separately supplied 120-value spectrum is kept
 * alongside, and preset movement is tracked by a disposable transaction that restores the previous
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation
{
	public class FeedbackCancellationFeature : FeatureWithPresetsBase<IFeedbackCancellationFeaturePreset>, IFeedbackCancellationInitializationSetter, IFeedbackCancellationFeature, IFeedbackCancellationFeatureInternal, IPresetMovementListener
	{
		/// <summary>
		/// Kept because SetMaxStableGainModelInput must skip the two high-frequency providers,
		/// which the constructor creates only when this flag and includeMaxStableGainParameters are
		/// both true.
		/// </summary>
		private readonly bool _includeMaxStableGainHighFrequencyParameters;
		/// <summary>
		/// Together with the completion flag, these two booleans store the three-valued
		/// FeedbackCancellerInitializationState; the property of that name defines the mapping.
		/// </summary>
		private readonly IParameterValueProvider<bool> _fbcInitializationAttemptedParameterValue;
		private readonly IParameterValueProvider<bool> _fbcInitializationCompleteParameterValue;

		/// <summary>
		/// The six curve providers stay null unless the constructor creates them, so the curve
		/// properties below read them through ?. and the high-frequency writes are guarded by
		/// _includeMaxStableGainHighFrequencyParameters.
		/// </summary>
		private readonly IParameterValueProvider<IReadOnlyList<double>> _fbcMaxStableGainOmniOn;
		private readonly IParameterValueProvider<IReadOnlyList<double>> _fbcMaxStableGainOmniOff;
		private readonly IParameterValueProvider<IReadOnlyList<double>> _fbcMaxStableGainDirectionalOn;
		private readonly IParameterValueProvider<IReadOnlyList<double>> _fbcMaxStableGainDirectionalOff;
		private readonly IParameterValueProvider<IReadOnlyList<double>> _fbcMaxStableGainHighFrequencyDirectionalOn;
		private readonly IParameterValueProvider<IReadOnlyList<double>> _fbcMaxStableGainHighFrequencyDirectionalOff;

		public IFeedbackCancellationFeatureParameterIdentifierProvider FeedbackCancellationFeatureParameterIdentifierProvider { get; }

        /// <summary>
        /// Holds exactly 120 entries, the length SetFbcOffOmni120PointSpectrum enforces before
        /// pairing values with this definition; being static, one instance is shared by every
        /// feature.
        /// </summary>
        private static readonly SpectrumDefinition _maxStableGain120PointDefinition = new SpectrumDefinition(new []
        {
            219, 281, 344, 406, 469, 531, 594, 656, 719, 781, 844, 906, 969, 1031, 1094, 1156, 1219, 1281, 1344, 1406, 1469, 1531,
            1594, 1656, 1719, 1781, 1844, 1906, 1969, 2031, 2094, 2156, 2219, 2281, 2344, 2406, 2469, 2531, 2594, 2656, 2719, 2781,
            2844, 2906, 2969, 3031, 3094, 3156, 3219, 3281, 3344, 3406, 3469, 3531, 3594, 3656, 3719, 3781, 3844, 3906, 3969, 4031,
            4094, 4156, 4219, 4281, 4344, 4406, 4469, 4531, 4594, 4656, 4719, 4781, 4844, 4906, 4969, 5031, 5094, 5156, 5250, 5344,
            5438, 5531, 5625, 5750, 5875, 6000, 6125, 6250, 6375, 6500, 6625, 6750, 6875, 7000, 7125, 7250, 7375, 7500, 7625, 7750,
            7875, 8000, 8125, 8250, 8375, 8500, 8625, 8750, 8875, 9000, 9125, 9250, 9375, 9500, 9625, 9750, 9875, 10000
        });

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public event EventHandler FeedbackCancellationInitializationStateChanged;

        /// <summary>
        /// Null until SetFbcOffOmni120PointSpectrum succeeds; nothing else in the class writes it.
        /// </summary>
        public Spectrum FbcOffOmni120PointSpectrum { get; private set; }

        public FeedbackCancellationFeature(IEnumerable<IFeedbackCancellationFeaturePreset> featurePresets, IParameterValueProviderFactory parameterValueProviderFactory, bool includeMaxStableGainParameters, bool includeMaxStableGainHighFrequencyParameters, IFeedbackCancellationFeatureParameterIdentifierProvider parameterIdentifierProvider, Logger logger) : base(featurePresets)
        {
            _includeMaxStableGainHighFrequencyParameters = includeMaxStableGainHighFrequencyParameters;

            FeedbackCancellationFeatureParameterIdentifierProvider = parameterIdentifierProvider.ThrowIfNull(nameof(parameterIdentifierProvider));

            _fbcInitializationAttemptedParameterValue = parameterValueProviderFactory.CreateParameterValueProvider<bool>(parameterIdentifierProvider.FbcInitializationAttempted);
            _fbcInitializationCompleteParameterValue = parameterValueProviderFactory.CreateParameterValueProvider<bool>(parameterIdentifierProvider.FbcInitializationComplete);

            // When this is false no curve provider exists, the curve properties return null and
            // ModelChanged is never raised, because only curve providers are subscribed to the
            // handler that raises it.
            if (includeMaxStableGainParameters)
            {
                _fbcMaxStableGainOmniOn = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(parameterIdentifierProvider.FbcMaxStableGainOmniOn);
                _fbcMaxStableGainOmniOff = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(parameterIdentifierProvider.FbcMaxStableGainOmniOff);

                _fbcMaxStableGainDirectionalOn = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(parameterIdentifierProvider.FbcMaxStableGainDirectionalOn);
                _fbcMaxStableGainDirectionalOff = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(parameterIdentifierProvider.FbcMaxStableGainDirectionalOff);

                // All curves share one handler, so a change in any of them produces the same
                // Global ModelChanged with no indication of which curve changed.
                _fbcMaxStableGainOmniOn.ParameterValueChanged += MaxStableGainParameterValueChanged;
                _fbcMaxStableGainOmniOff.ParameterValueChanged += MaxStableGainParameterValueChanged;
                _fbcMaxStableGainDirectionalOn.ParameterValueChanged += MaxStableGainParameterValueChanged;
                _fbcMaxStableGainDirectionalOff.ParameterValueChanged += MaxStableGainParameterValueChanged;

                // Nested inside the outer check, so the high-frequency curves need both flags; the
                // high-frequency flag alone creates nothing.
                if (_includeMaxStableGainHighFrequencyParameters)
                {
                    _fbcMaxStableGainHighFrequencyDirectionalOn = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(parameterIdentifierProvider.FbcMaxStableGainHighFrequencyDirectionalOn);
                    _fbcMaxStableGainHighFrequencyDirectionalOff = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(parameterIdentifierProvider.FbcMaxStableGainHighFrequencyDirectionalOff);

                    _fbcMaxStableGainHighFrequencyDirectionalOn.ParameterValueChanged += MaxStableGainParameterValueChanged;
                    _fbcMaxStableGainHighFrequencyDirectionalOff.ParameterValueChanged += MaxStableGainParameterValueChanged;
                }
            }
        }

        public FeedbackCancellerInitializationState FeedbackCancellerInitializationState
        {
            get
            {
                // Completion wins over the attempted flag: complete=true with attempted=false
                // still reads Initialized, and only both false reads NotInitialized.
                if (_fbcInitializationCompleteParameterValue.ParameterValue)
                {
                    return FeedbackCancellerInitializationState.Initialized;
                }

                return _fbcInitializationAttemptedParameterValue.ParameterValue ? FeedbackCancellerInitializationState.Attempted : FeedbackCancellerInitializationState.NotInitialized;
            }
            set
            {
                // Both flags are written in every valid case so the pair never keeps a stale half,
                // e.g. setting Attempted clears an earlier complete=true that would otherwise
                // still read Initialized.
                switch (value)
                {
                    case FeedbackCancellerInitializationState.Initialized:
                        _fbcInitializationCompleteParameterValue.ParameterValue = true;
                        _fbcInitializationAttemptedParameterValue.ParameterValue = true;
                        break;
                    case FeedbackCancellerInitializationState.Attempted:
                        _fbcInitializationCompleteParameterValue.ParameterValue = false;
                        _fbcInitializationAttemptedParameterValue.ParameterValue = true;
                        break;
                    case FeedbackCancellerInitializationState.NotInitialized:
                        _fbcInitializationCompleteParameterValue.ParameterValue = false;
                        _fbcInitializationAttemptedParameterValue.ParameterValue = false;
                        break;
                    // Reached for enum values cast from integers outside the three named states;
                    // neither flag is written and no event fires.
                    default:
                        throw new ArgumentException($"Invalid value for {nameof(FeedbackCancellerInitializationState)}");
                }

                // Raised once, after both flags are written, so listeners see a consistent pair;
                // it fires on every valid assignment, even when the state did not change.
                FeedbackCancellationInitializationStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetFbcOffOmni120PointSpectrum(IEnumerable<double> fbcOffOmni120PointValues)
        {
            fbcOffOmni120PointValues.ThrowIfNull(nameof(fbcOffOmni120PointValues));
            // Count() enumerates the sequence, and the error message enumerates it again; e.g. 119
            // values throws with "Provided list was 119 elements" and leaves the previous spectrum
            // in place.
            if (fbcOffOmni120PointValues.Count() != 120)
            {
                throw new ArgumentException($"Length of FBC Off MSG must be 120 elements. Provided list was {fbcOffOmni120PointValues.Count()} elements.");
            }

            FbcOffOmni120PointSpectrum = new Spectrum(fbcOffOmni120PointValues, _maxStableGain120PointDefinition);
        }

        /// <summary>
        /// Writes the four standard curves and, only when high-frequency parameters are enabled,
        /// the two high-frequency ones; each write may raise its own ModelChanged through the
        /// provider's change event, so one call can produce several events.
        /// </summary>
        public void SetMaxStableGainModelInput(IModelInputFBCMaxStableGain modelInputFBCMaxStableGain)
        {
            SetMaxStableGainParameter(_fbcMaxStableGainDirectionalOn, modelInputFBCMaxStableGain.DirOnMaxStableDigitalGainCurve);
            SetMaxStableGainParameter(_fbcMaxStableGainDirectionalOff, modelInputFBCMaxStableGain.DirOffMaxStableDigitalGainCurve);

            SetMaxStableGainParameter(_fbcMaxStableGainOmniOn, modelInputFBCMaxStableGain.OmniOnMaxStableDigitalGainCurve);
            SetMaxStableGainParameter(_fbcMaxStableGainOmniOff, modelInputFBCMaxStableGain.OmniOffMaxStableDigitalGainCurve);

            if (_includeMaxStableGainHighFrequencyParameters)
            {
                SetMaxStableGainParameter(_fbcMaxStableGainHighFrequencyDirectionalOn, modelInputFBCMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve);
                SetMaxStableGainParameter(_fbcMaxStableGainHighFrequencyDirectionalOff, modelInputFBCMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve);
            }
        }

        /// <summary>
        /// A null curve does not set the parameter to null: an existing curve is replaced by zeros
        /// of the same length, e.g. [3.1, 4.2, 5.0] becomes [0, 0, 0], and a parameter that is
        /// still null is left untouched.
        /// </summary>
        private static void SetMaxStableGainParameter(IParameterValueProvider<IReadOnlyList<double>> pvp, IReadOnlyList<double>? newValue)
        {
            if (newValue != null)
            {
                pvp.ParameterValue = newValue;

            }
            else if (pvp.ParameterValue != null)
            {
                pvp.ParameterValue = Enumerable.Repeat(0.0, pvp.ParameterValue.Count).ToList();
            }
        }

        /// <summary>
        /// These return null both when the curve provider was never created and when the provider
        /// holds no value.
        /// </summary>
        public IReadOnlyList<double>? OmniOffMaxStableDigitalGainCurve => _fbcMaxStableGainOmniOff?.ParameterValue;

        public IReadOnlyList<double>? OmniOnMaxStableDigitalGainCurve => _fbcMaxStableGainOmniOn?.ParameterValue;

        public IReadOnlyList<double>? DirOffMaxStableDigitalGainCurve => _fbcMaxStableGainDirectionalOff?.ParameterValue;

        public IReadOnlyList<double>? DirOnMaxStableDigitalGainCurve => _fbcMaxStableGainDirectionalOn?.ParameterValue;

        public IReadOnlyList<double>? DirOffHighFrequencyMaxStableDigitalGainCurve => _fbcMaxStableGainHighFrequencyDirectionalOff?.ParameterValue;

        public IReadOnlyList<double>? DirOnHighFrequencyMaxStableDigitalGainCurve => _fbcMaxStableGainHighFrequencyDirectionalOn?.ParameterValue;

        private void MaxStableGainParameterValueChanged(object sender, ParameterValueChangedEventArgs e)
        {
            // The sender and event arguments are ignored; every curve change is reported with the
            // Global source.
            ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
        }

        /// <summary>
        /// The previous values, not false, are captured so nested transactions unwind correctly:
        /// disposing an inner transaction restores the outer one's flags rather than clearing them.
        /// </summary>
        public IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            var currentIsPresetMovementInProgress = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;

            var currentIsCopyFromExternal = IsCopyFromExternal;
            IsCopyFromExternal = isExternal;

            void Action()
            {
                IsPresetMovementInProgress = currentIsPresetMovementInProgress;
                IsCopyFromExternal = currentIsCopyFromExternal;
            }

            // Both flags keep the new values until the returned object is disposed and runs the
            // restore action handed to DisposableTransaction.
            return new DisposableTransaction(Action);
        }

        /// <summary>
        /// Changed only by BeginPresetMovementTransaction and the restore action it returns.
        /// </summary>
        public bool IsPresetMovementInProgress { get; private set; }

        public bool IsCopyFromExternal { get; private set; }
    }
}

using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.TeldeLia.Parameters;
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    /// <summary>
    /// Methods and validation for managing the custom stimulus measurement levels for the Perseo (SSI) platform.
    /// </summary>
    public class SsiTinnitusCustomStimulusSubFeature : ITinnitusCustomStimulusSubFeature, IDependencyResolutionListener
    {
        #region Fields

        /// <summary>
        /// The could not test value reported by the NBX
        /// </summary>
        private readonly static int _nbxCouldNotTestValue = -128;

        /// <summary>
        /// The could not test value used interally by VF
        /// </summary>
        private readonly static int _internalCouldNotTestValue = -127;

        private readonly ITinnitusCustomStimulusValidation _tinnitusStimulusValidation;

        private readonly IParameterValueProvider<IReadOnlyList<int>> _minimumDetectionLevels;
        private readonly IParameterValueProvider<IReadOnlyList<int>> _minimumMaskingLevels;

        /// <summary>
        /// These are the caller-facing copies. They start as 16 zeros until a deserialization
        /// completes and reloads them from the parameters.
        /// </summary>
        private int[] _internalMinimumDetectionLevels;
        private int[] _internalMinimumMaskingLevels;
        private Boolean[] _internalCouldNotTestMinimumMaskingLevels;

        /// <summary>
        /// This is never assigned, so it stays 0. The wizard therefore counts as run only once both
        /// level lists hold at least one nonzero entry.
        /// </summary>
        private readonly int _wizardNotRunLevel;
        private Boolean _wizardHasBeenRun;

        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;

        #endregion Fields

        #region Constructors

        /// <param name="parameterValueProviderFactory">The parameter value provider factory.</param>
        /// <param name="tinnitusStimulusValidation">The tinnitus stimulus validation.</param>
        public SsiTinnitusCustomStimulusSubFeature(IParameterValueProviderFactory parameterValueProviderFactory,
            ITinnitusCustomStimulusValidation tinnitusStimulusValidation)
        {
            parameterValueProviderFactory
                .ThrowIfNull(nameof(parameterValueProviderFactory));
            _tinnitusStimulusValidation = tinnitusStimulusValidation
                .ThrowIfNull(nameof(tinnitusStimulusValidation));

            ParameterIdentifier minimumDetectionLevelsIdentifier = new ParameterIdentifier("Tinnitus_MinimumDetectionLevel");
            _minimumDetectionLevels = parameterValueProviderFactory
                .CreateParameterValueProvider<IReadOnlyList<int>>(minimumDetectionLevelsIdentifier);

            ParameterIdentifier minimumMaskingLevelIdentifier = new ParameterIdentifier("Tinnitus_MinimumMaskingLevel");
            _minimumMaskingLevels = parameterValueProviderFactory
                .CreateParameterValueProvider<IReadOnlyList<int>>(minimumMaskingLevelIdentifier);

            _internalMinimumDetectionLevels = new int[16];
            _internalMinimumMaskingLevels = new int[16];
            _internalCouldNotTestMinimumMaskingLevels = new bool[16];
        }

        #endregion Constructors

        #region Fields/Properties Managed By This Class

        /// <summary>
        /// Gets or sets the minimum detection levels.
        /// </summary>
        /// <value>
        /// The minimum detection levels.
        /// </value>
        public IReadOnlyList<int> MinimumDetectionLevels
        {
            get => _internalMinimumDetectionLevels;
            set
            {

                if (value.Any(level => level < -127 || level > 0))
                {
                    throw new ArgumentOutOfRangeException(nameof(MinimumDetectionLevels), "Elements of parameter value of MinimumDetectionLevels should be between -127 and 0.");
                }

                if (_minimumDetectionLevels.ParameterValue.Count != value.Count)
                {
                    throw new ArgumentException(nameof(MinimumDetectionLevels), $"Length of parameter value of {nameof(MinimumDetectionLevels)} should be {_minimumDetectionLevels.ParameterValue.Count}.");
                }

                // The internal array is replaced before the parameter write, because
                // WriteMDLToParameter writes from it.
                _internalMinimumDetectionLevels = value.AsArray();

                WriteMDLToParameter();
                UpdateWizardHasBeenRun();
            }
        }

        /// <summary>
        /// Gets or sets the minimum masking levels.
        /// </summary>
        /// <value>
        /// The minimum masking levels.
        /// </value>
        public IReadOnlyList<int> MinimumMaskingLevels
        {
            get => _internalMinimumMaskingLevels;
            set
            {
                if (value.Any(level => level < -127 || level > 0))
                {
                    throw new ArgumentOutOfRangeException(nameof(MinimumMaskingLevels), "Elements of parameter value of MinimumMaskingLevels should be between -127 and 0.");
                }

                // The length is compared against the detection-level parameter, which must match
                // the masking length.
                if (_minimumDetectionLevels.ParameterValue.Count != value.Count)
                {
                    throw new ArgumentException(nameof(MinimumDetectionLevels), $"Length of parameter value of {nameof(MinimumMaskingLevels)} should be {_minimumMaskingLevels.ParameterValue.Count}.");
                }

                _internalMinimumMaskingLevels = value.AsArray();

                WriteMMLToParameter();
                UpdateWizardHasBeenRun();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [tinnitus wizard has been run].
        /// </summary>
        /// <value>
        /// <c>true</c> if [tinnitus wizard has been run]; otherwise, <c>false</c>.
        /// </value>
        public bool TinnitusWizardHasBeenRun
        {
            get => _wizardHasBeenRun;
            // Ignored on purpose, because the value is derived by UpdateWizardHasBeenRun.
            set
            {
                // This member is just here to satisfy the contract. For Perseo, this is
                // calculated internally.
            }
        }

        /// <summary>
        /// Gets or sets the could not test masking levels.
        /// </summary>
        /// <value>
        /// The could not test masking levels.
        /// </value>
        public IReadOnlyList<Boolean> CouldNotTestMinimumMaskingLevels
        {
            get => _internalCouldNotTestMinimumMaskingLevels;
            set
            {
                // Only the flags are replaced. WriteMMLToParameter then merges them with the
                // current masking levels, so the stored values change too.
                if (_minimumMaskingLevels.ParameterValue.Count != value.Count)
                {
                    throw new ArgumentException(nameof(MinimumDetectionLevels), $"Length of parameter value of {nameof(CouldNotTestMinimumMaskingLevels)} should be {_minimumMaskingLevels.ParameterValue.Count}.");
                }

                _internalCouldNotTestMinimumMaskingLevels = value.AsArray();

                WriteMMLToParameter();
                UpdateWizardHasBeenRun();
            }
        }

        /// <summary>
        /// Fired when [minimum detection levels changed].
        /// </summary>
        public event EventHandler MinimumDetectionLevelsChanged;

        /// <summary>
        /// Fired when [minimum masking levels changed].
        /// </summary>
        public event EventHandler MinimumMaskingLevelsChanged;

        /// <summary>
        /// Fired when [tinnitus wizard has been run changed].
        /// </summary>
        public event EventHandler TinnitusWizardHasBeenRunChanged;
        #endregion ParameterValue Managed

        #region Dependency Handler /// <see cref="IDependencyResolutionListener.OnDependenciesResolved"/>
        public void OnDependenciesResolved()
        {
            _deserializationNotifier.DeserializationCompleted += _deserializationNotifier_DeserializationCompleted;
        }

        /// <summary>
        /// The internal arrays go stale whenever parameters are loaded from serialized data, so
        /// both are re-read and the wizard state is recomputed.
        /// </summary>
        private void _deserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            ReadMDLFromParameter();
            ReadMMLFromParameter();
            UpdateWizardHasBeenRun();
        }
        #endregion

        #region Read and Write Parameter Private Methods

        /// <summary>
        /// Called after serialization has completed, this method reads the MML parameter and writes fields used internally by ViFit.
        /// </summary>
        private void ReadMMLFromParameter()
        {
            IReadOnlyList<int> mmlValues = _minimumMaskingLevels.ParameterValue;
            _internalMinimumMaskingLevels = new int[mmlValues.Count];
            _internalCouldNotTestMinimumMaskingLevels = new bool[mmlValues.Count];

            // For example, a stored list of [-128, -40, 5] reads as levels [-127, -40, 0] with
            // flags [true, false, false].
            for (int i = 0; i < mmlValues.Count; i++)
            {
                if (mmlValues[i] == _nbxCouldNotTestValue)
                {
                    _internalMinimumMaskingLevels[i] = _internalCouldNotTestValue;
                    _internalCouldNotTestMinimumMaskingLevels[i] = true;
                }
                else
                {
                    // Positive stored values are clamped to 0, so the -127..0 rule holds for
                    // callers.
                    _internalMinimumMaskingLevels[i] = mmlValues[i] <= 0 ? mmlValues[i] : 0;
                    _internalCouldNotTestMinimumMaskingLevels[i] = false;
                }
            }
        }

        /// <summary>
        /// Called after serialization has completed, this method reads the MDL parameter and writes fields used internally by ViFit.
        /// </summary>
        private void ReadMDLFromParameter() =>
            _internalMinimumDetectionLevels = _minimumDetectionLevels.ParameterValue.Select(x => x <= 0 ? x : 0).AsArray();

        /// <summary>
        /// Converts the internal MML data to compatible parameter values and writes those values.
        /// </summary>
        private void WriteMMLToParameter()
        {
            // The NBX does not check for "0" MLs, so ML parameter data should never be written with values >0 or _internalCouldNotTestValue 
            var mmlValues = new int[_minimumMaskingLevels.ParameterValue.Count];

            // The loop length comes from the parameter, so the internal arrays must be at least
            // that long or indexing throws.
            for (int i = 0; i < mmlValues.Length; i++)
            {
                // A flagged entry is written as -128 whatever its internal level, so an internal
                // -127 with the flag set becomes -128. For example, levels [-127, -40] with flags
                // [true, false] are written as [-128, -40].
                mmlValues[i] = _internalCouldNotTestMinimumMaskingLevels[i] ? _nbxCouldNotTestValue : _internalMinimumMaskingLevels[i];
            }

            _minimumMaskingLevels.ParameterValue = mmlValues;
            MinimumMaskingLevelsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converts the internal MDL data to compatible parameter values and writes those values.
        /// </summary>
        private void WriteMDLToParameter()
        {
            // The internal array is written as is. The setter's range check already limits it to
            // -127..0.
            _minimumDetectionLevels.ParameterValue = _internalMinimumDetectionLevels;

            MinimumDetectionLevelsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Public Methods

        private void UpdateWizardHasBeenRun()
        {
            // Both lists must contain a value other than the not-run level. If either one is all
            // zeros, or empty, the wizard counts as not run.
            Boolean wizardHasBeenRun = !MinimumDetectionLevels.All(x => x == _wizardNotRunLevel)
                                    && !MinimumMaskingLevels.All(x => x == _wizardNotRunLevel);

            // The event is raised only when the derived state flips.
            if (wizardHasBeenRun != _wizardHasBeenRun)
            {
                _wizardHasBeenRun = wizardHasBeenRun;
                TinnitusWizardHasBeenRunChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ValuesAreValidForCustomStimulus()
        {
            var rslt = _tinnitusStimulusValidation.GetFrequencyGroupsWithAcceptableCustomMeasurements(this, null);
            return rslt.Any();
        }

        #endregion
    }
}

/*
 * Stores the Piccolo custom tinnitus stimulus measurements directly in device parameters:
 * detection levels, masking levels, per-level could-not-test flags and a wizard-has-run flag. Each
 * value is held by a parameter value provider that the constructor builds from a manufacturer data
 * area identifier. The properties read straight from their provider, so the stored parameter is
 * the only state. The level setters check every element and the list length before writing, then
 * raise a change event. The validity check hands the whole object to the injected validation
 * service, which reads whatever values are current at that moment.
 */
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.TeldeLia.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    /// <summary>
    /// Methods and validation for managing the custom stimulus measurement levels for the Piccolo (Tin2) platform.
    /// </summary>
    public class PiccoloTinnitusCustomStimulusSubFeature : ITinnitusCustomStimulusSubFeature
    {
        #region Fields

        /// <summary>
        /// Provider for the detection levels. Its current list length fixes how many elements any
        /// new detection-level list must have.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<int>> _minimumDetectionLevels;
        private readonly IParameterValueProvider<IReadOnlyList<int>> _minimumMaskingLevels;
        /// <summary>
        /// Holds one flag per masking level. When it is set, only the list length is checked, not
        /// the element values.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<bool>> _couldNotTestMinimumMaskingLevels;
        private readonly IParameterValueProvider<bool> _customStimulusWizardHasRun;

        /// <summary>
        /// Validation service that judges the measurements per frequency group. Only
        /// ValuesAreValidForCustomStimulus uses it.
        /// </summary>
        private readonly ITinnitusCustomStimulusValidation _tinnitusStimulusValidation;

        #endregion Fields

        #region Constructors
        /// <param name="parameterValueProviderFactory">The parameter value provider factory.</param>
        /// <param name="tinnitusStimulusValidation">The tinnitus stimulus validation.</param>
        public PiccoloTinnitusCustomStimulusSubFeature(IParameterValueProviderFactory parameterValueProviderFactory,
            ITinnitusCustomStimulusValidation tinnitusStimulusValidation)
        {
            // This is only a null check. The factory is not kept, because all four providers are
            // created here once.
            parameterValueProviderFactory
              .ThrowIfNull(nameof(parameterValueProviderFactory));
            _tinnitusStimulusValidation = tinnitusStimulusValidation
                .ThrowIfNull(nameof(tinnitusStimulusValidation));

            // Each provider stays bound to its parameter for the life of this object, so the
            // getters below always read the live parameter value.
            _minimumDetectionLevels = parameterValueProviderFactory
              .CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.TinnitusMinimumDetectionLevels);

            _minimumMaskingLevels = parameterValueProviderFactory
              .CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.TinnitusMinimumMaskingLevels);
            _customStimulusWizardHasRun = parameterValueProviderFactory
              .CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.TinnitusCustomStimulusWizardHasRun);

            _couldNotTestMinimumMaskingLevels = parameterValueProviderFactory
              .CreateParameterValueProvider<IReadOnlyList<bool>>(ManufacturerDataArea.Mda.TinnitusCouldNotTestMinimumMaskingLevels);
        }
        #endregion Constructors

        #region ParameterValue Managed
        /// <summary>
        /// Gets or sets the minimum detection levels.
        /// </summary>
        /// <value>
        /// The minimum detection levels.
        /// </value>
        public IReadOnlyList<int> MinimumDetectionLevels
        {
            get => _minimumDetectionLevels.ParameterValue;
            set
            {

                // The range check runs first, and each level must lie in -127..0. A list such as
                // {-40, 5} throws ArgumentOutOfRangeException before the length is compared, and
                // nothing is written.
                if (value.Any(level => level < -127 || level > 0))
                {
                    throw new ArgumentOutOfRangeException(nameof(MinimumDetectionLevels), "Elements of parameter value of MinimumDetectionLevels should be between -127 and 0.");
                }

                // The length must equal that of the stored list. If the parameter holds 8 levels,
                // a 7- or 9-element list throws and the stored value is kept.
                if (_minimumDetectionLevels.ParameterValue.Count != value.Count)
                {
                    throw new ArgumentException(nameof(MinimumDetectionLevels), $"Length of parameter value of {nameof(MinimumDetectionLevels)} should be {_minimumDetectionLevels.ParameterValue.Count}.");
                }

                _minimumDetectionLevels.ParameterValue = value;

                // Raised after every accepted set, even when the new list equals the old one;
                // unlike the wizard flag, no equality check is made.
                MinimumDetectionLevelsChanged?.Invoke(this, EventArgs.Empty);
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
            get => _minimumMaskingLevels.ParameterValue;
            set
            {
                // Same -127..0 rule as the detection levels. A rejected list leaves the masking
                // parameter untouched and raises no event.
                if (value.Any(level => level < -127 || level > 0))
                {
                    throw new ArgumentOutOfRangeException(nameof(MinimumMaskingLevels), "Elements of parameter value of MinimumMaskingLevels should be between -127 and 0.");
                }

                if (_minimumDetectionLevels.ParameterValue.Count != value.Count)
                {
                    throw new ArgumentException(nameof(MinimumDetectionLevels), $"Length of parameter value of {nameof(MinimumMaskingLevels)} should be {_minimumMaskingLevels.ParameterValue.Count}.");
                }

                _minimumMaskingLevels.ParameterValue = value;

                MinimumMaskingLevelsChanged?.Invoke(this, EventArgs.Empty);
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
            get => _customStimulusWizardHasRun.ParameterValue;
            set
            {
                // The flag is written and its event raised only when the value differs, so setting
                // true twice raises TinnitusWizardHasBeenRunChanged once.
                if (value != _customStimulusWizardHasRun.ParameterValue)
                {
                    _customStimulusWizardHasRun.ParameterValue = value;
                    TinnitusWizardHasBeenRunChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the could not test masking levels.
        /// </summary>
        /// <value>
        /// The could not test masking levels.
        /// </value>
        public IReadOnlyList<bool> CouldNotTestMinimumMaskingLevels
        {
            get => _couldNotTestMinimumMaskingLevels.ParameterValue;
            set
            {
                if (_couldNotTestMinimumMaskingLevels.ParameterValue.Count != value.Count)
                {
                    throw new ArgumentException(nameof(MinimumDetectionLevels), $"Length of parameter value of {nameof(CouldNotTestMinimumMaskingLevels)} should be {_couldNotTestMinimumMaskingLevels.ParameterValue.Count}.");
                }

                _couldNotTestMinimumMaskingLevels.ParameterValue = value;

                // A change in the could-not-test flags is announced through
                // MinimumMaskingLevelsChanged, since this property has no event of its own.
                MinimumMaskingLevelsChanged?.Invoke(this, EventArgs.Empty);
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


        /// <summary>
        /// Returns true when the validation service, given this object and a null second argument,
        /// reports at least one frequency group with acceptable custom measurements. An empty
        /// result yields false.
        /// </summary>
        public bool ValuesAreValidForCustomStimulus()
        {
            var rslt = _tinnitusStimulusValidation.GetFrequencyGroupsWithAcceptableCustomMeasurements(this, null);
            return rslt.Any();
        }
        #endregion ParameterValue Managed
    }
}

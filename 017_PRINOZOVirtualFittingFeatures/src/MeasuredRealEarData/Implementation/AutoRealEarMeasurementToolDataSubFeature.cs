/*
 * Exposes two measured real-ear curves and two on/off flags, each stored as a product-permission
 * parameter through a value provider created in the constructor. Reading a curve builds a spectrum
 * from the stored integers and caches it. Writing a curve maps it onto the MECO spectrum
 * definition, rounds it to integers and coerces it into -64..63 before storing it. Once
 * OnDependenciesResolved has subscribed to the providers, any provider change drops the matching
 * cache and raises ModelChanged with a global input source. ClearAllMeasuredData turns both flags
 * off, overwrites both curves with a default spectrum and then raises MeasuredRealEarDataCleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation
{
    public class AutoRealEarMeasurementToolDataSubFeature : IAutoRealEarMeasurementSubFeature,
                                                            IDependencyResolutionListener
    {
        #region Dependencies

        /// <summary>
        /// Supplies the MECO spectrum definition that every read and write of the two curves is
        /// mapped onto; the curve properties dereference it without a check, so it must be
        /// available before their first use.
        /// </summary>
        [NeedsDependency]
        private readonly IModelSpectrumProvider? _modelSpectrumProvider;


        #region Parameter value providers

        /// <summary>
        /// Both curve providers store whole numbers, so any fractional level in a written spectrum
        /// is rounded away.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<int>>? _measuredRealEarUnaidedGainValueProvider;

        private readonly IParameterValueProvider<IReadOnlyList<int>>? _measuredModelErrorValueProvider;

        /// <summary>
        /// The flag providers back the Use... properties; their changes raise ModelChanged without
        /// touching either curve cache.
        /// </summary>
        private readonly IParameterValueProvider<bool>? _useMeasuredModelErrorValueProvider;
        private readonly IParameterValueProvider<bool>? _useMeasuredRealEarUnaidedGainValueProvider;

        #endregion Parameter value providers

        #endregion Dependencies

        /// <summary>
        /// Raised with MecoModelInputSource.Global for each change reported by any of the four
        /// providers, but only after OnDependenciesResolved has subscribed to them.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs>? ModelChanged;

        /// <summary>
        /// Raised only at the end of ClearAllMeasuredData, after both flags and both curves have
        /// been reset.
        /// </summary>
        public event EventHandler<EventArgs>? MeasuredRealEarDataCleared;

        /// <summary>
        /// Cached decoded spectra; null means the next getter call rebuilds the spectrum from the
        /// provider, and the provider change handlers set them back to null.
        /// </summary>
        private Spectrum? _measuredRealEarUnaidedGain;
        private Spectrum? _measuredModelError;

        private readonly ICategorizedLogger? _categorizedLogger;

        public AutoRealEarMeasurementToolDataSubFeature(IParameterValueProviderFactory parameterValueProviderFactory,
                                                        Logger logger)
        {
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger))
                                       .BindCategory(typeof(MeasuredRealEarDataFeature));

            _measuredRealEarUnaidedGainValueProvider =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.MeasuredRealEarUnaidedGain,
                                                                                               ParameterPermission.Product);
            _measuredModelErrorValueProvider =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.MeasuredModelError,
                                                                                               ParameterPermission.Product);

            _useMeasuredModelErrorValueProvider =
                parameterValueProviderFactory.CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.UseMeasuredModelError,
                                                                                 ParameterPermission.Product);

            _useMeasuredRealEarUnaidedGainValueProvider =
                parameterValueProviderFactory.CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.UseMeasuredRealEarUnaidedGain,
                                                                                 ParameterPermission.Product);

            logger.ThrowIfNull(nameof(logger));
            _categorizedLogger = logger.BindCategory();

        }

        public Spectrum? MeasuredRealEarUnaidedGain
        {
            get
            {
                // Converts the stored integers to double and pairs them with the MECO definition;
                // LazyInit keeps the result in the field, so later reads reuse it until a provider
                // change clears it.
                return ThreadSafe.LazyInit(ref _measuredRealEarUnaidedGain, () => new Spectrum(_measuredRealEarUnaidedGainValueProvider!.ParameterValue.Select(v => Convert.ToDouble(v)), _modelSpectrumProvider!.GetMECOSpectrumDefinition()));
            }

            set
            {
                // Maps the given spectrum onto the MECO definition by linear interpolation without
                // extrapolation. Each level then goes through Convert.ToInt32, which rounds to the
                // nearest integer and sends halves to the even one (2.5 becomes 2, 3.5 becomes 4).
                // Finally each level is coerced, together with its index, into -64..63.
                IReadOnlyList<int> contentValue = (value.ThrowIfNull(nameof(MeasuredRealEarUnaidedGain))
                                                        .AdaptWithInterpolation(_modelSpectrumProvider!
                                                                                  .GetMECOSpectrumDefinition(),
                                                                                algorithm:
                                                                                InterpolationAlgorithm.Linear,
                                                                                extrapolationMethod:
                                                                                ExtrapolationMethod.None).Levels)
                                                    .Select((d, i) => CoerceMeasuredRealEarData(Convert.ToInt32(d), i, nameof(MeasuredRealEarUnaidedGain))).AsReadOnlyList();
                // The cache is not reset here; it is dropped only when the provider reports the
                // change through the handler subscribed in OnDependenciesResolved.
                _measuredRealEarUnaidedGainValueProvider!.ParameterValue = contentValue;
            }
        }

        public Spectrum? MeasuredModelError
        {
            get
            {
                return ThreadSafe.LazyInit(ref _measuredModelError, () => new Spectrum(_measuredModelErrorValueProvider!.ParameterValue.Select(v => Convert.ToDouble(v)), _modelSpectrumProvider!.GetMECOSpectrumDefinition()));
            }

            set
            {
                // Same pipeline as MeasuredRealEarUnaidedGain; only the property name passed as
                // log context differs.
                IReadOnlyList<int> contentValue = (value.ThrowIfNull(nameof(MeasuredModelError))
                                                        .AdaptWithInterpolation(_modelSpectrumProvider!
                                                                                  .GetMECOSpectrumDefinition(),
                                                                                algorithm:
                                                                                InterpolationAlgorithm.Linear,
                                                                                extrapolationMethod:
                                                                                ExtrapolationMethod.None).Levels)
                                                  .Select((d,
                                                           i) => CoerceMeasuredRealEarData(Convert.ToInt32(d),
                                                                                i,
                                                                                nameof(MeasuredModelError)))
                                                  .AsReadOnlyList();
                _measuredModelErrorValueProvider!.ParameterValue = contentValue;
            }
        }

        public bool UseMeasuredModelError
        {
            get { return _useMeasuredModelErrorValueProvider!.ParameterValue; }

            set
            {
                // Writes only when the value differs, so assigning the current value causes no
                // provider write.
                if (_useMeasuredModelErrorValueProvider!.ParameterValue != value)
                {
                    _useMeasuredModelErrorValueProvider.ParameterValue = value;
                }
            }
        }

        public bool UseMeasuredRealEarUnaidedGain
        {
            get { return _useMeasuredRealEarUnaidedGainValueProvider!.ParameterValue; }

            set
            {
                if (_useMeasuredRealEarUnaidedGainValueProvider!.ParameterValue != value)
                {
                    _useMeasuredRealEarUnaidedGainValueProvider.ParameterValue = value;
                }
            }
        }

        public void ClearAllMeasuredData()
        {
            // The flags are switched off first, so each curve is overwritten while its use flag is
            // already false.
            UseMeasuredModelError = false;
            UseMeasuredRealEarUnaidedGain = false;


            // One spectrum on the MECO definition is built and assigned to both curves; each
            // setter still interpolates and coerces it on its own.
            var defaultMeasurementValues = new Spectrum(_modelSpectrumProvider!.GetMECOSpectrumDefinition());
            MeasuredModelError = defaultMeasurementValues;
            MeasuredRealEarUnaidedGain = defaultMeasurementValues;

            MeasuredRealEarDataCleared?.Invoke(this, EventArgs.Empty);
        }

        #region IDependencyResolutionListener Support

        public void OnDependenciesResolved()
        {
            // Subscriptions are made here and not in the constructor; until this runs, provider
            // changes neither clear the caches nor raise ModelChanged.
            _measuredModelErrorValueProvider!.ParameterValueChanged += MeasuredModelErrorValueProviderValueChanged;
            _measuredRealEarUnaidedGainValueProvider!.ParameterValueChanged +=
                MeasuredRealEarUnaidedGainValueProviderValueChanged;
            _useMeasuredModelErrorValueProvider!.ParameterValueChanged += OnValueProviderValueChanged;
            _useMeasuredRealEarUnaidedGainValueProvider!.ParameterValueChanged += OnValueProviderValueChanged;
        }

        #endregion

        #region ModelChangeNotifier support

        /// <summary>
        /// Common forwarding point: every provider change becomes one ModelChanged with a global
        /// input source, and the incoming sender and args are not passed on.
        /// </summary>
        private void OnValueProviderValueChanged(object? sender, ParameterValueChangedEventArgs e)
        {
            ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
        }

        #endregion

        #region Parameter value change handling

        private void MeasuredRealEarUnaidedGainValueProviderValueChanged(object? sender,
                                                                         ParameterValueChangedEventArgs e)
        {
            // The cache is cleared before forwarding, so a ModelChanged listener that reads
            // MeasuredRealEarUnaidedGain gets a spectrum rebuilt from the new value.
            _measuredRealEarUnaidedGain = null;
            OnValueProviderValueChanged(sender, e);
        }

        private void MeasuredModelErrorValueProviderValueChanged(object? sender, ParameterValueChangedEventArgs e)
        {
            _measuredModelError = null;
            OnValueProviderValueChanged(sender, e);
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Returns measuredData bounded to -64..63 and logs at info level when the value falls
        /// outside; index and context only feed the log message.
        /// </summary>
        private int CoerceMeasuredRealEarData(int measuredData, int index, string context)
        {
            unchecked
            {
                // (1 << 6) - 1 = 63 and -63 - 1 = -64, the range of a 7-bit two's-complement
                // value. For example, 70 logs "too large" and comes back as 63, and -80 logs "too
                // small" and comes back as -64.
                const int maxValue = (1 << 6) - 1;
                const int minValue = unchecked(-maxValue - 1);

                if (measuredData > maxValue)
                {
                    _categorizedLogger!.Info(FormattableString.Invariant(
                                                 $"Measured data point {measuredData} at index {index} for {context} is too large and will be coerced"));
                }

                if (measuredData < minValue)
                {
                    _categorizedLogger!.Info(FormattableString.Invariant(
                                                 $"Measured data point {measuredData} at index {index} for {context} is too small and will be coerced"));
                }


                return measuredData.LimitByBounds(minValue,
                                                  maxValue);
            }
        }

        #endregion
    }
}

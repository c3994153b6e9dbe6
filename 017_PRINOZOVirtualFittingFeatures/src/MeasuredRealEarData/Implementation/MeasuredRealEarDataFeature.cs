/*
 * Combines the auto real-ear measurement sub-feature, an optional acoustic model optimization
 * sub-feature and, on devices that supply identifiers, five real-ear modeling curves stored as
 * lists of doubles. RealEarModelingParameterIdentifierProvider carries those five identifiers into
 * the feature's constructor, which creates one value provider per curve. Curves are read and
 * written as spectra on SpectrumDefinition.Broadband100. A write is interpolated when its band
 * count differs, and every value is bounded by the configured minimum and maximum. ModelChanged is
 * raised for direct writes and forwarded from the sub-features. While the deserialization notifier
 * reports deserializing, changes are only recorded and are reported once when deserialization
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation
{
    /// <summary>
    /// Five identifiers, set once in the constructor and read only through the interface.
    /// </summary>
    public class RealEarModelingParameterIdentifierProvider : IRealEarModelingParameterIdentifierProvider
    {
        #region Properties

        #region IRealEarModelingParameterIdentifierProvider Support

        public ParameterIdentifier RealEarToCouplerDifferenceParameterIdentifier { get; }

        public ParameterIdentifier RealEarUnaidedGainParameterIdentifier { get; }

        public ParameterIdentifier ResidualCavityCorrectionParameterIdentifier { get; }

        public ParameterIdentifier VentInCorrectionParameterIdentifier { get; }

        public ParameterIdentifier VentOutCorrectionParameterIdentifier { get; }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The first argument becomes RealEarToCouplerDifferenceParameterIdentifier; none of the
        /// arguments is checked for null.
        /// </summary>
        public RealEarModelingParameterIdentifierProvider(ParameterIdentifier realEarCouplerDifferenceInsertIdentifier,
                                                          ParameterIdentifier realEarUnaidedGainIdentifier,
                                                          ParameterIdentifier residualCavityCorrectionIdentifier,
                                                          ParameterIdentifier ventInIdentifier,
                                                          ParameterIdentifier ventOutIdentifier)
        {
            RealEarToCouplerDifferenceParameterIdentifier = realEarCouplerDifferenceInsertIdentifier;

            RealEarUnaidedGainParameterIdentifier = realEarUnaidedGainIdentifier;

            ResidualCavityCorrectionParameterIdentifier = residualCavityCorrectionIdentifier;

            VentInCorrectionParameterIdentifier = ventInIdentifier;

            VentOutCorrectionParameterIdentifier = ventOutIdentifier;
        }

        #endregion
    }


    /// <summary>
    /// Call order matters: the constructor creates the modeling providers and subscribes to them,
    /// and OnDependenciesResolved must run before sub-feature changes or the end of deserialization
    /// are noticed.
    /// </summary>
    public class MeasuredRealEarDataFeature : IMeasuredRealEarDataFeature, IDependencyResolutionListener
    {
        #region Dependencies

        #region Inbound

        /// <summary>
        /// Its IsDeserializing flag decides whether a change is raised at once or deferred, and its
        /// completion event releases the deferred change.
        /// </summary>
        [NeedsDependency]
        private readonly IDeserializationNotifier? _deserializationNotifier;

        #endregion Inbound

        #region Outbound

        /// <summary>
        /// Required; the constructor checks it, and ClearAllMeasuredData and OnDependenciesResolved
        /// then use it without a null check.
        /// </summary>
        [SubMembersNeedDependencies]
        public IAutoRealEarMeasurementSubFeature AutoRealEarMeasurementSubFeature { get; }

        /// <summary>
        /// May be null; every use goes through a null-conditional call or a type test.
        /// </summary>
        [SubMembersNeedDependencies]
        public IAcousticModelOptimizationSubFeature? AcousticModelOptimizationSubFeature { get; }

        #endregion Outbound

        #endregion Dependencies

        #region Properties

        #region IMeasuredRealEarDataFeature Support

        /// <summary>
        /// True exactly when an identifier provider was passed to the constructor, which is also
        /// exactly when the five modeling providers exist.
        /// </summary>
        public bool UsesRealEarModelingParameters { get; }

        /// <summary>
        /// All five curve properties return null on devices without modeling parameters, and their
        /// internal setters throw InvalidOperationException there; each setter raises its own
        /// ModelChanged.
        /// </summary>
        public Spectrum? RealEarCouplerDifferenceInsert
        {
            get
            {
                return GetRealEarModelingSpectrum(_realEarCouplerDifferenceInsertPvp);
            }

            internal set
            {
                SetRealEarModelingSpectrum(value, _realEarCouplerDifferenceInsertPvp);
            }
        }

        public Spectrum? RealEarUnaidedGain
        {
            get
            {
                return GetRealEarModelingSpectrum(_realEarUnaidedGainPvp);
            }

            internal set
            {
                SetRealEarModelingSpectrum(value, _realEarUnaidedGainPvp);
            }
        }

        public Spectrum? ResidualCavityCorrection
        {
            get
            {
                return GetRealEarModelingSpectrum(_residualCavityCorrectionPvp);
            }

            internal set
            {
                SetRealEarModelingSpectrum(value, _residualCavityCorrectionPvp);
            }
        }

        public Spectrum? VentInCorrection
        {
            get
            {
                return GetRealEarModelingSpectrum(_ventInPvp);
            }

            internal set
            {
                SetRealEarModelingSpectrum(value, _ventInPvp);
            }
        }

        public Spectrum? VentOutCorrection
        {
            get
            {
                return GetRealEarModelingSpectrum(_ventOutPvp);
            }

            internal set
            {
                SetRealEarModelingSpectrum(value, _ventOutPvp);
            }
        }

        /// <summary>
        /// Fixed to Broadband100 whenever modeling is supported, so every stored curve is read and
        /// written on that definition.
        /// </summary>
        public SpectrumDefinition? ModelingSpectrumDefinition
        {
            get
            {
                if (!UsesRealEarModelingParameters)
                {
                    return null;
                }

                return SpectrumDefinition.Broadband100;
            }
        }

        public AcousticModelOptimizationType SupportedAcousticModelOptimizationType { get; }

        #endregion IMeasuredRealEarDataFeature Support

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Clears the auto measurement data and, if present, the AMO data; the five modeling curves
        /// are left unchanged.
        /// </summary>
        public void ClearAllMeasuredData()
        {
            AutoRealEarMeasurementSubFeature.ClearAllMeasuredData();
            AcousticModelOptimizationSubFeature?.ClearAllMeasuredData();
        }

        /// <summary>
        /// Each non-null argument is written with its own ModelChanged suppressed, and one event is
        /// raised at the end, so a batch of up to five curves produces a single notification. That
        /// event is raised even when every argument is null.
        /// </summary>
        public void SetModelingParameters(Spectrum? realEarCouplerDifferenceInsert = null,
                                          Spectrum? realEarUnaidedGain = null,
                                          Spectrum? residualCavityCorrection = null,
                                          Spectrum? ventInCorrection = null,
                                          Spectrum? ventOutCorrection = null)
        {
            // Checked before any write, so on an unsupported device nothing is changed.
            if (!UsesRealEarModelingParameters)
            {
                throw new InvalidOperationException("Attempted to set real-ear modeling data on an unsupported device.");
            }

            if (realEarCouplerDifferenceInsert != null)
            {
                SetRealEarModelingSpectrum(realEarCouplerDifferenceInsert, _realEarCouplerDifferenceInsertPvp, true);
            }

            if (realEarUnaidedGain != null)
            {
                SetRealEarModelingSpectrum(realEarUnaidedGain, _realEarUnaidedGainPvp, true);
            }

            if (residualCavityCorrection != null)
            {
                SetRealEarModelingSpectrum(residualCavityCorrection, _residualCavityCorrectionPvp, true);
            }

            if (ventInCorrection != null)
            {
                SetRealEarModelingSpectrum(ventInCorrection, _ventInPvp, true);
            }

            if (ventOutCorrection != null)
            {
                SetRealEarModelingSpectrum(ventOutCorrection, _ventOutPvp, true);
            }

            ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
        }

        /// <summary>
        /// Writes one curve: rejects a missing provider, aligns the band count with
        /// ModelingSpectrumDefinition, bounds every value, stores the array and raises ModelChanged
        /// unless suppressed.
        /// </summary>
        private void SetRealEarModelingSpectrum(Spectrum? value, IParameterValueProvider<IReadOnlyList<double>>? parameterValueProvider, bool suppressModelChangedEvents = false)
        {
            if (parameterValueProvider == null)
            {
                throw new InvalidOperationException("Attempted to set real-ear modeling data on an unsupported device.");
            }

            // Interpolation runs only when the counts differ; a spectrum with the same count on
            // another definition is stored without remapping.
            if (value!.Count != ModelingSpectrumDefinition!.Count)
            {
                value = value.AdaptWithInterpolation(ModelingSpectrumDefinition,
                                                     InterpolationAlgorithm.Linear,
                                                     ExtrapolationMethod.None);
            }

            double[] originalValues = value.Values.ToArray();
            double[] values = new double[originalValues.Length];
            // Each value is bounded on its own; for example, with bounds -10 and 30, the values
            // 35, 12 and -15 are stored as 30, 12 and -10.
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] = originalValues[i].LimitByBound(_minimumModelingParameterValue,
                                                           _maximumModelingParameterValue);
            }

            parameterValueProvider!.ParameterValue = values;

            if (!suppressModelChangedEvents)
            {
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        /// <summary>
        /// Returns null when the curve has no provider, and otherwise a new Spectrum on
        /// ModelingSpectrumDefinition on every call, with no caching.
        /// </summary>
        private Spectrum? GetRealEarModelingSpectrum(IParameterValueProvider<IReadOnlyList<double>>? parameterValueProvider)
        {
            if (parameterValueProvider == null)
            {
                return null;
            }

            return new Spectrum(parameterValueProvider!.ParameterValue, ModelingSpectrumDefinition);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// While deserializing, a sub-feature change is not forwarded but recorded in
        /// _hasModelChangedFromDeserialization; otherwise the sub-feature's event args are passed
        /// on unchanged.
        /// </summary>
        private void OnSubFeatureModelingChanged(object? sender, ModelChangedEventArgs e)
        {
            if (_deserializationNotifier!.IsDeserializing)
            {
                _hasModelChangedFromDeserialization = true;
                return;
            }

            ModelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only marks the pending flag during deserialization; outside it, the setters raise
        /// ModelChanged themselves, so nothing else is done here.
        /// </summary>
        private void AnyModelingParameterValueChanged(object? sender, ParameterValueChangedEventArgs e)
        {
            if (_deserializationNotifier!.IsDeserializing)
            {
                _hasModelChangedFromDeserialization = true;
            }
        }

        /// <summary>
        /// Raises at most one global ModelChanged per deserialization, however many changes were
        /// recorded; the flag is reset before raising, so a handler already sees it cleared.
        /// </summary>
        private void DeserializationNotifierOnDeserializationCompleted(object? sender, EventArgs e)
        {
            if (_hasModelChangedFromDeserialization)
            {
                _hasModelChangedFromDeserialization = false;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        #endregion Private Methods

        #region IFeature Support

        public event EventHandler<ModelChangedEventArgs>? ModelChanged;

        #endregion IFeature Support

        #region Constructors

        /// <summary>
        /// Without an identifier provider the factory is not used and the bounds keep their default
        /// values; those values are never read, because every write throws first.
        /// </summary>
        public MeasuredRealEarDataFeature(IAutoRealEarMeasurementSubFeature autoRemSubFeature,
                                          IAcousticModelOptimizationSubFeature? amoSubFeature,
                                          AcousticModelOptimizationType supportedAmoType,
                                          IRealEarModelingParameterIdentifierProvider? realEarModelingParameterIdentifierProvider,
                                          IParameterValueProviderFactory parameterValueProviderFactory,
                                          double minimumModelingParameterValue,
                                          double maximumModelingParameterValue)
        {
            AutoRealEarMeasurementSubFeature = autoRemSubFeature.ThrowIfNull(nameof(autoRemSubFeature));
            AcousticModelOptimizationSubFeature = amoSubFeature;
            SupportedAcousticModelOptimizationType = supportedAmoType;

            if (realEarModelingParameterIdentifierProvider != null)
            {
                UsesRealEarModelingParameters = true;

                parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
                _realEarCouplerDifferenceInsertPvp =
                    parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(realEarModelingParameterIdentifierProvider.RealEarToCouplerDifferenceParameterIdentifier,
                                                                                                      ParameterPermission.Product,
                                                                                                      true);
                // Each modeling provider is subscribed as soon as it is created, unlike the
                // sub-feature events, so changes to any of the five curves during deserialization
                // are tracked.
                _realEarCouplerDifferenceInsertPvp!.ParameterValueChanged += AnyModelingParameterValueChanged;
                _realEarUnaidedGainPvp =
                    parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(realEarModelingParameterIdentifierProvider.RealEarUnaidedGainParameterIdentifier,
                                                                                                      ParameterPermission.Product,
                                                                                                      true);

                _realEarUnaidedGainPvp!.ParameterValueChanged += AnyModelingParameterValueChanged;

                _residualCavityCorrectionPvp =
                    parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(realEarModelingParameterIdentifierProvider.ResidualCavityCorrectionParameterIdentifier,
                                                                                                      ParameterPermission.Product,
                                                                                                      true);

                _residualCavityCorrectionPvp!.ParameterValueChanged += AnyModelingParameterValueChanged;

                _ventInPvp =
                    parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(realEarModelingParameterIdentifierProvider.VentInCorrectionParameterIdentifier,
                                                                                                      ParameterPermission.Product,
                                                                                                      true);

                _ventInPvp!.ParameterValueChanged += AnyModelingParameterValueChanged;

                _ventOutPvp =
                    parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(realEarModelingParameterIdentifierProvider.VentOutCorrectionParameterIdentifier,
                                                                                                      ParameterPermission.Product,
                                                                                                      true);

                _ventOutPvp!.ParameterValueChanged += AnyModelingParameterValueChanged;

                _minimumModelingParameterValue = minimumModelingParameterValue;
                _maximumModelingParameterValue = maximumModelingParameterValue;
            }
            else
            {
                UsesRealEarModelingParameters = false;
            }
        }

        #endregion Constructors

        #region IDependencyResolutionListener Support

        /// <summary>
        /// The auto sub-feature exposes ModelChanged through its interface; the AMO sub-feature is
        /// subscribed only if it implements IModelChangeNotifier.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _deserializationNotifier!.DeserializationCompleted += DeserializationNotifierOnDeserializationCompleted;
            AutoRealEarMeasurementSubFeature.ModelChanged += OnSubFeatureModelingChanged;
            if (AcousticModelOptimizationSubFeature is IModelChangeNotifier amoModelChangeNotifier)
            {
                amoModelChangeNotifier.ModelChanged += OnSubFeatureModelingChanged;
            }
        }

        #endregion IDependencyResolutionListener Support

        #region Fields

        private readonly IParameterValueProvider<IReadOnlyList<double>>? _realEarCouplerDifferenceInsertPvp;
        private readonly IParameterValueProvider<IReadOnlyList<double>>? _realEarUnaidedGainPvp;
        private readonly IParameterValueProvider<IReadOnlyList<double>>? _residualCavityCorrectionPvp;
        private readonly IParameterValueProvider<IReadOnlyList<double>>? _ventInPvp;
        private readonly IParameterValueProvider<IReadOnlyList<double>>? _ventOutPvp;

        private readonly double _minimumModelingParameterValue;
        private readonly double _maximumModelingParameterValue;
        /// <summary>
        /// Set when any change arrives during deserialization, then cleared and acted on in
        /// DeserializationNotifierOnDeserializationCompleted.
        /// </summary>
        private bool _hasModelChangedFromDeserialization;

        #endregion Fields
    }
}

/*
 * Keeps the noise generator level in step with the fit type, while subclasses decide how the fit
 * type parameter is stored. One of the two initialization methods must run first to record a
 * default level and the fit type it belongs to. Until then both setters throw. The level is
 * managed only when a noise generator parameter name was given.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType
{
    public abstract class FitTypeParameterProcessorBase : IFitTypeParameterProcessor
    {
        private readonly IParameterValueProvider<IAcousticValuePair<double>> _noiseGeneratorLevelPvp;
        private bool _isInitialized;
        private double _defaultAcousticLevelForDefaultFitType;
        private FitType _fitTypeForDefaultLevel;

        protected abstract FitType FitType { get; set; }

        public FitTypeParameterProcessorBase(IParameterValueProviderFactory pvpFactory, string noiseGeneratorLevelParameterName)
        {
            pvpFactory.ThrowIfNull(nameof(pvpFactory));
            if (!string.IsNullOrEmpty(noiseGeneratorLevelParameterName))
            {
                _noiseGeneratorLevelPvp = pvpFactory.CreateAcousticParameterValueProvider<double>(ParameterIdentifier.Parse(noiseGeneratorLevelParameterName));
            }
        }

        /// <summary>
        /// Sets the level from the new fit type before writing the fit type, so the level follows
        /// the requested value rather than the stored one.
        /// </summary>
        public void SetParametersDependentOnFitType(FitType newFitType)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Acoustic option feature is an invalid state.");
            }

            if (_noiseGeneratorLevelPvp != null)
            {
                SetNoiseGeneratorLevel(newFitType);
            }

            FitType = newFitType;
        }

        /// <summary>
        /// Changes only the fit type parameter and leaves the noise generator level as it is.
        /// </summary>
        public void SetFitType(FitType fitType)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Acoustic option feature is an invalid state.");
            }

            if (FitType != fitType)
            {
                FitType = fitType;
            }
        }

        public void InitializeFactoryDefaultNoiseGeneratorLevel(double defaultAcousticNoiseGeneratorLevel, FitType fitTypeForDefaultLevel)
        {
            _defaultAcousticLevelForDefaultFitType = defaultAcousticNoiseGeneratorLevel;
            _fitTypeForDefaultLevel = fitTypeForDefaultLevel;
            _isInitialized = true;
        }

        /// <summary>
        /// Records the initial pair, then sets the level from the fit type currently read from the
        /// parameter, not from initialFitType. It never writes the fit type.
        /// </summary>
        public void SetInitialValuesForNewMatrix(FitType initialFitType, double initialNoiseGeneratorLevel)
        {
            InitializeFactoryDefaultNoiseGeneratorLevel(initialNoiseGeneratorLevel, initialFitType);
            if (_noiseGeneratorLevelPvp != null)
            {
                SetNoiseGeneratorLevel(FitType);
            }
        }

        private void SetNoiseGeneratorLevel(FitType newFitType)
        {
            // For example, with a default level of 20 recorded for Open, switching to Occluded
            // gives 20 + 5 = 25, and switching back to Open gives 20. With the default recorded
            // for Occluded, the offset is -5 instead.
            var deltaLevel = _fitTypeForDefaultLevel == FitType.Open ? 5 : -5;
            var fitTypeAdjustment = (newFitType == _fitTypeForDefaultLevel) ? 0 : deltaLevel;
            var newNoiseGenLevel = _defaultAcousticLevelForDefaultFitType + fitTypeAdjustment;

            // The level is written only when it changes.
            if (_noiseGeneratorLevelPvp.ParameterValue.AcousticValue != newNoiseGenLevel)
            {
                _noiseGeneratorLevelPvp.ParameterValue.AcousticValue = newNoiseGenLevel;
            }
        }
    }
}

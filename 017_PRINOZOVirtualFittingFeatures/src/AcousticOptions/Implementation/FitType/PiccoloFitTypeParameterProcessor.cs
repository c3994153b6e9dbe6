/*
 * Fit type processor that stores the fit type as a string parameter. It reads the value by
 * wrapping the string in a new FitType and writes it by converting the FitType back to a string;
 * noise generator handling comes from the base class.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType
{
    public class PiccoloFitTypeParameterProcessor : FitTypeParameterProcessorBase
    {
        private readonly IParameterValueProvider<string> _fitTypePvp;

        protected override FitType FitType
        {
            get => new FitType(_fitTypePvp.ParameterValue);
            set => _fitTypePvp.ParameterValue = (string)value;
        }

        /// <summary>
        /// The base constructor runs first and may create the noise generator provider; a null fit
        /// type parameter name throws before the fit type provider exists.
        /// </summary>
        public PiccoloFitTypeParameterProcessor(IParameterValueProviderFactory pvpFactory, string fitTypeParameterName, string noiseGeneratorLevelParameterName)
            : base(pvpFactory, noiseGeneratorLevelParameterName)
        {
            pvpFactory.ThrowIfNull(nameof(pvpFactory));
            fitTypeParameterName.ThrowIfNull(nameof(fitTypeParameterName));
            _fitTypePvp = pvpFactory.CreateParameterValueProvider<string>(ParameterIdentifier.Parse(fitTypeParameterName));
        }
    }
}

/*
 * Fit type processor that stores the fit type as a bool parameter. True reads as Open and false as
 * Occluded; writing Open stores true, and writing any other fit type stores false.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType
{
    public class SSIFitTypeParameterProcessor : FitTypeParameterProcessorBase
    {
        private readonly IParameterValueProvider<bool> _fitTypePvp;

        protected override FitType FitType
        {
            get => _fitTypePvp.ParameterValue ? FitType.Open : FitType.Occluded;
            set => _fitTypePvp.ParameterValue = (value == FitType.Open);
        }

        /// <summary>
        /// The noise generator name is optional; leaving it null means the base class manages no
        /// noise level.
        /// </summary>
        public SSIFitTypeParameterProcessor(IParameterValueProviderFactory pvpFactory, string fitTypeParameterName, string noiseGeneratorLevelParameterName = null)
            : base(pvpFactory, noiseGeneratorLevelParameterName)
        {
            pvpFactory.ThrowIfNull(nameof(pvpFactory));
            fitTypeParameterName.ThrowIfNull(nameof(fitTypeParameterName));

            _fitTypePvp = pvpFactory.CreateParameterValueProvider<bool>(ParameterIdentifier.Parse(fitTypeParameterName));
        }
    }
}

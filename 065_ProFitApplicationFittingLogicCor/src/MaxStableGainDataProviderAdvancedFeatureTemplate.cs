using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Feature Template for system settings used by advanced/interactive systems.
    /// This class uses the system's max stable gain to calculate max stable gain
    /// </summary>
    internal class MaxStableGainDataProviderAdvancedFeatureTemplate : MaxStableGainDataProviderFeatureTemplateBase
    {
        /// <summary>
        /// Creates a new instance of the advanced MaxStableGainDataProviderSystemSettingsFeatureTemplate class
        /// </summary>
        public MaxStableGainDataProviderAdvancedFeatureTemplate(MaxStableGainDataProvider maxStableGainDataProvider)
            : base(maxStableGainDataProvider)
        {
            // Raises the platform max stable gain by 3 for advanced systems; the base class
            // defaults this correction to 0.
            _MaxStableGainAdditionalCorrection = 3;
        }
    }
}

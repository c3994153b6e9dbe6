/*
 * Exposes the self-check stimulus level as a read-only acoustic value pair. It reads the value
 * through the parameter value provider given at construction, each time the property is accessed.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.SelfCheck.Implementation
{
    /// <summary>
    /// Self check feature.
    /// </summary>
    public class SelfCheckFeature : ISelfCheckFeature
    {
        #region Fields
        #nullable disable
        /// <summary>
        /// Nullable checking is off here; the constructor's null check is what keeps this field
        /// set.
        /// </summary>
        private readonly IParameterValueProvider<IAcousticValuePair<double>> _selfCheckStimulusLevelValueProvider;
        #nullable enable
        #endregion

        #region Construction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="selfCheckStimulusLevelValueProvider">The <see cref="IParameterValueProvider{T}"/> of getting and setting the self check level parameter value.</param>
        public SelfCheckFeature(IParameterValueProvider<IAcousticValuePair<double>> selfCheckStimulusLevelValueProvider)
        {
            // ThrowIfNull returns its argument, so the check and the assignment happen in one step
            // and a null provider never reaches the field.
            _selfCheckStimulusLevelValueProvider = selfCheckStimulusLevelValueProvider.ThrowIfNull(nameof(selfCheckStimulusLevelValueProvider));
        }
        #endregion

        #region ISelfCheckFeature Implementation
        /// <inheritdoc />
        public IReadOnlyAcousticValuePair<double> SelfCheckStimulusLevel => _selfCheckStimulusLevelValueProvider.ParameterValue.ToReadOnly();
        #endregion
    }
}

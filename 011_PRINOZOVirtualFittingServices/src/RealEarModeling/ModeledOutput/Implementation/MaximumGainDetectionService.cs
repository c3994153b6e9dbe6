namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using System.Collections.Generic;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Services.Framework;

    /// <summary>
    ///     A Virtual Fitting Service used to interact with all the MaximumGainDetectionServicePreset in the device solution
    ///     space.
    /// </summary>
    public class MaximumGainDetectionService : ComponentWithPresetsBase<IMaximumGainDetectionServicePreset>, IMaximumGainDetectionService
    {
        /// <summary>
        ///     A constructor that takes in an array of MaximumGainDetectionServicePreset.
        /// </summary>
        /// <param name="servicePresets"> The hardware specific MaximumGainDetectionServicePreset in the device solution space.</param>
        public MaximumGainDetectionService(IEnumerable<IMaximumGainDetectionServicePreset> servicePresets) : base(servicePresets)
        {
        }
    }
}

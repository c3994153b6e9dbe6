using System;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// The average modeled 2cc gain of a product channel at one input level.
    /// </summary>
    public interface IModeledResponseProvider
    {
        event EventHandler<ModelChangedEventArgs> ModelChanged;

        double GetModeled2ccAverageGainLevel(int presetIndex, int productChannelIndex);

        /// <summary>
        /// Reads the model of another hearing aid (a clone) from now on.
        /// </summary>
        void UpdateModelingResponseService(IModelingResponseService modelingResponseService);
    }
}

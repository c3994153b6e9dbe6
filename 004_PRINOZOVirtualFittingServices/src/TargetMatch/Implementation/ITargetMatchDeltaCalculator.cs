using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Measures how far a response lies from the target in a channel, and the gain step that brings it closer.
    /// </summary>
    public interface ITargetMatchDeltaCalculator
    {
        double CalculateRmsForChannelWidthPlusSiblings(Spectrum responseSpectrum, Spectrum targetSpectrum, int channelIndex, int siblingChannelDistance);

        int CalculateChannelNextMovement(Spectrum responseSpectrum, Spectrum targetSpectrum, int channelIndex);
    }
}

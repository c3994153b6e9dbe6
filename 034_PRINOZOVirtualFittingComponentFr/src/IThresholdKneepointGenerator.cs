using System.Collections.Generic;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
    /// <summary>
    /// Produces the threshold kneepoints of a listening program, one per MECO channel, for an input level.
    /// </summary>
    public interface IThresholdKneepointGenerator
    {
        IReadOnlyList<double> GenerateThresholds(bool isNonAcoustic, bool isMusic, int level, IElectroAcousticModel electroAcousticModel, IModelSpectrumProvider modelSpectrumProvider,
            IInputStimulusDataProvider inputStimulusDataProvider, IAcousticViewConversionDataProvider acousticViewConversionDataProvider, IHearingAidConfiguration hearingAidConfiguration,
            IAcousticOptionsFeature acousticOptionsFeature, IChannelConfiguration channelConfiguration);
    }
}

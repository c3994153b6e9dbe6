using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations.Factory;
using PRINOZO.Common.EAModel.Implementation.Factory;

namespace PRINOZO.App.HearingAid.PC.Discovery;

/// <summary>
/// Desktop electroacoustic model discovery, built from a fixed list like the feature and service
/// discovery of this edition: the model's component factories are not found by scanning.
/// </summary>
public class PCElectroAcousticModelDiscoveryMechanism : ManualComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext>
{
    public PCElectroAcousticModelDiscoveryMechanism()
        : base(GetPcModelFactories()) { }

    private static IReadOnlyList<ComponentFactory<EAModelCreationContext>> GetPcModelFactories()
    {
        return new List<ComponentFactory<EAModelCreationContext>>
        {
            new AcousticEnumToTranslatorTypeMapFactory(),
            new AcousticParamNameToDefinitionMapFactory(),
            new AcousticValuePairGeneratorFactory(),
            new FourSegmentConstantSetFactory(),
            new FourSegmentModelCalculationsFactory(),
            new FourSegmentModelSpectrumProviderFactory(),
            new FourSegmentModelStagesFactory(),
            new MicrophoneCalibrationFactory()
        };
    }
}

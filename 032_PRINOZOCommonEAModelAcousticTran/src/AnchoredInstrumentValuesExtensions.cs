using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations.Factory;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// Takes anchored values to digital ones where no electro-acoustic model is at hand.
    /// </summary>
    public static class AnchoredInstrumentValuesExtensions
    {
        /// <summary>
        /// Keeps the values that are stored digitally: parameters that the acoustic parameter map of the common data
        /// path anchors acoustically are left out, since only a model turns them into digital values.
        /// </summary>
        public static DigitalInstrumentValues ToDigitalValuesExcludingAcoustic(this AnchoredInstrumentValues anchoredInstrumentValues,
            FirmwareConfigurationVersion firmwareConfigurationVersion, ICommonDataPath commonDataPath)
        {
            var paramNameToDefinitionMap = (IAcousticParamNameToDefinitionMap)new AcousticParamNameToDefinitionMapFactory()
                .CreateComponent(new EAModelCreationContext(firmwareConfigurationVersion));
            DependencyResolver.ResolveSingle(paramNameToDefinitionMap, new[] { commonDataPath });

            var definitions = paramNameToDefinitionMap.ParamNameToDefinitionMap;
            return new DigitalInstrumentValues(anchoredInstrumentValues.Where(kvp =>
                !(definitions.TryGetValue(kvp.Key.Name, out var definition) &&
                  definition.AnchoredAcousticProperty == AnchoredAcousticProperty.Acoustic)));
        }
    }
}

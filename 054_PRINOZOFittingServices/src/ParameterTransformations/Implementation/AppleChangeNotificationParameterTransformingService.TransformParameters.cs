using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.ParameterTransformations.Implementation
{
    /// <summary>
    /// The other half of the service (written from its fields and its sibling
    /// <see cref="AppleChangeEnvironmentUpdatingService"/>): when the values about to be written change which memories
    /// are enabled, the aid's active program versions are raised by one, so that a paired phone reads the memories anew.
    /// </summary>
    public partial class AppleChangeNotificationParameterTransformingService
    {
        public ReadOnlyModeledInstrumentValues TransformParameters(ReadOnlyModeledInstrumentValues instrumentValues)
        {
            if (instrumentValues == null || !instrumentValues.Keys.Any(parameterIdentifier => parameterIdentifier.Name == MemoryEnableParameterName))
            {
                return instrumentValues;
            }

            var versionParameters = ActiveProgramVersionParameters.Where(_digitalParameterAccess.AvailableSimpleParameterNames.Contains).ToList();
            if (versionParameters.Count == 0)
            {
                return instrumentValues;
            }

            foreach (var version in _digitalParameterAccess.ReadValues(versionParameters))
            {
                instrumentValues[version.Key] = Convert.ToInt32(version.Value) + 1;
            }

            return instrumentValues;
        }
    }
}

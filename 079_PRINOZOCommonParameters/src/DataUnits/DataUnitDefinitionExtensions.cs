/*
 * Builds a System.Version from major and minor, e.g. 2 and 1 give 2.1. Negative parts throw.
 */
using System;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    public static class DataUnitDefinitionExtensions
    {
        public static Version Version(this IDataUnitDefinition dataUnitDefinition) => new Version(dataUnitDefinition.Major, dataUnitDefinition.Minor);
    }
}

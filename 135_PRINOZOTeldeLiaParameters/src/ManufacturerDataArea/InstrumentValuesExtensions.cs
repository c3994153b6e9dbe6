/*
 * Reads the CROS device type from instrument values and returns null when its key is absent.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using System;
    using System.Globalization;
    using PRINOZO.Common.ComponentFramework.Data;

    public static class InstrumentValuesExtensions
    {
        public static CrosDeviceType? GetCrosDeviceType(this InstrumentValues instrumentValues)
        {
            if (instrumentValues.ContainsKey((ParameterIdentifier)"MDA_CROS/BiCROSDeviceType"))
            {
                // Convert.ToInt32 throws for non-numeric text. An integer outside the named
                // members still casts to a CrosDeviceType value.
                return (CrosDeviceType)Convert.ToInt32(
                    instrumentValues[(ParameterIdentifier)"MDA_CROS/BiCROSDeviceType"],
                    CultureInfo.InvariantCulture);
            }

            return null;
        }
    }
}

/*
 * Builds a device image from a firmware control's components. When no instrument values are
 * supplied, it reads them through the control's digital parameter access first.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareControl
{
    public static class FirmwareControlExtensions
    {
        public static IDeviceImage CreateDeviceImage(this IFirmwareControl firmwareControl, DigitalInstrumentValues instrumentValues = null)
        {
            // Get instrument values if not supplied
            instrumentValues = instrumentValues ?? firmwareControl.GetComponent<IDigitalParameterAccess>().ReadValues(true, false);

            // Get an object capable of creating a device image
            var converter = firmwareControl.GetComponent<IDeviceImageConverter>();
            // The instrument values are read before this check, so the device read happens even
            // when no converter exists and an InvalidOperationException naming the interface
            // follows.
            if (converter == null)
                throw new InvalidOperationException($"{nameof(IDeviceImageConverter)} not found in the firmware control.");

            // Create a device image
            return converter.ConvertToDeviceImage(instrumentValues);
        }
    }
}

/*
 * Builds a deprecated command that writes one ADC offset trim value into a manufacturing data
 * element, after checking the element and the value and encoding the value as bytes.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    public static class SystemWriteDeviceManufacturingDataCommandFactoryExtensions
    {
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteAdcOffsetTrimCommand(this ISystemWriteDeviceManufacturingDataCommandFactory commandFactory, DeviceManufacturingDataElement dataElement, int adcOffsetTrimValue)
        {
            // The element is checked before the value, so a wrong element throws
            // InvalidOperationException even when the value is in range.
            if(!dataElement.IsAdcOffsetTrim())
            {
                throw new InvalidOperationException(string.Format("The {0} method only supports writing to ADC offset trim data elements, but {1} was provided.", nameof(CreateWriteAdcOffsetTrimCommand), dataElement));
            }

            // The range -2048 to 2047 is the full signed 12-bit range, from -2^11 to 2^11 - 1.
            adcOffsetTrimValue.ThrowIfOutOfBounds(nameof(adcOffsetTrimValue), -2048, 2047);
            // The value is encoded by an integer definition built with 12 and the same -2048..2047
            // bounds; the first two encoded bytes are dropped and the rest reversed before the
            // factory receives them.
            var dataBytes = ((ElementDefinition<int>)new IntegerElementDefinition(0, 0, 0, 0, 12, true, -2048, 2047, false, false))
                                .EncodeValue(adcOffsetTrimValue, null)
                                .Skip(2)
                                .Reverse()
                                .ToArray();

            return commandFactory.CreateCommand(dataElement, dataBytes);
        }
    }
}

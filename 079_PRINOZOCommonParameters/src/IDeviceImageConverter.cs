/*
 * Turns a DigitalInstrumentValues set into an IDeviceImage, leaving the mapping to each
 * implementation.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters
{
    public interface IDeviceImageConverter
    {
        IDeviceImage ConvertToDeviceImage(DigitalInstrumentValues instrumentValues);
    }
}

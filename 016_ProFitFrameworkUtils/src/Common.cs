using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;

namespace ProFit.Framework.Utils
{
    /// <summary>
    /// Helpers shared by the device update processes.
    /// </summary>
    public static class Common
    {
        private static readonly ParameterIdentifier BleManufacturerName = new ParameterIdentifier(Context.BleSystem, "ManufacturerName");

        private static readonly ParameterIdentifier BleModelNumber = new ParameterIdentifier(Context.BleSystem, "ModelNumber");

        /// <summary>
        /// Sets the manufacturer and model the aid reports over BLE to the brand and marketed
        /// product name of its marketed configuration.
        /// </summary>
        public static void UpdateBleManufacturerDetailsFromMarketedConfigInfo(DigitalInstrumentValues digitalInstrumentValues, string brand, string marketedProductName)
        {
            digitalInstrumentValues[BleManufacturerName] = brand;
            digitalInstrumentValues[BleModelNumber] = marketedProductName;
        }
    }
}

/*
 * Holds the fields written to and read from the device backup file: the code version that wrote
 * it, the update path's label, urgency, source and target firmware versions, the marketed
 * configurations, and the backed-up instrument values.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using Newtonsoft.Json;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup
{
    public class DeviceBackupEntity
    {
        public Version CodeVersion { get; set; }

        public string LabelStringKey { get; set; }

        public UpdateUrgency Urgency { get; set; }

        public FirmwareVersion SourceFirmwareVersion { get; set; }

        public FirmwareVersion TargetFirmwareVersion { get; set; }

        /// <summary>
        /// Serialized through InstrumentValuesJsonConverter rather than Json.NET's default
        /// handling.
        /// </summary>
        [JsonConverter(typeof(InstrumentValuesJsonConverter<DigitalInstrumentValues>))]
        public DigitalInstrumentValues DigitalInstrumentValues { get; set; }

        public TeldeLia.Definition.ProductStructures.IMarketedHearingAidConfiguration SourceMarketedHearingAidConfiguration { get; set; }
        public TeldeLia.Definition.ProductStructures.IMarketedHearingAidConfiguration TargetMarketedHearingAidConfiguration { get; set; }
    }
}

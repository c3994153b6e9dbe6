 /*
  * Holds the three values decoded from the versions characteristic; each field is readonly and set
  * once by the constructor.
  */
 using PRINOZO.Common.Definition.FirmwareStructures;
using System;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class VersionsCharacteristicData
    {
        public readonly FirmwareVersion FirmwareVersion;
        public readonly FirmwareConfigurationVersion FirmwareConfigurationVersion;
        /// <summary>
        /// When built by the versions parser this comes from a single byte, so it lies in 0 to 255.
        /// </summary>
        public readonly int ApplicationId;

        public VersionsCharacteristicData(FirmwareVersion firmwareVersion, FirmwareConfigurationVersion firmwareConfigurationVersion, int applicationId)
        {
            FirmwareVersion = firmwareVersion;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            ApplicationId = applicationId;
        }
    }
}

using System;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// <see cref="UpdateTypes" />  extensions to support a change to the <see cref="UpdateTypes" />  implementation.
    /// </summary>
    public static class UpdateTypeExtensions
    {
        /// <summary>
        /// Flag to indicate whether the Update Type disposes the Device Connection after the Update is completed.
        /// </summary>
        /// <param name="updateType">the update type</param>
        /// <returns>whether the update type includes a firmware update.</returns>
        public static bool DisposesDeviceConnection(this UpdateTypes updateType)
        {
            // Any update type that includes the Firmware flag, even alongside other flags,
            // disposes the connection.
            return updateType.HasFlag(UpdateTypes.Firmware);
        }
    }
}

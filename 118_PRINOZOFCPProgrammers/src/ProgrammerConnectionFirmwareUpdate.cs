/*
 * Runs a firmware update check for one programmer type. It builds the folder <common data
 * path>/Programmers/<type>, asks a finder delegate whether firmware is there, and only then calls
 * the update delegate, logging each outcome.
 */
namespace PRINOZO.FCP.Programmers
{
    using System.Globalization;
    using System.IO;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Logging;

    public static class ProgrammerConnectionFirmwareUpdate
    {
        public delegate bool FirmwareFileFinderFunc(string firmwarePath);

        public delegate bool UpdateFirmwareFunc(string firmwarePath);

        /// <summary>
        /// Matches FirmwareFileFinderFunc, so it can be passed as the finder when the folder's
        /// existence is enough.
        /// </summary>
        public static bool DoesFirmwareUpdateDirectoryExist(string firmwarePath)
        {
            return Directory.Exists(firmwarePath);
        }

        public static void UpdateFirmwareIfOutOfDate(UpdateFirmwareFunc firmwareUpdateStrategy, FirmwareFileFinderFunc firmwareFileFinderFunc, string programmerType, ICommonDataPath commonDataPath, ICategorizedLogger logger)
        {
            if (commonDataPath == null)
            {
                throw new System.ArgumentNullException("commonDataPath");
            }

            var firmwarePath = commonDataPath.GetCommonDataPath();
            // For example, a common data path C:\Data and type X give C:\Data\Programmers\X.
            firmwarePath = Path.Combine(firmwarePath, "Programmers", programmerType);
            if (firmwareFileFinderFunc(firmwarePath))
            {
                logger.Info(string.Format(CultureInfo.InvariantCulture, "Checking for new {0} firmware.", programmerType));

                // A true result means the strategy updated the firmware, which is logged at
                // warning level.
                if (firmwareUpdateStrategy(firmwarePath))
                {
                    logger.Warn(string.Format(CultureInfo.InvariantCulture, "{0} firmware has been updated.", programmerType));
                }
            }
            else
            {
                logger.Warn(
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Looking for {0} firmware, but the path provided does not exist:{1}{2}",
                    programmerType,
                    System.Environment.NewLine,
                    firmwarePath
                ));
            }
        }
    }
}

/*
 * Carries the firmware configuration version and a logger to model component factories, which use
 * it both to decide whether they support the configuration and to create their components.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel
{
    public class EAModelCreationContext
    {


        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        public Logger Logger { get; }

        public EAModelCreationContext(FirmwareConfigurationVersion firmwareConfigurationVersion, Logger logger = null)
        {
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            Logger = logger ?? Logger.Common();
        }
    }
}

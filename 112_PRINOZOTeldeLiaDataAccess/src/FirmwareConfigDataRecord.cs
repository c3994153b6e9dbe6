/*
 * Holds a firmware configuration string and a 64-bit interface version number. Each is exposed as
 * a parsed value that is computed on first read and then kept.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class FirmwareConfigDataRecord
    {
        private FirmwareConfigurationVersion? _firmwareConfiguration;

        public string FirmwareConfigurationString { get; set; }

        public FirmwareConfigurationVersion FirmwareConfiguration
        {
            get
            {
                // The assignment inside ?? parses only on the first read. Setting
                // FirmwareConfigurationString afterwards does not change the stored result.
                return _firmwareConfiguration ?? (_firmwareConfiguration = FirmwareConfigurationVersion.Parse(FirmwareConfigurationString));
            }
        }

        public long LogicalParameterInterfaceVersionInt64 { get; set; }

        private LogicalParameterInterfaceVersion? _logicalParameterInterfaceVersion;

        public LogicalParameterInterfaceVersion LogicalParameterInterfaceVersion
        {
            get
            {
                // Uses the same caching: the value is converted from the Int64 on first read and
                // reused after that.
                return _logicalParameterInterfaceVersion ?? (_logicalParameterInterfaceVersion = LogicalParameterInterfaceVersion.FromInt64(LogicalParameterInterfaceVersionInt64));
            }
        }
    }
}

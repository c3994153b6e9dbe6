/*
 * Stores a version as a raw long and converts it with FromInt64 on first read, caching the
 * resulting object.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class LogicalParameterInterfaceVersionDataRecord
    {
        private LogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;

        public long LogicalParameterInterfaceVersionInt64 { get; set; }

        /// <summary>
        /// The first read fixes the cached object, and setting
        /// LogicalParameterInterfaceVersionInt64 afterwards leaves it unchanged.
        /// </summary>
        public LogicalParameterInterfaceVersion LogicalParameterInterfaceVersion =>
            _logicalParameterInterfaceVersion ?? (_logicalParameterInterfaceVersion = LogicalParameterInterfaceVersion.FromInt64(LogicalParameterInterfaceVersionInt64));
    }
}

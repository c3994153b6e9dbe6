/*
 * Two logical parameter interface versions share a family when DeviceClass and Family both match;
 * other members are ignored.
 */
namespace PRINOZO.Common.Definition.FirmwareStructures
{
    public static class LogicalParameterInterfaceVersionExtensions
    {
        public static bool AreLpiVersionsTheSameFamily(this ILogicalParameterInterfaceVersion version, ILogicalParameterInterfaceVersion otherVersion)
        {
            return version.DeviceClass == otherVersion.DeviceClass && version.Family == otherVersion.Family;
        }
    }
}

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.GeneratedProtocolExtendedImplementations.Lpi
{
    /// <summary>Protocol extension methods for LPI commands.</summary>
    public static class LpiProtocolExtensionMethods
    {
        /// <summary>
        /// Converts the <see cref="ILpiGetVersionV1Response" /> to <see cref="ILogicalParameterInterfaceVersion" />.
        /// </summary>
        public static ILogicalParameterInterfaceVersion ToVersion(this ILpiGetVersionV1Response response)
        {
            // Every field is widened to int; the argument order fixes which field lands in each
            // constructor slot, so it must match the version type.
            return new LogicalParameterInterfaceVersion((int)response.DeviceClass, (int)response.LpiFamily, (int) response.Major, (int) response.Minor, (int) response.Identifier);
        }
    }
}

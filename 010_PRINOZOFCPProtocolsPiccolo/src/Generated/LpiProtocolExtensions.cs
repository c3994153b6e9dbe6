/*
 * Converts a get-version response into a logical parameter interface version, casting its device
 * class, family, major, minor and identifier fields to int and passing them in that order.
 */
using PRINOZO.Common.Definition.FirmwareStructures;



namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public static class LpiProtocolExtensions
    {
        public static ILogicalParameterInterfaceVersion ToLpiVersion(
                this ILpiGetVersionV1Response getVersionResponse)
        {
            return new LogicalParameterInterfaceVersion(
                (int)getVersionResponse.DeviceClass,
                (int)getVersionResponse.LpiFamily,
                (int)getVersionResponse.Major,
                (int)getVersionResponse.Minor,
                (int)getVersionResponse.Identifier);
        }
    }
}

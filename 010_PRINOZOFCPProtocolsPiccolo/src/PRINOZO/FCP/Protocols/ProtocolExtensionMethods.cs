/*
 * Reads version information from a protocol. Depending on the protocol's runtime type, it uses
 * either a Piccolo service call or the generic command component.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols
{
    public static class ProtocolExtensionMethods
    {
        public static Task<FirmwareConfigurationVersion> GetFirmwareConfigVersionAsync(this IProtocol protocol, bool forceRead = false)
        {
            // A protocol that is not Piccolo falls back to the IFirmwareConfigurationCommand
            // component, while a Piccolo one reads fitting compatibility instead; forceRead is
            // passed through on both paths.
            var piccolo = protocol as IPiccoloProtocol;
            if (piccolo == null)
            {
                return protocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersionAsync(forceRead);
            }
            return piccolo.Services.Programming.Device.GetFittingCompatibilityV1.GetFittingCompatibilityAsync(forceRead);
        }

        public static async Task<ILogicalParameterInterfaceVersion> GetLogicalParameterInterfaceVersionFromLiveAidAsync(this IPiccoloProtocol piccolo, bool forceRead = false)
        {
            var lpiVersion = (await piccolo.Services.Programming.Lpi.GetVersionV1.GetVersionAsync(forceRead).ConfigureAwait(false));
            // Converts the raw LPI version reply into the ILogicalParameterInterfaceVersion form.
            return lpiVersion.ToLpiVersion();
        }
    }
}

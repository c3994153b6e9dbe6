/*
 * Holds one protocol and forwards each version request to the firmware version command it resolves
 * from that protocol.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider.Implementation
{
    /// <summary>
    /// Reads the firmware version through the protocol's firmware version command.
    /// </summary>
    public class FirmwareVersionProvider : IFirmwareVersionProvider
    {
        private readonly IProtocol _protocol;

        public FirmwareVersionProvider(IProtocol protocol)
        {
            // Rejects a null protocol at construction, so GetFirmwareVersionAsync never
            // dereferences a missing field.
            _protocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
        }

        public Task<FirmwareVersion> GetFirmwareVersionAsync()
        {
            // Resolves the command on every call instead of caching it, and returns the command's
            // task directly without awaiting it.
            return _protocol.GetComponent<IFirmwareVersionCommand>().GetFirmwareVersionAsync();
        }
    }
}

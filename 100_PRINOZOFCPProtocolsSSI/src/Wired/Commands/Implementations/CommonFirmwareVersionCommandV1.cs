/*
 * Reads the firmware version with command 0x0B. It requests 6 bytes from the general purpose
 * buffer but uses only the first four, and the fifth FirmwareVersion field is fixed at 0. The
 * result comes from a CachedCommand built in the parameterless constructor. The capability
 * constructor chains to that one and also limits availability to devices reporting the given
 * capability. A null capability, or the parameterless constructor, makes the command available for
 * any capability set.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using static PRINOZO.Common.Extensions.System.ArrayExtensions;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonFirmwareVersionCommandV1 : IFirmwareVersionCommand, ICapabilityDependentCommand
    {
        private const byte FirmwareVersionCommandCode = 0x0B;

        private readonly CachedCommand<FirmwareVersion> _cachedCommand;

        [NeedsDependency]
        private readonly IGeneralPurposeBufferExchange _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        private Capability? _associatedCapability;

        public CommonFirmwareVersionCommandV1()
        {
            _cachedCommand = new CachedCommand<FirmwareVersion>(() =>
                {
                    byte[] firmwareVersion = _connection.ExchangeFromGeneralPurposeBuffer(new[]
                        {
                            FirmwareVersionCommandCode
                        }, 6);
                    var result = new FirmwareVersion(firmwareVersion[0],
                                                     firmwareVersion[1],
                                                     firmwareVersion[2],
                                                     firmwareVersion[3],
                                                     0);
                    _logger.Debug(() => $"Get Firmware Version -> { result }");
                    return result;
                });
        }

        public CommonFirmwareVersionCommandV1(Capability? associatedCapability) : this()
        {
            _associatedCapability = associatedCapability;
        }

        public Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false)
        {
            if (forceRead)
                throw new NotImplementedException("This SSI GetFirmwareVersion implementation does not support forceRead.");
            // The exchange runs synchronously before Task.FromResult, so failures are thrown
            // directly instead of through the returned task.
            return Task.FromResult(_cachedCommand.Command());
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // With no associated capability the command is always available; otherwise the set
            // must contain that capability.
            return (_associatedCapability == null || capabilities.Contains(_associatedCapability.Value));
        }
    }
}

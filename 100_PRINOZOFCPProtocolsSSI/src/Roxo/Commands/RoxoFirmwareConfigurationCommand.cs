/*
 * Reads the firmware configuration version with a four-byte exchange and unpacks it into five bit
 * fields. The read is held in a CachedCommand and run through it; the async form only wraps the
 * synchronous result.
 */
namespace PRINOZO.FCP.Protocols.SSI.Roxo.Commands
{
    using System;
    using System.Threading.Tasks;
    using FCP.Protocols.Commands;
    using FCP.Programmers.Connection;
    using Common.ComponentFramework;
    using Common.Definition.FirmwareStructures;
    using Common.Logging;

    public class RoxoFirmwareConfigurationCommand : IFirmwareConfigurationCommand
    {
        public static readonly byte FirmwareConfigurationVersionCommandCode = 0x08;

        private readonly CachedCommand<FirmwareConfigurationVersion> _cachedCommand;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public RoxoFirmwareConfigurationCommand()
        {
            // The lambda reads _connection and _logger when it runs, not when it is built, so it
            // can be set up here before those injected fields are filled.
            _cachedCommand = new CachedCommand<FirmwareConfigurationVersion>(
                () =>
                {
                    var response = _connection.ExchangeData(new[] { FirmwareConfigurationVersionCommandCode }, 4);
                    // For the bytes 01 43 12 34 this gives 1, the top three bits of 0x43 (2), its
                    // low five bits (3), 0x12 shifted left four plus the high nibble of 0x34
                    // (0x123, 291) and that byte's low nibble (4).
                    var fwc = new FirmwareConfigurationVersion(response[0], (response[1] & 0xE0) >> 5, response[1] & 0x1F, (response[2] << 4) + ((response[3] & 0xF0) >> 4),
                                                               response[3] & 0x0F);
                    _logger.Debug("Get Firmware Configuration -> {0}", fwc);
                    return fwc;
                }
            );
        }

        public FirmwareConfigurationVersion GetFirmwareConfigurationVersion(bool forceRead = false)
        {
            if (forceRead)
            {
                throw new NotImplementedException("Roxo's GetFirmwareConfigurationVersion implementation does not support forceRead.");
            }

            return _cachedCommand.Command();
        }

        public Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(bool forceRead = false)
        {
            // Because this method is not async, a forceRead of true throws straight to the caller
            // instead of returning a faulted task.
            return Task.FromResult(GetFirmwareConfigurationVersion(forceRead));
        }
    }
}

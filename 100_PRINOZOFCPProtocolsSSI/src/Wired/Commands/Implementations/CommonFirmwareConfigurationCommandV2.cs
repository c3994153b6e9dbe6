/*
 * Reads the firmware configuration version with command 0x08, like V1, but takes 5 bytes and
 * passes each one unchanged into FirmwareConfigurationVersion. The read is wrapped in a
 * CachedCommand built in the constructor, and the lambda uses the injected connection and logger
 * only when it runs. forceRead throws NotImplementedException. The async method evaluates the
 * synchronous one first and wraps its result in a completed task.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using static PRINOZO.Common.Extensions.System.ArrayExtensions;
using static System.Threading.Tasks.Task;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonFirmwareConfigurationCommandV2 : IFirmwareConfigurationCommand
    {
        public static readonly byte FirmwareVersionCommandCode = 0x08;
        public static readonly byte FirmwareVersionLength = 0x05;

        private readonly CachedCommand<FirmwareConfigurationVersion> _cachedCommand;

        [NeedsDependency]
        private readonly IGeneralPurposeBufferExchange _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public CommonFirmwareConfigurationCommandV2()
        {
            _cachedCommand = new CachedCommand<FirmwareConfigurationVersion>(() =>
            {
                byte[] firmwareConfigurationVersion = _connection.ExchangeFromGeneralPurposeBuffer(new[]
                {
                    FirmwareVersionCommandCode
                }, FirmwareVersionLength);

                // Unlike V1, no bits are split. Bytes 1 and 2 map to separate arguments, so all
                // five reply bytes are used as single values.
                var result = new FirmwareConfigurationVersion(firmwareConfigurationVersion[0],
                    firmwareConfigurationVersion[1], firmwareConfigurationVersion[2], firmwareConfigurationVersion[3],
                    firmwareConfigurationVersion[4]);

                _logger.Debug(() => $"Get Firmware Configuration -> { result }");
                return result;
            });
        }

        public FirmwareConfigurationVersion GetFirmwareConfigurationVersion(bool forceRead = false)
        {
            // Throws before any device access, so a forced refresh cannot be requested through
            // this class.
            if (forceRead)
                throw new NotImplementedException("This SSI GetFirmwareConfigurationVersion implementation does not support forceRead.");
            return _cachedCommand.Command();
        }

        public Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(bool forceRead = false)
        {
            // The read and any exception, including the forceRead one, happen synchronously before
            // a task exists.
            return FromResult(GetFirmwareConfigurationVersion(forceRead));
        }
    }
}

/*
 * Reads a 4-byte firmware configuration version from the device's general purpose buffer using
 * command 0x08 and decodes it into a FirmwareConfigurationVersion. The read is wrapped in a
 * CachedCommand built in the constructor. The lambda reads _connection and _logger only when it
 * runs, not at construction, so the injected fields need to be set only before the first call.
 * forceRead is not supported and throws. The async method returns an already completed task.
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
    public class CommonFirmwareConfigurationCommandV1 : IFirmwareConfigurationCommand
    {
        public static readonly byte FirmwareVersionCommandCode = 0x08;
        public static readonly byte FirmwareVersionLength = 0x04;

        [NeedsDependency]
        private readonly IGeneralPurposeBufferExchange _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public CommonFirmwareConfigurationCommandV1()
        {
            _cachedCommand = new CachedCommand<FirmwareConfigurationVersion>(() =>
            {
                FirmwareConfigurationVersion result = ToFirmwareConfigVersion(_connection.ExchangeFromGeneralPurposeBuffer(new[]
                {
                    FirmwareVersionCommandCode
                }, FirmwareVersionLength));
                _logger.Debug(() => $"Get Firmware Configuration -> { result }");
                return result;
            });
        }

        /// <summary>
        /// Declared after the constructor, but as a readonly field it is still assigned there.
        /// </summary>
        private readonly CachedCommand<FirmwareConfigurationVersion> _cachedCommand;

        public FirmwareConfigurationVersion GetFirmwareConfigurationVersion(bool forceRead = false)
        {
            // Throws before any read, so a forced refresh never reaches the device.
            if (forceRead)
                throw new NotImplementedException("This SSI GetFirmwareConfigurationVersion implementation does not support forceRead.");
            return _cachedCommand.Command();
        }

        private static FirmwareConfigurationVersion ToFirmwareConfigVersion(byte[] bytes)
        {
            // Byte 1 holds two fields: the top three bits (mask 0xE0, shifted right by 5) and the
            // low five bits (mask 0x1F). For example, 0xA5 (1010 0101) gives 5 and 5.
            return new FirmwareConfigurationVersion(bytes[0], (bytes[1] & 0xE0) >> 5, bytes[1] & 0x1F, bytes[2], bytes[3]);
        }

        public Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(bool forceRead = false)
        {
            // GetFirmwareConfigurationVersion runs before FromResult. The exchange therefore
            // happens on the caller's thread, and any exception is thrown directly rather than
            // through the task.
            return FromResult(GetFirmwareConfigurationVersion(forceRead));
        }
    }
}

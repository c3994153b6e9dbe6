/*
 * Builds the eight-byte payload for the IMU manufacturing configuration sub command and sends it
 * through the sub command executor under parent code 0x27 and sub code 0x01. Missing data rates
 * are sent as None, and the two high-performance flags are sent inverted.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// An <see cref="ISetupImuConfigurationParametersCommand"/> implementation that can be run on a Wireless DORMEREX.
    /// </summary>
    public class SetupImuConfigurationParametersCommand : ISetupImuConfigurationParametersCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The command code of the parent slave command.
        /// </summary>
        public const byte ImuParentCommandCode = 0x27;

        /// <summary>
        /// The command code for 'IMU Mfg Configuration' sub command.
        /// </summary>
        public const byte MfgConfigurationSubCommandCode = 0x01;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;

        /// <inheritdoc />
        public void SetupImuConfigurationParameters(
            AccelerometerMode accelerometerMode,
            GyroscopeMode gyroscopeMode,
            AccelerometerDataRate? accelerometerDataRate,
            GyroscopeDataRate? gyroscopeDataRate,
            bool isAccelerometerHighPerformanceModeEnabled,
            bool isGyroscopeHighPerformanceModeEnabled,
            AccelerometerFullScaleRange accelerometerFullScaleRange,
            GyroscopeFullScaleRange gyroscopeFullScaleRange)
        {
            // A null rate is replaced by the enum's None value before the cast below, because
            // casting an empty nullable to byte throws InvalidOperationException.
            if (!accelerometerDataRate.HasValue)
            {
                accelerometerDataRate = AccelerometerDataRate.None;
            }

            if (!gyroscopeDataRate.HasValue)
            {
                gyroscopeDataRate = GyroscopeDataRate.None;
            }
            
            // Byte order: accelerometer mode, gyroscope mode, accelerometer rate, gyroscope rate,
            // the two high-performance bytes, then the two full-scale ranges. Each
            // high-performance byte is 0 when that mode is enabled and 1 when it is disabled.
            var cmdBuffer = new byte[]
            {
                (byte)accelerometerMode,
                (byte)gyroscopeMode,
                (byte)accelerometerDataRate,
                (byte)gyroscopeDataRate,
                Convert.ToByte(!isAccelerometerHighPerformanceModeEnabled),
                Convert.ToByte(!isGyroscopeHighPerformanceModeEnabled),
                (byte)accelerometerFullScaleRange,
                (byte)gyroscopeFullScaleRange,
            };

            _subCommandExecutor.ExecuteCommand(
                ImuParentCommandCode,
                MfgConfigurationSubCommandCode,
                cmdBuffer);
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.ImuParameterConfigurationSupport);
    }
}

/*
 * Defines the public asynchronous interface to a HiPro programmer. It covers version and presence
 * checks, per-side channel selection and device detection, initialization, IIC reads and writes,
 * and battery and output-voltage control.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper
{
    public interface IHiProWrapper : IDisposable
    {
        bool AllowHighSpeed { get; set; }

        bool SupportsHighSpeed { get; }

        Task<HiProVersion> GetVersionAsync();

        /// <summary>
        /// Whether a programmer answers, and with which version.
        /// </summary>
        Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync();

        /// <summary>
        /// Same check as the overload above, with a logger supplied by the caller.
        /// </summary>
        Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(PRINOZO.Common.Logging.ICategorizedLogger logger);

        Task SelectChannelAsync(Side channel);

        Task<bool> IsDeviceAttachedAsync(Side channel);

        Task InitializeAsync();

        /// <summary>
        /// i2cAddress is the unshifted address. IicInitializedState shifts it left by one bit, so
        /// the default 64 becomes the device byte 128.
        /// </summary>
        Task<byte[]> ReadAsync(int length, Side channel, byte i2cAddress = 64, bool allowLogging = true);

        Task WriteAsync(byte[] data, Side channel, int offset = 0, int length = 0, byte i2cAddress = 64);

        Task<bool> SetEnable50mAbatAsync(bool enabled);

        Task EnableBatteryVoltageAsync(bool enable);

        Task SetOutputVoltageAsync(int millivolts);
    }
}

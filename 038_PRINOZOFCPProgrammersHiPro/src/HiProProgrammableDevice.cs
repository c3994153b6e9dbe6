using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// A specialized programmable device that is of the HI-PRO type.
    /// </summary>
    public class HiProProgrammableDevice : IProgrammableDevice
    {
        /// <summary>
        /// Serves both as the opener of device connections and as the source of the programmer
        /// serial number.
        /// </summary>
        private readonly ICanOpenWiredDeviceConnection _programmerConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="HiProProgrammableDevice"/> class.
        /// </summary>
        /// <param name="channel">The channel/side this device is connected to.</param>
        /// <param name="connection">The connection that provides device communication services.</param>
        internal HiProProgrammableDevice(Side channel, ICanOpenWiredDeviceConnection connection)
        {
            _programmerConnection = connection.ThrowIfNull(nameof(connection));
            // Validated after the connection check, so a null connection is reported first.
            channel.ValidateArgument(nameof(channel));
            Side = channel;
        }

        /// <inherited/>
        public IDeviceConnection Open()
        {
            return _programmerConnection.OpenDeviceConnection(Side);
        }

        /// <inherited/>
        public Task<IDeviceConnection> OpenAsync()
        {
            // Opening runs synchronously on the calling thread; the Task only wraps the finished
            // connection.
            return Task.FromResult((IDeviceConnection)_programmerConnection.OpenDeviceConnection(Side));
        }

        /// <inherited/>
        public Side Side { get; }

        /// <inherited/>
        public DeviceAddress DeviceAddress => WiredAddresses.GetWiredAddress(Side);

        /// <inherited/>
        public bool IsWireless => false;

        /// <inherited/>
        public IHasSerialNumber ProgrammerId => _programmerConnection;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return FormattableString.Invariant($"Device connected to {Side} of HiPro {_programmerConnection.SerialNumber}");
        }
    }
}

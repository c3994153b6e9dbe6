/*
 * Describes a device on one side of a programmer without holding a connection. Open asks the
 * programmer for a wired device connection on that side. OpenAsync runs Open synchronously and
 * returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.SpeedPort
{
    public class SpeedportProgrammableDevice : IProgrammableDevice
    {
        private readonly ICanOpenWiredDeviceConnection _programmer;

        internal SpeedportProgrammableDevice(Side side, ICanOpenWiredDeviceConnection programmer)
        {
            _programmer = programmer;
            Side = side;
        }

        public IDeviceConnection Open()
        {
            return _programmer.OpenDeviceConnection(Side);
        }

        public Task<IDeviceConnection> OpenAsync()
        {
            return Task.FromResult(Open());
        }

        public Side Side { get; }

        public DeviceAddress DeviceAddress => WiredAddresses.GetWiredAddress(Side);

        public bool IsWireless => false;

        /// <summary>
        /// A new ProgrammerSerialNumber is built from the programmer's serial on each access.
        /// </summary>
        public IHasSerialNumber ProgrammerId => new ProgrammerSerialNumber(_programmer.SerialNumber);

        public override string ToString()
        {
            return FormattableString.Invariant($"Device connected to {Side} of SpeedPort {ProgrammerId.SerialNumber}");
        }
    }
}

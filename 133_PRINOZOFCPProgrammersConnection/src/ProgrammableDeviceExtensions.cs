using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Extensions for <see cref="IProgrammableDevice"/> instances.</summary>
    public static class ProgrammableDeviceExtensions
    {
        /// <summary>Return this object as an <see cref="IBleProgrammableDevice"/> instance.</summary>
        /// <returns>This object as an <see cref="IBleProgrammableDevice"/>, or null if it is not castable to one.</returns>
        public static IBleProgrammableDevice AsBleProgrammableDevice(this IProgrammableDevice device)
        {
            // Returns null for wired devices or a null input.
            return device as IBleProgrammableDevice;
        }
    }
}

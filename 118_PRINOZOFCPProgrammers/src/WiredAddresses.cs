using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// The addresses that stand for the two channels of a wired programmer.
    /// </summary>
    public static class WiredAddresses
    {
        public static DeviceAddress LeftChannel { get; } = new DeviceAddress((ulong)Side.Left);

        public static DeviceAddress RightChannel { get; } = new DeviceAddress((ulong)Side.Right);

        /// <summary>
        /// The channel address of a side; any side but left or right has none.
        /// </summary>
        public static DeviceAddress GetWiredAddress(Side side) =>
            side == Side.Left ? LeftChannel : side == Side.Right ? RightChannel : DeviceAddress.None;

        /// <summary>
        /// The side a channel address stands for, or <see cref="Side.None"/> for any other address.
        /// </summary>
        public static Side GetWiredSide(this DeviceAddress deviceAddress) =>
            deviceAddress == LeftChannel ? Side.Left : deviceAddress == RightChannel ? Side.Right : Side.None;
    }
}

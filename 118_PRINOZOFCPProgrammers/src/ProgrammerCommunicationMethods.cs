using System;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Represents a range of possible communication methods.
    /// </summary>
    /// <remarks>
    /// <para>Synchronized with "Constructor Elements Interfaces.xls".</para>
    /// </remarks>
    [Flags]
    public enum ProgrammerCommunicationMethods
    {
        /// <summary>
        /// No programmers.
        /// </summary>
        None,
        /// <summary>
        /// A single wired programmer.
        /// </summary>
        Wired = 1,
        /// <summary>
        /// A single wireless programmer.
        /// </summary>
        Wireless = 2,
        /// <summary>
        /// A single dual-programmer, i.e. A wired/wireless combination, including dual wired, dual wireless, and combinations thereof.
        /// </summary>
        All = Wired | Wireless,
        /// <summary>
        /// A wired programmer attached through USB.
        /// </summary>
        Usb = Wired,
        /// <summary>
        /// A wireless programmer that reaches its devices over Bluetooth Low Energy.
        /// </summary>
        BLE = Wireless,

        // 023: the remote programmer's way, through the cloud
        Cloud = 4
    }
}

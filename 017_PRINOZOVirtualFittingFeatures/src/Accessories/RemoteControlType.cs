/*
 * Names five remote control kinds as shared instances of a string-based enumeration: three by
 * capability level and two BLE remote kinds. Each is built from a string matching its property
 * name and is created once when the class is initialized.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class RemoteControlType : StringEnumerationBase<RemoteControlType>
    {
        public RemoteControlType() { }
        public RemoteControlType(string action) : base(action) { }

        public static RemoteControlType Advanced { get; } = new RemoteControlType("Advanced");

        public static RemoteControlType Intermediate { get; } = new RemoteControlType("Intermediate");

        public static RemoteControlType Basic { get; } = new RemoteControlType("Basic");

        public static RemoteControlType ParisOrEarlierBleRemote { get; } = new RemoteControlType("ParisOrEarlierBleRemote");

        public static RemoteControlType GalaxyBleRemote { get; } = new RemoteControlType("GalaxyBleRemote");
    }
}

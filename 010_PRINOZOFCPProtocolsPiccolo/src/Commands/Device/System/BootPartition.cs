/*
 * Boot partition choices, numbered 0 to 3 with Current as 0.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    public enum BootPartition : byte
    {
        Current = 0,
        Partition1,
        Partition2,
        InactivePartition
    }
}

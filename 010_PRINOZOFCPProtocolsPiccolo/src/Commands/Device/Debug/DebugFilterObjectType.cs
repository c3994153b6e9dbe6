/*
 * Kinds of object a QSpy object filter can target, with fixed values 0 through 5.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    public enum DebugFilterObjectType
    {
        StateMachineObject = 0,
        ActiveObject = 1,
        MemoryPoolObject = 2,
        RawEventQueueObject = 3,
        TimerEventObject = 4,
        ApplicationUserObject = 5,
    }
}

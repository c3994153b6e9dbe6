/*
 * Names fitting events; the fitting message type attribute turns each one into a child type
 * string.
 */
namespace ProFit.RemoteProgramming.Serialization
{
    public enum FittingEventType
    {
        SelectedMemoryNameChanged,
        EndFitting
    }
}

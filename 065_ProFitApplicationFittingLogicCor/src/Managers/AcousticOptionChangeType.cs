/*
 * The acoustic option that changed: vent, earbud, earpiece, connector, tube, matrix or receiver.
 */
namespace ProFit.Application.FittingLogicCore.Managers
{
    public enum AcousticOptionChangeType
    {
        Vent,
        Earbud,
        Earpiece,
        Connector,
        TubeSize,
        Matrix,
        ReceiverType
    }
}

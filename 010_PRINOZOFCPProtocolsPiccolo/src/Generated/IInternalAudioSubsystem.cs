/*
 * An internal grouping of the two tone commands, V1 and V1a.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalAudioSubsystem
    {
        IInternalAudStartToneV1Command InternalStartToneV1 { get; }

        IInternalAudStartToneV1aCommand InternalStartToneV1a { get; }
    }
}

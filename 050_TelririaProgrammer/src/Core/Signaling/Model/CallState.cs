namespace Telriria.Programmer.Core.Signaling.Model;

/// <summary>State of the remote call between the web application and the mobile application.</summary>
internal enum CallState
{
    noCall,
    connecting,
    active,
    closed
}

/// <summary>The call state as the signaling server writes it.</summary>
internal enum SerializationCallState
{
    NO_CALL,
    CONNECTING,
    ACTIVE,
    CLOSED
}

using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.Audiometer;

/// <summary>
/// An event argument for the communication failure event of <see cref="IAudiometerManager"/>.
/// </summary>
public class CommunicationFailureEventArgs : EventArgs
{
    /// <summary>
    /// Failing instrument side.
    /// </summary>
    public readonly Side Side;
    /// <summary>
    /// Caused communication exception.
    /// </summary>
    public readonly Exception CommunicationException;

    /// <summary>
    /// Carries the side that failed and the exception raised while talking to it.
    /// </summary>
    public CommunicationFailureEventArgs(Side side, Exception ex)
    {
        this.Side = side;
        this.CommunicationException = ex;
    }
}

/*
 * Exposes the current fitting connection status, an async verification that returns a status, and
 * a change event.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IFittingConnectionStatusProvider
{
    FittingConnectionStatus FittingConnectionStatus { get; }

    Task<FittingConnectionStatus> VerifyFittingConnnectionStatusAsync();

    event EventHandler<FittingConnectionStatusEventArgs> FittingConnectionStatusChanged;
}

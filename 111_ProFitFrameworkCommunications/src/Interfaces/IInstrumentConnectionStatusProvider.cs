/*
 * Mirrors the fitting status provider for instrument status; its verification takes a sync flag
 * that defaults to true.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IInstrumentConnectionStatusProvider
{
    InstrumentConnectionStatus InstrumentConnectionStatus { get; }

    Task<InstrumentConnectionStatus> VerifyInstrumentConnectionStatusAsync(bool sync = true);

    event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionStatusChanged;
}

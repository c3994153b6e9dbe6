using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

/// <summary>
/// The CommunicationsManager is a singleton that multiple Core objects use.
/// It is there in part to be <see cref="IDisposable"/>d when the application is closing down.
/// </summary>
public interface ICommunicationsServiceProvider : IDisposable
{
    /// <summary>
    /// Resolves a service shared by both ears.
    /// </summary>
    T GetInterface<T>()
        where T : class;

    /// <summary>
    /// Resolves a service for one ear.
    /// </summary>
    T GetSideInterface<T>(Side side)
        where T : class;

    /// <summary>
    /// The argument is untyped, so the implementation defines what object it accepts.
    /// </summary>
    ISideCommunicationsServiceProvider CreateFittingInstrumentCommunicationsServiceProvider(object fittingInstrument);

    ICommunicationsManager CommunicationsManager { get; }

    /// <summary>
    /// Attemps to cancel the FittingStateMachine.StartFitting API if it's running but not yet complete.
    /// </summary>
    CancelResult TryCancelStartFittingStateMachine();
}

/*
 * Resolves per-side services by type, through a GetInterface lookup and a TryGetInterface lookup.
 */
using PRINOZO.FCP.Programmers.Connection;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface ISideCommunicationsServiceProvider
{
    T GetInterface<T>() where T : class;
    T TryGetInterface<T>() where T : class;
}

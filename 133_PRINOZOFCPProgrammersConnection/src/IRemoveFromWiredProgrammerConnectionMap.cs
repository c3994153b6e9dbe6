/*
 * Removes the wired programmer connection entry for one Side from a connection map.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IRemoveFromWiredProgrammerConnectionMap
{
    void RemoveFromProgrammerConnectionMap(Side side);
}

/*
 * Exposes only the script sub-service of the DFU script service.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuScriptService
    {
        IScriptSubService Script { get; }
    }
}

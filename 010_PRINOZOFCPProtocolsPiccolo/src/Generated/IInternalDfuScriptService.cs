/*
 * An internal service that exposes only the script sub-service.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalDfuScriptService
    {
        IInternalScriptSubService Script { get; }
    }
}

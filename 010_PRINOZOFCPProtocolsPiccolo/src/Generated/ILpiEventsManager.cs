/*
 * Groups event managers, holding just the context-changed manager.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiEventsManager
    {
        ILpiContextChangedEventManager ContextChanged { get; }
    }
}

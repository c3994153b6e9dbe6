/*
 * Builds a communications service provider around a given communications manager.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface ICommunicationsServiceProviderFactory
{
    ICommunicationsServiceProvider GetCommunicationsServiceProvider(ICommunicationsManager communicationsManager);
}

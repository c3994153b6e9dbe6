/*
 * Exposes one cloud service provider instance to holders of this wrapper.
 */
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudServiceProviderWrapper
    {
        ICloudServiceProvider CloudServiceProvider { get; }
    }
}

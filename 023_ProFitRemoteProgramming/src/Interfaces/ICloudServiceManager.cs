/*
 * Gathers the cloud services behind one disposable object: authentication, two single sign-on
 * services, token generation, patient data, remote session keys and URLs.
 */
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudServiceManager : IDisposable
    {
        ICloudAuthenticationService AuthenticationService { get; }
        IHimsaSsoAuthenticationService HimsaSsoAuthenticationService { get; }
        ICloudTokenGenerationService TokenGenerationService { get; }
        ICloudDataService DataService { get; }
        ICloudRemoteSessionService RemoteSessionService { get; }
        ICloudUrlService UrlService { get; }
        ICloudGallaVikSSOService GallaVikSSOService { get; }

        /// <summary>
        /// Maps each Endpoint to a fixed StringHttpResponse to use in place of real replies.
        /// </summary>
        void ApplyMockResponses(Dictionary<Endpoint, StringHttpResponse> mockResponses);
    }
}

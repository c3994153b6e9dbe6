using System;
using System.Collections.Generic;
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Services;
using PRINOZO.Common.Extensions.System;

namespace ProFit.RemoteProgramming
{
	/// <summary>
	///     A manager class for managing all Cloud Services.
	/// </summary>
	public class CloudServiceManager : ICloudServiceManager, IDisposable
	{
		#region Fields

		private readonly CloudServiceProviderWrapper _cloudServiceProviderWrapper;

		#endregion Fields

		#region Private Classes

		/// <summary>
		/// All services share this one wrapper, so swapping the provider here changes it for every
		/// service at once without building them again.
		/// </summary>
		private class CloudServiceProviderWrapper : ICloudServiceProviderWrapper
		{
			private ICloudServiceProvider _cloudServiceProvider;

			public CloudServiceProviderWrapper( ICloudServiceProvider cloudServiceProvider )
			{
				CloudServiceProvider = cloudServiceProvider.ThrowIfNull( nameof(cloudServiceProvider) );
			}

			public ICloudServiceProvider CloudServiceProvider
			{
				get { return _cloudServiceProvider; }
				// Setting null throws, so the services never see a null provider.
				set { _cloudServiceProvider = value.ThrowIfNull( nameof(value) ); }
			}
		}
		#endregion Private Classes

		#region Constructors

		/// <summary>
		///     Initializes a new instance of the <see cref="CloudServiceManager"/> class.
		/// </summary>
		/// <param name="cloudServiceProvider">
		///     An <see cref="ICloudServiceProvider"/> to utilize.
		/// </param>
		/// <param name="cloudModelManager">
		///     An <see cref="ICloudModelManager"/> to utilize.
		/// </param>
		public CloudServiceManager( ICloudServiceProvider cloudServiceProvider, ICloudModelManager cloudModelManager )
		{
			// The order matters: each service is built from the ones made before it, for example
			// DataService needs authentication and token generation.
			_cloudServiceProviderWrapper = new CloudServiceProviderWrapper( cloudServiceProvider.ThrowIfNull( nameof(cloudServiceProvider) ) );
			UrlService = new CloudUrlService( _cloudServiceProviderWrapper );
			HimsaSsoAuthenticationService = new HimsaSsoAuthenticationService( _cloudServiceProviderWrapper, UrlService );
			AuthenticationService = new CloudAuthenticationService( _cloudServiceProviderWrapper, HimsaSsoAuthenticationService );
			TokenGenerationService = new CloudTokenGenerationService( _cloudServiceProviderWrapper, AuthenticationService );
			DataService = new CloudDataService( _cloudServiceProviderWrapper, AuthenticationService, TokenGenerationService, cloudModelManager );
			RemoteSessionService = new CloudRemoteSessionService( _cloudServiceProviderWrapper, AuthenticationService );
			GallaVikSSOService = new CloudGallaVikSSOService( _cloudServiceProviderWrapper, UrlService, AuthenticationService );
		}
		#endregion Constructors

		#region IDisposable Members

		/// <summary>
		///     Disposes the <see cref="DataService"/>.
		/// </summary>
		public void Dispose()
		{
			// Only DataService is disposed here; the other services are not disposed by this
			// manager.
			DataService.Dispose();
		}
		#endregion IDisposable Members

		#region ICloudServiceManager Members

		/// <summary>
		///     IAuthentication manager to use as AuthenticationService.
		/// </summary>
		public ICloudAuthenticationService AuthenticationService { get; }

		/// <summary>
		///     HIMSA single sign-on authentication service.
		/// </summary>
		public IHimsaSsoAuthenticationService HimsaSsoAuthenticationService { get; }

		/// <summary>
		///     A cloud token generation manager used for verifying and generating tokens.
		/// </summary>
		public ICloudTokenGenerationService TokenGenerationService { get; }

		/// <summary>
		///     A cloud data service used for fetching and saving patients in the cloud.
		/// </summary>
		public ICloudDataService DataService { get; }

		/// <summary>
		///     A cloud service meant to handle remote sessions for remote programming.
		/// </summary>
		public ICloudRemoteSessionService RemoteSessionService { get; }

		/// <summary>
		///     A cloud url Service used for managing url used in web application.
		/// </summary>
		public ICloudUrlService UrlService { get; }

		/// <summary>
		///     A service to retrieve sso token for the powerfitter.
		/// </summary>
		public ICloudGallaVikSSOService GallaVikSSOService { get; }

		/// <summary>
		///     Sets the <see cref="ICloudServiceProvider"/> to be used for instantiating the Rest Clients.
		///     This can only be done if the user is logged out.
		/// </summary>
		/// <param name="cloudServiceProvider">
		///     The <see cref="ICloudServiceProvider"/> to use when instantiating the Rest Clients.
		/// </param>
		public void SetCloudServiceProvider( ICloudServiceProvider cloudServiceProvider )
		{
			// The provider may change only while no user is signed in, so a live session never
			// moves to another environment.
			if (AuthenticationService.CurrentUser != null)
			{
				throw new InvalidOperationException( "Failed to set the cloud service provider because user is currently logged in." );
			}

			_cloudServiceProviderWrapper.CloudServiceProvider = cloudServiceProvider;
		}

		/// <summary>
		///     Applies mock responses to the web application when using mock environment to Unit Test.
		/// </summary>
		/// <param name="mockResponses">
		///     <see cref="Dictionary{TKey,TValue}"/> The responses to apply.
		/// </param>
		public void ApplyMockResponses( Dictionary<Endpoint, StringHttpResponse> mockResponses )
		{
			// Goes to whichever provider is current now, so calling SetCloudServiceProvider
			// afterwards moves to a provider without these responses.
			_cloudServiceProviderWrapper.CloudServiceProvider.ApplyMockResponses( mockResponses );
		}
		#endregion ICloudServiceManager Members
	}
}

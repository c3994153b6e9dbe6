using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming.Services
{
    /// <summary>
    /// Base Cloud Service class.
    /// </summary>
    public abstract class BaseCloudService
    {
        private readonly ICloudServiceProviderWrapper _cloudServiceProviderWrapper;

        /// <summary>
        /// Remote Programming Service constructor
        /// </summary>
        protected BaseCloudService([NotNull] ICloudServiceProviderWrapper cloudServiceProviderWrapper)
        {
            _cloudServiceProviderWrapper = cloudServiceProviderWrapper.ThrowIfNull(nameof(cloudServiceProviderWrapper));
        }

        /// <summary>
        /// Returns the cloud service provider.
        /// </summary>
        protected ICloudServiceProvider CloudServiceProvider => _cloudServiceProviderWrapper.CloudServiceProvider;

        /// <summary>
        /// Helper method to retrieve the remote programming patient identifier for the currently selected patient.
        /// </summary>        
        protected static string GetPatientRemoteProgrammingIdentifier()
        {
            // Null is returned when the current root is not a cloud root, no patient is selected,
            // or the client has no remote programming identifier.
            if (OfficeSystemManager.CurrentRoot is ICloudOfficeSystemRoot cloudOsRoot &&
                cloudOsRoot.IsPatientSelected && cloudOsRoot.CloudClient.HasRemoteProgrammingIdentifier())
            {
                return cloudOsRoot.CloudClient.GetRemoteProgrammingIdentifier();
            }

            return null;
        }
    }
}

/*
 * Fetches remote session access keys for an enrolled patient. It first refreshes authentication
 * and returns null data with that result if the refresh fails. Otherwise it calls the cloud with
 * the current user's audiologist id and the patient id, and wraps the returned data with the HTTP
 * status converted to a call result.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;

namespace ProFit.RemoteProgramming.Services;

/// <summary>
///     Service for requesting remote session information.
/// </summary>
public class CloudRemoteSessionService : BaseCloudService, ICloudRemoteSessionService
{
    #region Constants and Fields

    private readonly ICloudAuthenticationService _authenticationService;

    #endregion

    #region Constructors and Destructors

    /// <inheritdoc />
    public CloudRemoteSessionService(ICloudServiceProviderWrapper cloudServiceProviderWrapper, ICloudAuthenticationService authenticationService)
        : base(cloudServiceProviderWrapper)
    {
        _authenticationService = authenticationService.ThrowIfNull(nameof(authenticationService));
    }

    #endregion

    #region Public Methods and Operators

    /// <inheritdoc />
    public async Task<ICloudServiceResponse<IRemoteSessionAccessKeys>> GetRemoteSessionAccessKeysAsync(string enrolledPatientId)
    {
        // Check authentication.
        CloudServiceCallResult authenticationResult =
            (await _authenticationService.RefreshAuthenticationAsync().ConfigureAwait(false)).ToCloudServiceCallResult();

        if (!authenticationResult.IsSuccessful())
        {
            // Returns the authentication failure as the call result without contacting the session
            // endpoint.
            return new CloudServiceResponse<IRemoteSessionAccessKeys>(null, authenticationResult);
        }

        // Reached only after a successful refresh, and the code relies on CurrentUser and its
        // Audiologist being non-null here.
        string audiologistId = _authenticationService.CurrentUser.Audiologist.AudiologistID;

        CloudHttpResponse<IRemoteSessionAccessKeys> accessKeys =
            await CloudServiceProvider.GetRemoteSessionAccessKeysAsync(audiologistId, enrolledPatientId).ConfigureAwait(false);

        // The data can be null; the converted HTTP status then tells the caller why.
        return new CloudServiceResponse<IRemoteSessionAccessKeys>(accessKeys.Data, accessKeys.HttpStatusCode.ToCloudServiceCallResult());
    }

    #endregion
}

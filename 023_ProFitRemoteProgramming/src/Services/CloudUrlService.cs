using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;

namespace ProFit.RemoteProgramming.Services
{
    /// <summary>
    /// Builds cloud portal links, passing the current translation target audience where the
    /// provider takes one.
    /// </summary>
    public class CloudUrlService : BaseCloudService, ICloudUrlService
    {
        public CloudUrlService(ICloudServiceProviderWrapper cloudServiceProviderWrapper)
            : base(cloudServiceProviderWrapper)
        {
        }

        public string GetSignUpUrl()
        {
            var signUpUrl = CloudServiceProvider.GetSignUpUrl(TranslationContext.CurrentTargetAudience);

            return signUpUrl;
        }

        public string GetPatientListUrl()
        {
            var patientListUrl = CloudServiceProvider.GetPatientListUrl(TranslationContext.CurrentTargetAudience);

            return patientListUrl;
        }

        public string GetPatientProfileUrl(string enrolledPatientId, string enrolledPatientAudiologistId)
        {
            var patientProfileUrl = CloudServiceProvider.GetPatientProfileUrl(enrolledPatientId, enrolledPatientAudiologistId, TranslationContext.CurrentTargetAudience);

            return patientProfileUrl;
        }

        public string GetExpiredPasswordUrl(string email)
        {
            var expiredPasswordUrl = CloudServiceProvider.GetExpiredPasswordUrl(email);

            return expiredPasswordUrl;
        }

        public string GetResetPasswordUrl()
        {
            var resetPasswordUrl = CloudServiceProvider.GetResetPasswordUrl();

            return resetPasswordUrl;
        }

        public string GetNoahEsPortalUrl()
        {
            var noahEsPortalUrl = CloudServiceProvider.GetNoahEsPortalUrl();

            return noahEsPortalUrl;
        }

        public string GetNoahEsPortalManageAppConnectionsUrl()
        {
            return CloudServiceProvider.GetNoahEsPortalUrl() + "/ManageAppConnections";
        }

        /// <summary>
        /// Port 0 makes the OS pick a free loopback port. The listener is stopped before returning,
        /// so the caller can bind that port itself.
        /// </summary>
        public uint GetAvailablePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();

            uint port;
            if (listener.LocalEndpoint is IPEndPoint ipEndPoint)
            {
                port = Convert.ToUInt32(ipEndPoint.Port);
            }
            else
            {
                // Loopback TCP listeners report an IPEndPoint, so this exception guards only an
                // unexpected endpoint type.
                throw new Exception("Could not convert local endpoint to IPEndPoint");
            }

            // The port must be released here, or the caller's own listener on it would fail to
            // start.
            listener.Stop();

            return port;
        }
    }
}

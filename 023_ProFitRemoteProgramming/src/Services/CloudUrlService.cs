/*
 * Exposes cloud web addresses, several of them localized by the current target audience, and finds
 * a free local TCP port.
 */
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;

namespace ProFit.RemoteProgramming.Services
{
    public class CloudUrlService : BaseCloudService, ICloudUrlService
    {
        public CloudUrlService(ICloudServiceProviderWrapper cloudServiceProviderWrapper)
            : base(cloudServiceProviderWrapper)
        {
        }

        public string GetSignUpUrl()
        {
            return CloudServiceProvider.GetSignUpUrl(TranslationContext.CurrentTargetAudience);
        }

        public string GetPatientListUrl()
        {
            return CloudServiceProvider.GetPatientListUrl(TranslationContext.CurrentTargetAudience);
        }

        public string GetPatientProfileUrl(string enrolledPatientId, string enrolledPatientAudiologistId)
        {
            return CloudServiceProvider.GetPatientProfileUrl(enrolledPatientId, enrolledPatientAudiologistId, TranslationContext.CurrentTargetAudience);
        }

        public string GetExpiredPasswordUrl(string email)
        {
            return CloudServiceProvider.GetExpiredPasswordUrl(email);
        }

        public string GetResetPasswordUrl()
        {
            return CloudServiceProvider.GetResetPasswordUrl();
        }

        public string GetNoahEsPortalUrl()
        {
            return CloudServiceProvider.GetNoahEsPortalUrl();
        }

        public string GetNoahEsPortalManageAppConnectionsUrl()
        {
            // The manage app connections page is the portal URL with "/ManageAppConnections"
            // appended.
            return CloudServiceProvider.GetNoahEsPortalUrl() + "/ManageAppConnections";
        }

        /// <summary>
        /// Port 0 lets the operating system pick a free loopback port. The listener is stopped
        /// before returning, so the port is free but not reserved, and another process can take it
        /// before the caller binds it.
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
                // A TcpListener bound to an IP address reports an IPEndPoint, so this branch is
                // reached only if that does not hold.
                throw new Exception("Could not convert local endpoint to IPEndPoint");
            }

            listener.Stop();

            return port;
        }
    }
}

// Stand-in for the AdysTech.CredentialManager library (outside code; its served package calls Windows' Advapi32): the members the cloud
// authentication service (023) calls. The operating system's credential store is a host: this stand-in keeps the
// credentials of this process in memory, by target name and type.
using System.Collections.Generic;
using System.Net;

namespace AdysTech.CredentialManager
{
    public enum CredentialType
    {
        Generic = 1,
        Windows = 2,
        DomainCertificate = 3,
    }

    public enum Persistance
    {
        Session = 1,
        LocalMachine = 2,
        Enterprise = 3,
    }

    public interface ICredential
    {
        CredentialType Type { get; set; }

        string TargetName { get; set; }

        string UserName { get; set; }

        string CredentialBlob { get; set; }

        Persistance Persistance { get; set; }

        bool SaveCredential(bool AllowBlankPassword = false);
    }

    public static class CredentialManager
    {
        private static readonly Dictionary<(string Target, CredentialType Type), NetworkCredential> Store =
            new Dictionary<(string Target, CredentialType Type), NetworkCredential>();

        /// <summary>The stored credential of the target, or null when there is none.</summary>
        public static NetworkCredential GetCredentials(string Target, CredentialType type = CredentialType.Generic)
        {
            lock (Store)
            {
                return Store.TryGetValue((Target, type), out var credential) ? new NetworkCredential(credential.UserName, credential.Password) : null;
            }
        }

        public static bool RemoveCredentials(string Target, CredentialType type = CredentialType.Generic)
        {
            lock (Store)
            {
                return Store.Remove((Target, type));
            }
        }

        public static ICredential ToICredential(this NetworkCredential cred) => new Credential
        {
            Type = CredentialType.Generic,
            UserName = cred.UserName,
            CredentialBlob = cred.Password,
            Persistance = Persistance.Session,
        };

        private sealed class Credential : ICredential
        {
            public CredentialType Type { get; set; }

            public string TargetName { get; set; }

            public string UserName { get; set; }

            public string CredentialBlob { get; set; }

            public Persistance Persistance { get; set; }

            public bool SaveCredential(bool AllowBlankPassword = false)
            {
                if (string.IsNullOrEmpty(TargetName) || (!AllowBlankPassword && string.IsNullOrEmpty(CredentialBlob)))
                {
                    return false;
                }

                lock (Store)
                {
                    Store[(TargetName, Type)] = new NetworkCredential(UserName, CredentialBlob);
                }

                return true;
            }
        }
    }
}

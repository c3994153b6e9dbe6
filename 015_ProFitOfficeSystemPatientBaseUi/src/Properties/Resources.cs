using System;

namespace ProFit.OfficeSystem.PatientBase.Ui.Properties
{
    /// <summary>
    /// The PatientBase screens' resources. EncryptionKey, the key the sync account's stored
    /// password is decrypted with, is a secret that no file holds: reading it refuses.
    /// </summary>
    internal static class Resources
    {
        internal static string EncryptionKey
        {
            get { throw new NotSupportedException("The PatientBase sync account's encryption key is not available."); }
        }
    }
}

/*
 * Reports whether the remote programming integration is available by checking for one value in the
 * 32-bit view of the local machine registry. The lazily created singleton exposes this through
 * SupportsRemoteProgrammingIntegration, which rereads the registry on every access.
 */
using Microsoft.Win32;

namespace ProFit.OfficeSystem.PatientBase.Cloud
{
    public class CloudAppPatientBaseRoot : ProFit.OfficeSystem.Interfaces.ICloudAppOfficeSystemRoot
    {
        #region Static Methods / Members

        /// <summary>
        /// Created by Instance on first access and then reused.
        /// </summary>
        private static CloudAppPatientBaseRoot _instance;

        public static CloudAppPatientBaseRoot Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CloudAppPatientBaseRoot();
                }

                return _instance;
            }
        }

        #endregion Static Methods / Members

        #region Properties

        public bool SupportsRemoteProgrammingIntegration
        {
            get { return IsPatientBaseInstalled(); }
        }

        /// <summary>
        /// Any stored value counts as installed; a missing key or a missing value both give false.
        /// </summary>
        private static bool IsPatientBaseInstalled()
        {
            if (Get32BitRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Zenrovio Laboratories\PFS.NET", @"UninstallKey.PB") != null)
            {
                return true;
            }
            return false;
        }        

        private static object Get32BitRegistryValue(RegistryHive rootKey, string keyName, string valueName)
        {
            object objVal = null;

            // Registry32 reads the 32-bit view even from a 64-bit process; OpenSubKey returns null
            // for an absent key, which the using block and the check below handle.
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(rootKey, RegistryView.Registry32)
                                                     .OpenSubKey(keyName, false))
            {
                if (localKey != null)
                {
                    objVal = localKey.GetValue(valueName);
                }
            }

            return objVal;
        }

        #endregion Properties
    }
}

/*
 * Holds one MSI patch for the removal dialog: its display name, the product code of the MSI it
 * modifies, and its own patch GUID in the standard braced form.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ProFit.Setup.Uninstall
{
    public class Patch
    {
        /// <summary>
        ///     Brief description of patch
        /// </summary>
        private string _name { get; set; }

        /// <summary>
        ///     Guid of the parent MSI that the patch modifies
        /// </summary>
        private string _parentGuid { get; set; }

        /// <summary>
        ///     Guid of the patch
        /// </summary>
        private string _patchGuid { get; set; }

        #region Constructors

        private Patch()
        {
        }

        /// <summary>
        /// parentPath is a subkey under HKLM, read through the 64-bit view for its DisplayName.
        /// patchMangled must be a 32-character packed GUID, which UninstallMain.UnmangleGuid turns
        /// into braced form.
        /// </summary>
        public Patch(String parentPath, String parentGuid, String patchMangled)
        {
            try
            {
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey parentKey = localMachineKey.OpenSubKey(parentPath))
                    {
                        _name = parentKey.GetValue("DisplayName").ToString();
                    }
                }

                _parentGuid = parentGuid;
                _patchGuid = UninstallMain.UnmangleGuid(patchMangled);
            }
            catch
            {
                // On any failure the name becomes empty. The GUID assignments come after the
                // registry read, so a failed read leaves both GUIDs null.
                MessageBox.Show("Failed to read registry");
                _name = string.Empty;
            }
        }

        #endregion

        internal string GetName()
        {
            return _name;
        }

        internal string GetParentGuid()
        {
            return _parentGuid;
        }

        internal string GetPatchGuid()
        {
            return _patchGuid;
        }
    }
}

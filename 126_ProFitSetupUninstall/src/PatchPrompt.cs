/*
 * Shows a small dialog that lists the given patches by name. On Remove it finds each patch whose
 * name matches the selection, runs msiexec to take that patch off its parent product, waits for
 * it, and then closes the owning window. The caller supplies the list, and this form only reads
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using ProFit.Setup.Translation;
using ProFitStringEnums;

namespace ProFit.Setup.Uninstall
{
    public partial class PatchPrompt : Form
    {
        /// <summary>
        ///     The list of patches passed in from the main prompt
        /// </summary>
        private readonly List<Patch> _patches = new List<Patch>();

        public PatchPrompt(List<Patch> patches)
        {
            // The caller's list is kept by reference and read later in Load and in the Remove
            // handler.
            _patches = patches;
            InitializeComponent();
        }

        private void BtnCancel2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     Initializes the text fields for the window
        /// </summary>
        private void PatchPrompt_Load(object sender, EventArgs e)
        {
            // Designer texts are replaced with translated ones when the form loads. Patch names
            // are added to the combo box in list order.
            Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_SetupUtility);
            btnCancel2.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_BCancelText);
            btnRemove.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_RemovePatch);
            lblPatch.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.Keyid_Installer_SelectPatchToRemove);

            // fill patch combo box with patch names
            foreach (Patch patch in _patches)
            {
                cboPatches.Items.Add(patch.GetName());
            }
        }

        private void BtnRemove_Click(Object sender, EventArgs e)
        {
            // Nothing happens if no item is selected or the selected name is empty.
            string selectedPatch = cboPatches.SelectedItem?.ToString();

            if (!string.IsNullOrEmpty(selectedPatch))
            {
                // find patch
                foreach (Patch patch in _patches)
                {
                    // Names are compared case-insensitively, so every patch whose name matches the
                    // selection runs the removal in turn.
                    if (selectedPatch.Equals(patch.GetName(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // uninstall patch
                        var startInfo = new ProcessStartInfo();
                        // /I re-runs the parent product's install with MSIPATCHREMOVE naming the
                        // patch, and /qb shows only basic progress UI. For example, parent {A} and
                        // patch {B} give "/I {A} MSIPATCHREMOVE={B} /qb".
                        startInfo.Arguments = string.Format("/I {0} MSIPATCHREMOVE={1} /qb", patch.GetParentGuid(), patch.GetPatchGuid());
                        startInfo.FileName = "MSIEXEC.EXE";
                        var proc = new Process
                        {
                            StartInfo = startInfo
                        };
                        proc.Start();

                        // wait for process to finish
                        while (!proc.HasExited)
                        {
                            // Polling every half second on the UI thread keeps the dialog
                            // unresponsive until msiexec exits.
                            System.Threading.Thread.Sleep(500);
                        }

                        // uninstall the program
                        Owner.Close();
                    }
                }
            }
        }
    }
}

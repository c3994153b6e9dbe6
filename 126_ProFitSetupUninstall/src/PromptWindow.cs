/*
 * Maintenance dialog for the installed product that offers repair, uninstall and patch removal.
 * When started with arguments, the constructor runs the matching UninstallMain actions with true
 * and then closes. Otherwise each action button hides the form, calls UninstallMain with false,
 * then closes it. On load the captions are translated. Then each registry value whose name
 * contains "UninstallKey" supplies a product code, and its mangled form locates a Patches key
 * under the S-1-5-18 installer user data. Each patch subkey becomes a Patch in the shared patches
 * list, which enables Remove Patch and is handed to PatchPrompt.
 */
using Microsoft.Win32;
using ProFit.Setup.Translation;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ProFit.Setup.Uninstall
{
    public class PromptWindow : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnRepair;
        private System.Windows.Forms.Button btnUninstall;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblSetup;
        private Button btnPatch;
        /// <summary>
        /// Filled only by PromptWindow_Load, and passed to PatchPrompt when Remove Patch is
        /// clicked.
        /// </summary>
        List<Patch> patches = new List<Patch>();

        public PromptWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Arguments are matched case-insensitively in the order given, so "/repair /uninstall"
        /// runs a reinstall and then an uninstall, and a repeated switch runs twice.
        /// </summary>
        public PromptWindow(string[] args)
        {
            InitializeComponent();
            foreach (var arg in args)
            {
                if (arg.Equals("/uninstall", StringComparison.InvariantCultureIgnoreCase))
                {
                    UninstallMain.Uninstall(true);
                }
                if (arg.Equals("/repair", StringComparison.InvariantCultureIgnoreCase))
                {
                    UninstallMain.Reinstall(true);
                }
            }
            // Any argument, even an unrecognised one such as /x, closes the form, so the dialog
            // stays only for an empty argument list.
            if (args.Length > 0)
            {
                Close();
            }
        }

        private void btnRepair_Click(object sender, EventArgs e)
        {
            // The form is hidden first so it is off screen while the reinstall runs, then closed
            // once the call returns.
            Hide();
            UninstallMain.Reinstall(false);
            Close();
        }

        private void btnUninstall_Click(object sender, EventArgs e)
        {
            Hide();
            UninstallMain.Uninstall(false);
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void PromptWindow_Load(object sender, EventArgs e)
        {
            try
            {
                // Needs to be done in order to bump the culture on this dialog as the base translations should be correct in the MSI and switching the language is not done.
                this.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallLoadManifestTitle);
                this.btnCancel.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.WindowCancel);
                this.btnPatch.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallShieldCaptionMaintenanceButtonRemovePatch);
                this.btnRepair.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallShieldCaptionMaintenanceButtonRepair);
                this.btnUninstall.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallShieldCaptionMaintenanceButtonUninstall);
                this.lblSetup.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallShieldCaptionMaintenance);
            }
            catch
            {
                // If this fails it's not critical.
            }

            // Names of product-key values that contain UninstallKey, gathered before the second
            // loop reads their data.
            List<string> uninstallKeys = new List<string>();
            try
            {
                // Registry64 reads the 64-bit view whatever the process bitness.
                using (RegistryKey proFitKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey actualKey = proFitKey?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit"))
                {
                    // If the product key is absent, actualKey is null and this call throws, so the
                    // outer catch leaves patches empty and Remove Patch disabled.
                    foreach (string keyName in actualKey.GetValueNames())
                    {
                        // Contains is ordinal and case-sensitive, so "MainUninstallKey" matches
                        // but "uninstallkey" does not.
                        if (keyName.Contains("UninstallKey"))
                        {
                            uninstallKeys.Add(keyName);
                        }
                    }

                    foreach (string keyName in uninstallKeys)
                    {
                        string userData = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\";

                        using (RegistryKey hkParent = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                        using (RegistryKey hkUserData = hkParent?.OpenSubKey(userData))
                        {
                            // A missing value makes ToString throw, which leaves this loop for the
                            // outer catch: patches already added are kept and later keys are
                            // skipped.
                            string value = actualKey.GetValue(keyName).ToString();
                            string newKey = UninstallMain.MangleGuid(value);
                            string UninstallDataPath = $"Products\\{newKey}\\Patches\\";
                            string path = userData + UninstallDataPath;
                            // Starts empty so that a missing Products or Patches key, caught
                            // below, adds no Patch for this product.
                            string[] patchDirectoryKeys = new string[] { };
                            try
                            {
                                // OpenSubKey returns null for a missing key, so GetSubKeyNames
                                // then throws into the catch.
                                patchDirectoryKeys = hkUserData.OpenSubKey(UninstallDataPath).GetSubKeyNames();
                            }
                            catch
                            {
                                // If something wrong with the keys, skip, no crash
                            }

                            foreach (var patchKey in patchDirectoryKeys)
                            {
                                // Each Patch gets the full HKLM-relative key path, the unmangled
                                // product value and the patch subkey name.
                                string patchKeyPath = path + patchKey;
                                patches.Add(new Patch(patchKeyPath, value, patchKey));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // this key may not be present
            }

            // Enabled only when at least one patch subkey was found.
            this.btnPatch.Enabled = this.patches.Count > 0;
        }

        private void btnPatch_Click(object sender, EventArgs e)
        {
            PatchPrompt removePatch = new PatchPrompt(patches)
            {
                Owner = this
            };

            // PatchPrompt is shown modeless with this form as owner. Disabling the button
            // afterwards stops a second PatchPrompt from opening from this dialog.
            removePatch.Focus();
            removePatch.Show();

            this.btnPatch.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout with English default texts, which Load replaces when translation
        /// succeeds; Remove Patch starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRepair = new System.Windows.Forms.Button();
            this.btnUninstall = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblSetup = new System.Windows.Forms.Label();
            this.btnPatch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnRepair
            // 
            this.btnRepair.Location = new System.Drawing.Point(5, 61);
            this.btnRepair.Name = "btnRepair";
            this.btnRepair.Size = new System.Drawing.Size(90, 25);
            this.btnRepair.TabIndex = 0;
            this.btnRepair.Text = "Repair";
            this.btnRepair.UseVisualStyleBackColor = true;
            this.btnRepair.Click += new System.EventHandler(this.btnRepair_Click);
            // 
            // btnUninstall
            // 
            this.btnUninstall.Location = new System.Drawing.Point(101, 61);
            this.btnUninstall.Name = "btnUninstall";
            this.btnUninstall.Size = new System.Drawing.Size(90, 25);
            this.btnUninstall.TabIndex = 1;
            this.btnUninstall.Text = "Uninstall";
            this.btnUninstall.UseVisualStyleBackColor = true;
            this.btnUninstall.Click += new System.EventHandler(this.btnUninstall_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(101, 92);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblSetup
            // 
            this.lblSetup.AutoSize = true;
            this.lblSetup.Location = new System.Drawing.Point(50, 27);
            this.lblSetup.Name = "label1";
            this.lblSetup.Size = new System.Drawing.Size(202, 13);
            this.lblSetup.TabIndex = 3;
            this.lblSetup.Text = "Please select one of the following options";
            // 
            // btnPatch
            // 
            this.btnPatch.Enabled = false;
            this.btnPatch.Location = new System.Drawing.Point(197, 61);
            this.btnPatch.Name = "btnPatch";
            this.btnPatch.Size = new System.Drawing.Size(90, 25);
            this.btnPatch.TabIndex = 4;
            this.btnPatch.Text = "Remove Patch";
            this.btnPatch.UseVisualStyleBackColor = true;
            this.btnPatch.Click += new System.EventHandler(this.btnPatch_Click);
            // 
            // PromptWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(293, 128);
            this.Controls.Add(this.btnPatch);
            this.Controls.Add(this.lblSetup);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUninstall);
            this.Controls.Add(this.btnRepair);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PromptWindow";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pro Fit Setup Utility";
            this.Load += new System.EventHandler(this.PromptWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

using System.Diagnostics.CodeAnalysis;

namespace ProFit.Setup.Uninstall
{
    [ExcludeFromCodeCoverage]
    partial class PatchPrompt
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     true if managed resources should be
        ///     disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cboPatches = new System.Windows.Forms.ComboBox();
            this.lblPatch = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnCancel2 = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // 
            // cboPatches
            // 
            this.cboPatches.FormattingEnabled = true;
            this.cboPatches.Location = new System.Drawing.Point(159, 55);
            this.cboPatches.Name = "cboPatches";
            this.cboPatches.Size = new System.Drawing.Size(121, 21);
            this.cboPatches.TabIndex = 0;

            // 
            // lblPatch
            // 
            this.lblPatch.AutoSize = true;
            this.lblPatch.Location = new System.Drawing.Point(12, 58);
            this.lblPatch.Name = "lblPatch";
            this.lblPatch.Size = new System.Drawing.Size(123, 13);
            this.lblPatch.TabIndex = 1;
            this.lblPatch.Text = "Select Patch to Remove";

            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(42, 115);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(80, 23);
            this.btnRemove.TabIndex = 2;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.BtnRemove_Click);

            // 
            // btnCancel2
            // 
            this.btnCancel2.Location = new System.Drawing.Point(159, 115);
            this.btnCancel2.Name = "btnCancel2";
            this.btnCancel2.Size = new System.Drawing.Size(80, 23);
            this.btnCancel2.TabIndex = 3;
            this.btnCancel2.Text = "Cancel";
            this.btnCancel2.UseVisualStyleBackColor = true;
            this.btnCancel2.Click += new System.EventHandler(this.BtnCancel2_Click);

            // 
            // PatchPrompt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 159);
            this.Controls.Add(this.btnCancel2);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.lblPatch);
            this.Controls.Add(this.cboPatches);
            this.Name = "PatchPrompt";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Patch Removal";
            this.Load += new System.EventHandler(this.PatchPrompt_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox cboPatches;
        private System.Windows.Forms.Label lblPatch;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnCancel2;
    }
}

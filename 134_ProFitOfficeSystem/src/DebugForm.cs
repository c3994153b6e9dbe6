/*
 * Shows an OfficeSystemItem for inspection. SetItem clears every view, fetches the item's data,
 * then fills the title, the length label, the item-data text box and the property grid. Selecting
 * a grid property enables View Object only when the value is an IOfficeSystemItem. Clicking it
 * passes that value back into SetItem, so nested items can be walked. Switching tabs disables the
 * button again unless the Properties tab is active and its selection still holds an item.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace ProFit.OfficeSystem
{
	public class DebugForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblLength;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabProperties;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.Button btnViewObject;
		private System.Windows.Forms.TabPage tabItemData;
		private System.Windows.Forms.TabPage tabTokenData;
		private System.Windows.Forms.TextBox XmlTokenData;
		private System.Windows.Forms.TextBox XmlItemData;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DebugForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            XmlItemData.Text = string.Empty;
            XmlTokenData.Text = string.Empty;
			// The handlers are wired after InitializeComponent, and both only toggle
			// btnViewObject.
			propertyGrid1.SelectedGridItemChanged +=new System.Windows.Forms.SelectedGridItemChangedEventHandler(this.PropertyGrid1_SelectedGridItemChanged);
			this.tabControl.SelectedIndexChanged +=new System.EventHandler(this.TabControl_SelectedIndexChanged);
		}	

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabTokenData = new System.Windows.Forms.TabPage();
            this.XmlTokenData = new System.Windows.Forms.TextBox();
            this.tabItemData = new System.Windows.Forms.TabPage();
            this.XmlItemData = new System.Windows.Forms.TextBox();
            this.tabProperties = new System.Windows.Forms.TabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.label1 = new System.Windows.Forms.Label();
            this.lblLength = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnViewObject = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tabTokenData.SuspendLayout();
            this.tabItemData.SuspendLayout();
            this.tabProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.tabControl.Controls.Add(this.tabTokenData);
            this.tabControl.Controls.Add(this.tabItemData);
            this.tabControl.Controls.Add(this.tabProperties);
            this.tabControl.Location = new global::System.Drawing.Point(8, 8);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new global::System.Drawing.Size(760, 352);
            this.tabControl.TabIndex = 0;
            // 
            // tabTokenData
            // 
            this.tabTokenData.Controls.Add(this.XmlTokenData);
            this.tabTokenData.Location = new global::System.Drawing.Point(4, 22);
            this.tabTokenData.Name = "tabTokenData";
            this.tabTokenData.Size = new global::System.Drawing.Size(752, 326);
            this.tabTokenData.TabIndex = 0;
            this.tabTokenData.Text = "Info Data";
            // 
            // XmlTokenData
            // 
            this.XmlTokenData.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.XmlTokenData.Location = new global::System.Drawing.Point(0, 0);
            this.XmlTokenData.Name = "XmlTokenData";
            this.XmlTokenData.Size = new global::System.Drawing.Size(752, 328);
            this.XmlTokenData.TabIndex = 0;
            this.XmlTokenData.Multiline = true;
            this.XmlTokenData.ScrollBars = global::System.Windows.Forms.ScrollBars.Both;
            // 
            // tabItemData
            // 
            this.tabItemData.Controls.Add(this.XmlItemData);
            this.tabItemData.Location = new global::System.Drawing.Point(4, 22);
            this.tabItemData.Name = "tabItemData";
            this.tabItemData.Size = new global::System.Drawing.Size(752, 326);
            this.tabItemData.TabIndex = 1;
            this.tabItemData.Text = "Item Data";
            // 
            // XmlItemData
            // 
            this.XmlItemData.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.XmlItemData.Location = new global::System.Drawing.Point(0, 0);
            this.XmlItemData.Name = "XmlItemData";
            this.XmlItemData.Size = new global::System.Drawing.Size(752, 328);
            this.XmlItemData.TabIndex = 0;
            this.XmlItemData.Multiline = true;
            this.XmlItemData.ScrollBars = global::System.Windows.Forms.ScrollBars.Both;
            // 
            // tabProperties
            // 
            this.tabProperties.Controls.Add(this.propertyGrid1);
            this.tabProperties.Location = new global::System.Drawing.Point(4, 22);
            this.tabProperties.Name = "tabProperties";
            this.tabProperties.Size = new global::System.Drawing.Size(752, 326);
            this.tabProperties.TabIndex = 2;
            this.tabProperties.Text = "Properties";
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.propertyGrid1.CommandsVisibleIfAvailable = true;
            this.propertyGrid1.HelpVisible = false;
            this.propertyGrid1.LargeButtons = false;
            this.propertyGrid1.LineColor = global::System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid1.Location = new global::System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new global::System.Drawing.Size(752, 328);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.Text = "propertyGrid1";
            this.propertyGrid1.ToolbarVisible = false;
            this.propertyGrid1.ViewBackColor = global::System.Drawing.SystemColors.Window;
            this.propertyGrid1.ViewForeColor = global::System.Drawing.SystemColors.WindowText;
            // 
            // label1
            // 
            this.label1.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left;
            this.label1.Location = new global::System.Drawing.Point(16, 368);
            this.label1.Name = "label1";
            this.label1.Size = new global::System.Drawing.Size(72, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Data Length:";
            // 
            // lblLength
            // 
            this.lblLength.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left;
            this.lblLength.Location = new global::System.Drawing.Point(88, 368);
            this.lblLength.Name = "lblLength";
            this.lblLength.TabIndex = 2;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new global::System.Drawing.Point(688, 368);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            // 
            // btnViewObject
            // 
            this.btnViewObject.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
            this.btnViewObject.Enabled = false;
            this.btnViewObject.Location = new global::System.Drawing.Point(600, 368);
            this.btnViewObject.Name = "btnViewObject";
            this.btnViewObject.TabIndex = 4;
            this.btnViewObject.Text = "View Object";
            this.btnViewObject.Click += new global::System.EventHandler(this.BtnViewObject_Click);
            // 
            // DebugForm
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleBaseSize = new global::System.Drawing.Size(5, 13);
            this.CancelButton = this.btnClose;
            this.ClientSize = new global::System.Drawing.Size(776, 398);
            this.Controls.Add(this.btnViewObject);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblLength);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tabControl);
            this.Name = "DebugForm";
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = global::System.Windows.Forms.FormWindowState.Maximized;
            this.tabControl.ResumeLayout(false);
            this.tabTokenData.ResumeLayout(false);
            this.tabItemData.ResumeLayout(false);
            this.tabProperties.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

		/// <summary>
		/// A null selection leaves the button state as it was. Rows without a PropertyDescriptor,
		/// or with a null value, disable the button.
		/// </summary>
		private void PropertyGrid1_SelectedGridItemChanged(object sender, System.Windows.Forms.SelectedGridItemChangedEventArgs e)
		{
			if(e.NewSelection == null)
				return;

			if(e.NewSelection.PropertyDescriptor == null)
			{
				btnViewObject.Enabled = false;
				return;
			}

			object objValue = e.NewSelection.Value;
			
			if(objValue == null)
			{
				btnViewObject.Enabled = false;
				return;
			}
			else
			{
				btnViewObject.Enabled = (objValue is IOfficeSystemItem);
			}
		}

		private void BtnViewObject_Click(object sender, System.EventArgs e)
		{
			GridItem item = this.propertyGrid1.SelectedGridItem;
			
			if(item == null)
				return;

			// The button is enabled for any IOfficeSystemItem, but SetItem needs the concrete
			// OfficeSystemItem, so other implementations do nothing here.
			OfficeSystemItem osItem = item.Value as OfficeSystemItem;

			if(osItem == null)
				return;

			SetItem(osItem);
		}

		private void TabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.btnViewObject.Enabled = false;
			// Index 2 is the Properties tab, so on the two text tabs the button always stays
			// disabled.
			if(this.tabControl.SelectedIndex < 2)
				return;

			GridItem item = this.propertyGrid1.SelectedGridItem;

			if(item == null)
				return;

			if(!(item.Value is IOfficeSystemItem))
				return;

			this.btnViewObject.Enabled = true;
		}
		public void SetItem(OfficeSystemItem item)
		{
			string strTokenData = string.Empty;
			string strItemData = string.Empty;
			
			// Reset First
			this.Text = string.Empty;
			// Everything is cleared before the early returns, so a null, new or zero-length item
			// leaves a blank form with length 0 instead of the previous item's data.
			this.lblLength.Text = "0";
			this.XmlItemData.Text   = string.Empty;
			this.XmlTokenData.Text = string.Empty;
			this.propertyGrid1.SelectedObject = null;

			if(item == null)
				return;

			if(item.IsNew)
                return;

			(strItemData, long iLength) = item.Fetch(true);

			// A fetch reporting zero length counts as no data, and the form stays cleared.
			if(iLength == 0)
				return;

			this.Text				= item.Description;
            this.lblLength.Text     = iLength.ToString( CultureInfo.InvariantCulture );
			this.XmlTokenData.Text = strTokenData;
            this.XmlItemData.Text   = strItemData;
            this.propertyGrid1.SelectedObject = item;
		}
	}
}

/*
 * Shows a small, always-on-top tool window that displays counters for the current process. A
 * designer-built timer, enabled from construction, calls PerformDiagnostics every 1000 ms. Each
 * call refreshes the cached Process object and writes the handle, thread and memory figures into
 * the value labels, along with a count read from GDICounter. The Collect button forces garbage
 * collections so the effect can be watched on the next tick.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using ProFit.Application.Main.Dialogs;

namespace ProFit.Application.Main
{
	/// <summary>
	/// Shows memory, thread and handle counts of the current process.
	/// </summary>
	public class MemoryDiagnostics : Form
	{
	    /// <summary>
	    /// Process caches its values after the first read, which is why PerformDiagnostics calls
	    /// Refresh on it before each read.
	    /// </summary>
	    private Process m_process;

		private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Button CollectButton;
        private Label ThreadCount;
        private Label HandleCount;
        private Label VirtualMemory;
        private Label PhysicalMemory;
        private Label TotalMemory;
        private Label label6;
        private Label PrivateMemory;
        private Label label7;
        private Label GDIHandles;
        private System.Windows.Forms.Timer timer1;

		public MemoryDiagnostics()
		{
			InitializeComponent();
            Location = new System.Drawing.Point( 0, 0 );

	        try
	        {
	            m_process = Process.GetCurrentProcess();
                // Reading HandleCount once here makes an unsupported platform throw during
                // construction, where the exception is caught. After that, failures on each tick
                // are caught in PerformDiagnostics and the labels keep their previous text,
                // starting as ?.
                int dummy = m_process.HandleCount;
	        }
            catch( PlatformNotSupportedException )
            { }
        }

        private void CollectButton_Click( object sender, EventArgs e )
        {
            // Each parameterless GC.Collect call forces a blocking collection of all generations.
            GC.Collect();
            GC.Collect();
            GC.Collect();
        }

        private void PerformDiagnostics()
        {
            try
            {
                m_process.Refresh();

                // The format adds group separators from the current culture and prints 0 for zero.
                // For example, 1234567 becomes 1,234,567 in an English culture.
                HandleCount.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", m_process.HandleCount );
                ThreadCount.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", m_process.Threads.Count );
                PhysicalMemory.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", m_process.WorkingSet64 );
                VirtualMemory.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", m_process.VirtualMemorySize64 );
                PrivateMemory.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", m_process.PrivateMemorySize64 );
                // The total is the sum of the virtual size and the working set, both taken from
                // the same refresh.
                TotalMemory.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", m_process.VirtualMemorySize64 + m_process.WorkingSet64 );

                // The counter object is disposed straight after its HandleCount is read, once on
                // every tick.
                using( GDICounter gdiCounter = new GDICounter( false ) )
                {
                    GDIHandles.Text = System.String.Format( CultureInfo.CurrentCulture, "{0:###,###,###,##0}", gdiCounter.HandleCount );
                }
            }
            catch( Exception )
            {
                // Ignore - Just don't refresh.
            }
        }

        private void timer1_Tick( object sender, EventArgs e )
        {
            PerformDiagnostics();
        }

        private void MemoryDiagnostics_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Disposing the timer when the form starts closing stops any further Tick calls from
            // reaching labels that are being torn down.
            timer1.Dispose();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.CollectButton = new System.Windows.Forms.Button();
            this.ThreadCount = new System.Windows.Forms.Label();
            this.HandleCount = new System.Windows.Forms.Label();
            this.VirtualMemory = new System.Windows.Forms.Label();
            this.PhysicalMemory = new System.Windows.Forms.Label();
            this.TotalMemory = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.PrivateMemory = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.GDIHandles = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer( this.components );
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 3, 31 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 96, 24 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Handle Count:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 3, 52 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 96, 24 );
            this.label2.TabIndex = 1;
            this.label2.Text = "Virtual Memory:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point( 3, 73 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 96, 24 );
            this.label3.TabIndex = 2;
            this.label3.Text = "Physical Memory:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point( 3, 9 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 96, 24 );
            this.label4.TabIndex = 3;
            this.label4.Text = "Thread Count:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point( 3, 116 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 96, 24 );
            this.label5.TabIndex = 4;
            this.label5.Text = "Total Memory:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // CollectButton
            // 
            this.CollectButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
                                                                   | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.CollectButton.Location = new System.Drawing.Point( 66, 170 );
            this.CollectButton.Name = "CollectButton";
            this.CollectButton.Size = new System.Drawing.Size( 77, 23 );
            this.CollectButton.TabIndex = 5;
            this.CollectButton.Text = "Collect";
            this.CollectButton.UseVisualStyleBackColor = true;
            this.CollectButton.Click += new System.EventHandler( this.CollectButton_Click );
            // 
            // ThreadCount
            // 
            this.ThreadCount.Location = new System.Drawing.Point( 105, 9 );
            this.ThreadCount.Name = "ThreadCount";
            this.ThreadCount.Size = new System.Drawing.Size( 89, 24 );
            this.ThreadCount.TabIndex = 6;
            this.ThreadCount.Text = "?";
            this.ThreadCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // HandleCount
            // 
            this.HandleCount.Location = new System.Drawing.Point( 105, 31 );
            this.HandleCount.Name = "HandleCount";
            this.HandleCount.Size = new System.Drawing.Size( 89, 24 );
            this.HandleCount.TabIndex = 7;
            this.HandleCount.Text = "?";
            this.HandleCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // VirtualMemory
            // 
            this.VirtualMemory.Location = new System.Drawing.Point( 105, 52 );
            this.VirtualMemory.Name = "VirtualMemory";
            this.VirtualMemory.Size = new System.Drawing.Size( 89, 24 );
            this.VirtualMemory.TabIndex = 8;
            this.VirtualMemory.Text = "?";
            this.VirtualMemory.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // PhysicalMemory
            // 
            this.PhysicalMemory.Location = new System.Drawing.Point( 105, 73 );
            this.PhysicalMemory.Name = "PhysicalMemory";
            this.PhysicalMemory.Size = new System.Drawing.Size( 89, 24 );
            this.PhysicalMemory.TabIndex = 9;
            this.PhysicalMemory.Text = "?";
            this.PhysicalMemory.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // TotalMemory
            // 
            this.TotalMemory.Location = new System.Drawing.Point( 105, 116 );
            this.TotalMemory.Name = "TotalMemory";
            this.TotalMemory.Size = new System.Drawing.Size( 89, 24 );
            this.TotalMemory.TabIndex = 10;
            this.TotalMemory.Text = "?";
            this.TotalMemory.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point( 3, 94 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 96, 24 );
            this.label6.TabIndex = 11;
            this.label6.Text = "Private Memory:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // PrivateMemory
            // 
            this.PrivateMemory.Location = new System.Drawing.Point( 105, 94 );
            this.PrivateMemory.Name = "PrivateMemory";
            this.PrivateMemory.Size = new System.Drawing.Size( 89, 24 );
            this.PrivateMemory.TabIndex = 12;
            this.PrivateMemory.Text = "?";
            this.PrivateMemory.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point( 3, 140 );
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size( 96, 24 );
            this.label7.TabIndex = 13;
            this.label7.Text = "GDI Handles:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // GDIHandles
            // 
            this.GDIHandles.Location = new System.Drawing.Point( 105, 140 );
            this.GDIHandles.Name = "GDIHandles";
            this.GDIHandles.Size = new System.Drawing.Size( 89, 24 );
            this.GDIHandles.TabIndex = 14;
            this.GDIHandles.Text = "?";
            this.GDIHandles.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler( this.timer1_Tick );
            // 
            // MemoryDiagnostics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 208, 205 );
            this.Controls.Add( this.GDIHandles );
            this.Controls.Add( this.label7 );
            this.Controls.Add( this.PrivateMemory );
            this.Controls.Add( this.label6 );
            this.Controls.Add( this.TotalMemory );
            this.Controls.Add( this.PhysicalMemory );
            this.Controls.Add( this.VirtualMemory );
            this.Controls.Add( this.HandleCount );
            this.Controls.Add( this.ThreadCount );
            this.Controls.Add( this.CollectButton );
            this.Controls.Add( this.label5 );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MemoryDiagnostics";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "  Memory Diagnostics";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.MemoryDiagnostics_FormClosing );
            this.ResumeLayout( false );

		}

		#endregion
	}
}

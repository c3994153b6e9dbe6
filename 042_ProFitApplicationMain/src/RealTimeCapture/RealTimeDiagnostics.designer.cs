namespace ProFit.Application.Main.RealTimeCapture
{
    partial class RealTimeDiagnostics
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be discarded; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.commLatencyValue = new System.Windows.Forms.Label();
            this.uiLatencyValue = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.animationLatencyValue = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "RTD Comm Latency:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 37);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "RTD UI Latency:";
            // 
            // commLatencyValue
            // 
            this.commLatencyValue.AutoSize = true;
            this.commLatencyValue.Location = new System.Drawing.Point(125, 9);
            this.commLatencyValue.Name = "commLatencyValue";
            this.commLatencyValue.Size = new System.Drawing.Size(0, 13);
            this.commLatencyValue.TabIndex = 2;
            // 
            // uiLatencyValue
            // 
            this.uiLatencyValue.AutoSize = true;
            this.uiLatencyValue.Location = new System.Drawing.Point(125, 36);
            this.uiLatencyValue.Name = "uiLatencyValue";
            this.uiLatencyValue.Size = new System.Drawing.Size(0, 13);
            this.uiLatencyValue.TabIndex = 3;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // animationLatencyValue
            // 
            this.animationLatencyValue.AutoSize = true;
            this.animationLatencyValue.Location = new System.Drawing.Point(125, 69);
            this.animationLatencyValue.Name = "animationLatencyValue";
            this.animationLatencyValue.Size = new System.Drawing.Size(0, 13);
            this.animationLatencyValue.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 65);
            this.label4.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(97, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Animation Latency:";
            // 
            // RealTimeDiagnostics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(402, 93);
            this.Controls.Add(this.animationLatencyValue);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.uiLatencyValue);
            this.Controls.Add(this.commLatencyValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "RealTimeDiagnostics";
            this.Text = "RealTimeDiagnostics";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label commLatencyValue;
        private System.Windows.Forms.Label uiLatencyValue;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label animationLatencyValue;
        private System.Windows.Forms.Label label4;
    }
}

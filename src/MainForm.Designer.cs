namespace Honeywell.SPMFlex.ManufacturingTestApp
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.testAppIndication = new System.Windows.Forms.Label();
            this.IPAddressField = new System.Windows.Forms.Label();
            this.testBox = new System.Windows.Forms.PictureBox();
            this.connectionStatusLabel = new System.Windows.Forms.Label();
            this.ConnectionStatus = new System.Windows.Forms.TextBox();
            this.spiTimer = new System.Windows.Forms.Timer();
            this.ipTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // testAppIndication
            // 
            this.testAppIndication.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.testAppIndication.Location = new System.Drawing.Point(12, 12);
            this.testAppIndication.Name = "testAppIndication";
            this.testAppIndication.Size = new System.Drawing.Size(295, 21);
            this.testAppIndication.Text = "Factory test software running.";
            // 
            // IPAddressField
            // 
            this.IPAddressField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.IPAddressField.Location = new System.Drawing.Point(12, 33);
            this.IPAddressField.Name = "IPAddressField";
            this.IPAddressField.Size = new System.Drawing.Size(295, 20);
            this.IPAddressField.Text = "IP address:";
            // 
            // testBox
            // 
            this.testBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.testBox.Location = new System.Drawing.Point(0, 0);
            this.testBox.Name = "testBox";
            this.testBox.Size = new System.Drawing.Size(320, 240);
            this.testBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.testBox.Visible = false;
            // 
            // connectionStatusLabel
            // 
            this.connectionStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.connectionStatusLabel.Location = new System.Drawing.Point(12, 53);
            this.connectionStatusLabel.Name = "connectionStatusLabel";
            this.connectionStatusLabel.Size = new System.Drawing.Size(295, 20);
            this.connectionStatusLabel.Text = "SPI connection status:";
            // 
            // ConnectionStatus
            // 
            this.ConnectionStatus.Location = new System.Drawing.Point(12, 70);
            this.ConnectionStatus.Multiline = true;
            this.ConnectionStatus.Name = "ConnectionStatus";
            this.ConnectionStatus.Size = new System.Drawing.Size(295, 158);
            this.ConnectionStatus.TabIndex = 6;
            this.ConnectionStatus.Text = "Disconnected";
            // 
            // spiTimer
            // 
            this.spiTimer.Enabled = true;
            this.spiTimer.Tick += new System.EventHandler(this.spiTimer_Tick);
            // 
            // ipTimer
            // 
            this.ipTimer.Interval = 5000;
            this.ipTimer.Enabled = true;
            this.ipTimer.Tick += new System.EventHandler(this.ipTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.ConnectionStatus);
            this.Controls.Add(this.connectionStatusLabel);
            this.Controls.Add(this.IPAddressField);
            this.Controls.Add(this.testAppIndication);
            this.Controls.Add(this.testBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label testAppIndication;
        private System.Windows.Forms.Label IPAddressField;
        private System.Windows.Forms.PictureBox testBox;
        private System.Windows.Forms.Label connectionStatusLabel;
        private System.Windows.Forms.TextBox ConnectionStatus;
        private System.Windows.Forms.Timer spiTimer;
        private System.Windows.Forms.Timer ipTimer;
    }
}

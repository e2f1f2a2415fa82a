namespace EVTARA.FIT.SmartClassFiber
{
    partial class SmartFiberDiag
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lbOutput = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.lblLocked = new System.Windows.Forms.Label();
            this.trackExposure = new System.Windows.Forms.TrackBar();
            this.lblExposure = new System.Windows.Forms.Label();
            this.cmbCommand = new System.Windows.Forms.ComboBox();
            this.btnSaveLog = new System.Windows.Forms.Button();
            this.lblInspectionVer = new System.Windows.Forms.Label();
            this.lblFirmwareVersion = new System.Windows.Forms.Label();
            this.showOutgoingChkBx = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposure)).BeginInit();
            this.SuspendLayout();
            // 
            // lbOutput
            // 
            this.lbOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbOutput.FormattingEnabled = true;
            this.lbOutput.Location = new System.Drawing.Point(286, 0);
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.Size = new System.Drawing.Size(323, 355);
            this.lbOutput.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Command";
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(218, 38);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(62, 23);
            this.btnSend.TabIndex = 3;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(12, 220);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(124, 23);
            this.btnClear.TabIndex = 5;
            this.btnClear.Text = "Clear List";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // lblLocked
            // 
            this.lblLocked.AutoSize = true;
            this.lblLocked.Location = new System.Drawing.Point(15, 184);
            this.lblLocked.Name = "lblLocked";
            this.lblLocked.Size = new System.Drawing.Size(43, 13);
            this.lblLocked.TabIndex = 8;
            this.lblLocked.Text = "Locked";
            // 
            // trackExposure
            // 
            this.trackExposure.Location = new System.Drawing.Point(76, 82);
            this.trackExposure.Maximum = 100;
            this.trackExposure.Name = "trackExposure";
            this.trackExposure.Size = new System.Drawing.Size(160, 45);
            this.trackExposure.TabIndex = 9;
            this.trackExposure.Scroll += new System.EventHandler(this.trackExposure_Scroll);
            // 
            // lblExposure
            // 
            this.lblExposure.AutoSize = true;
            this.lblExposure.Location = new System.Drawing.Point(15, 98);
            this.lblExposure.Name = "lblExposure";
            this.lblExposure.Size = new System.Drawing.Size(51, 13);
            this.lblExposure.TabIndex = 10;
            this.lblExposure.Text = "Exposure";
            // 
            // cmbCommand
            // 
            this.cmbCommand.FormattingEnabled = true;
            this.cmbCommand.Items.AddRange(new object[] {
            "Active",
            "CAL",
            "CaptureButtonMode",
            "CladdingChipSensitivity",
            "CladdingDiam",
            "CladdingDirtSensitivity",
            "CoreDiam",
            "ECH",
            "ERR",
            "EXP",
            "FerruleDirtSensitivity",
            "FiberKind",
            "FiberTracking",
            "FindDarkScratches",
            "FindScratches",
            "ForceUsbFS",
            "HighMagExpLive",
            "HighMagExpStill",
            "ID",
            "LowMagExpLive",
            "LowMagExpStill",
            "MAG",
            "MaxChipArea",
            "MaxChipDiam",
            "MaxChipExtent",
            "MaxDirtArea",
            "MaxDirtDiam",
            "MaximumScratches",
            "MaxNumChip",
            "MaxNumDirt",
            "MaxNumScratch",
            "MaxScratchWidth",
            "MaxSumChipArea",
            "MaxSumChipDiam",
            "MaxSumChipExtent",
            "MaxSumDirtArea",
            "MaxSumDirtDiam",
            "MinChipArea",
            "MinChipDiam",
            "MinChipExtent",
            "MinDirtArea",
            "MinDirtDiam",
            "MinScratchWidth",
            "MOD",
            "Name",
            "Name",
            "PNX",
            "PNY",
            "ScratchSensitivity",
            "SendFocus",
            "SHU",
            "SNO",
            "STA",
            "StillImageMag",
            "TST",
            "ULK",
            "UMPerPixel",
            "UsbVideoSize",
            "USP",
            "VER",
            "VID",
            "ZON"});
            this.cmbCommand.Location = new System.Drawing.Point(76, 39);
            this.cmbCommand.Name = "cmbCommand";
            this.cmbCommand.Size = new System.Drawing.Size(136, 21);
            this.cmbCommand.Sorted = true;
            this.cmbCommand.TabIndex = 11;
            this.cmbCommand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbCommand_KeyDown);
            // 
            // btnSaveLog
            // 
            this.btnSaveLog.Location = new System.Drawing.Point(12, 259);
            this.btnSaveLog.Name = "btnSaveLog";
            this.btnSaveLog.Size = new System.Drawing.Size(124, 23);
            this.btnSaveLog.TabIndex = 12;
            this.btnSaveLog.Text = "Save Log";
            this.btnSaveLog.UseVisualStyleBackColor = true;
            this.btnSaveLog.Click += new System.EventHandler(this.btnSaveLog_Click);
            // 
            // lblInspectionVer
            // 
            this.lblInspectionVer.AutoSize = true;
            this.lblInspectionVer.Location = new System.Drawing.Point(15, 132);
            this.lblInspectionVer.Name = "lblInspectionVer";
            this.lblInspectionVer.Size = new System.Drawing.Size(130, 13);
            this.lblInspectionVer.TabIndex = 13;
            this.lblInspectionVer.Text = "Inspection Engine Version";
            // 
            // lblFirmwareVersion
            // 
            this.lblFirmwareVersion.AutoSize = true;
            this.lblFirmwareVersion.Location = new System.Drawing.Point(15, 158);
            this.lblFirmwareVersion.Name = "lblFirmwareVersion";
            this.lblFirmwareVersion.Size = new System.Drawing.Size(87, 13);
            this.lblFirmwareVersion.TabIndex = 14;
            this.lblFirmwareVersion.Text = "Firmware Version";
            // 
            // showOutgoingChkBx
            // 
            this.showOutgoingChkBx.AutoSize = true;
            this.showOutgoingChkBx.Checked = true;
            this.showOutgoingChkBx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showOutgoingChkBx.Location = new System.Drawing.Point(157, 220);
            this.showOutgoingChkBx.Name = "showOutgoingChkBx";
            this.showOutgoingChkBx.Size = new System.Drawing.Size(15, 14);
            this.showOutgoingChkBx.TabIndex = 16;
            this.showOutgoingChkBx.UseVisualStyleBackColor = true;
            this.showOutgoingChkBx.CheckedChanged += new System.EventHandler(this.showOutgoingChkBx_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(178, 220);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Show Outgoing";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(178, 233);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Messages";
            // 
            // SmartFiberDiag
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(609, 362);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.showOutgoingChkBx);
            this.Controls.Add(this.lblFirmwareVersion);
            this.Controls.Add(this.lblInspectionVer);
            this.Controls.Add(this.btnSaveLog);
            this.Controls.Add(this.cmbCommand);
            this.Controls.Add(this.lblExposure);
            this.Controls.Add(this.trackExposure);
            this.Controls.Add(this.lblLocked);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbOutput);
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "SmartFiberDiag";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Diagnostics_FormClosing);
            this.Load += new System.EventHandler(this.Diagnostics_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackExposure)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListBox lbOutput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Label lblLocked;
        private System.Windows.Forms.TrackBar trackExposure;
        private System.Windows.Forms.Label lblExposure;
        private System.Windows.Forms.ComboBox cmbCommand;
        private System.Windows.Forms.Button btnSaveLog;
        private System.Windows.Forms.Label lblInspectionVer;
        private System.Windows.Forms.Label lblFirmwareVersion;
        private System.Windows.Forms.CheckBox showOutgoingChkBx;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}

/*
 * A diagnostics window for a connected fiber device. It logs timestamped message text into a list
 * box, sends typed commands, shows the firmware version, inspection engine version and lock state,
 * and lets the exposure slider drive one device host type. The public setters and loggers may be
 * called from any thread; each one re-posts itself to the UI thread with BeginInvoke. The title is
 * built in two steps: setting MsgStream rewrites it, and setting Device appends to it. Setting
 * MsgStream after Device therefore drops the device path from the title. Closing the window only
 * hides it, so the same instance and its log can be shown again, and IsLoaded turns true once the
 * Load handler has run.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.SmartClassFiber
{
	public class TinyInfo
	{
		public bool Pass { get; set; }
		public Version Version { get; set; }
  	}

	public class UploadInfo
	{
		public int UploadStatus { get; set; }
		public int UploadSize { get; set; }
		public int UploadChecksum { get; set; }
		public int FlashStatus { get; set; }

		/// <summary>
		/// The result reads like "Status = 1 Size = 2048, Checksum = 77, Flash Status = 0", with
		/// the four integers in declaration order.
		/// </summary>
		public override string ToString()
		{
			return String.Format("Status = {0} Size = {1}, Checksum = {2}, Flash Status = {3}", UploadStatus, UploadSize, UploadChecksum, FlashStatus);
		}
	}

	public class UploadRequestInfo
	{
		public int Size { get; set; }
		public int Offset { get; set; }

		public UploadRequestInfo(int size, int offset)
		{
			this.Size = size;
			this.Offset = offset;
		}
	}
			
    public partial class SmartFiberDiag : Form
    {
        public SmartFiberDiag()
        {
            InitializeComponent();
        }

        public bool IsLoaded { get { return _isLoaded; } }

        #region MsgStream property
        private ISCFBinaryMsgStream _msgStream = null;
        public ISCFBinaryMsgStream MsgStream
        {
            get { return this._msgStream; }
            set
            {
                this._msgStream = value;
                UpdateTitle();
            }
        }

		/// <summary>
		/// Device types not named in the switch leave name empty, so the title starts with a space
		/// before the connection string. When the stream is null, the title is left unchanged.
		/// </summary>
		internal void UpdateTitle()
        {
			if (_msgStream != null)
			{
				string name = "";
				switch (_msgStream.DeviceType)
				{
					case SCFDeviceType.Dolphin:
					case SCFDeviceType.Bufeo:
					case SCFDeviceType.Boto:
						name = "P5000i";
						break;
					case SCFDeviceType.HD4i:
					case SCFDeviceType.HD4iP:
					case SCFDeviceType.OLP_82:
					case SCFDeviceType.OLP_82P:
                    case SCFDeviceType.FVAi_2400:
                    case SCFDeviceType.FVAi_2400_L:
                    case SCFDeviceType.FVAi_2200:
                    case SCFDeviceType.FVAi_2080:
                    case SCFDeviceType.FVDi_2400:
                    case SCFDeviceType.FVDi_2400_L:
                    case SCFDeviceType.FVDi_2200:
                    case SCFDeviceType.FVDi_2080:
                    case SCFDeviceType.FiberChek:
						// Enum names map to display text by swapping underscores for hyphens, so
						// FVAi_2400_L becomes "FVAi-2400-L".
						name = _msgStream.DeviceType.ToString().Replace('_', '-');
						break;
					case SCFDeviceType.Pacu:
						name = "FBPP-WiFi";
						break;
				}
				this.Text = name + " " + _msgStream.ConnectionString;
			}
        }
        #endregion

        #region Device property
        private SCFDeviceHostBase _device = null;
        public SCFDeviceHostBase Device
        {
            get { return this._device; }
            set
            {
                // Each set appends to the current title rather than rebuilding it, so assigning
                // Device twice leaves two paths in the title.
                this._device = value;
                this.Text += " " + (_device != null ? _device.ConnectionPathID : string.Empty);
            }
        }
        #endregion
        
        /// <summary>
        /// The trackbar's range is 0 to 100 from the designer, and a value outside it throws when
        /// the posted call runs on the UI thread.
        /// </summary>
        public void SetLED(int val)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action<int>(this.SetLED), val);
                return;
            }

            this.trackExposure.Value = val;
        }
        
        public void SetFirmwareVersion(string ver)
        {
            if (this.InvokeRequired)
            {
				BeginInvoke(new Action<string>(this.SetFirmwareVersion), ver);
                return;
            }

            this.lblFirmwareVersion.Text = string.Format("p5000i Firmware Version {0}", ver);
        }

        /// <summary>
        /// Lines starting with OPMREAD are dropped before the thread hop. Any exception is
        /// swallowed, including one from a null output.
        /// </summary>
        public void WriteOutput(string output)
        {
            try
            {
                if (output.StartsWith("OPMREAD"))
                    return;

                if (this.InvokeRequired)
                {
                    BeginInvoke(new Action<string>(this.WriteOutput), output);
                    return;
                }

                DateTime d = DateTime.Now;
                lbOutput.Items.Add(string.Format("[{0}:{1}] {2}", d.ToString("G"), d.Millisecond, output));
                // This keeps the newest line in view. With 50 items, a 355-pixel client height and
                // 13-pixel items, the top index is 50 - 27 + 1 = 24.
                lbOutput.TopIndex = Math.Max(lbOutput.Items.Count - lbOutput.ClientSize.Height / lbOutput.ItemHeight + 1, 0);
            }
            catch
            {
            }
        }

		/// <summary>
		/// Set by the Show Outgoing checkbox and checked before marshalling, so hidden outgoing
		/// lines never reach the UI thread.
		/// </summary>
		private bool _showOutgoing = true;
		public void WriteOutgoingOutput(string output)
		{
			if (!_showOutgoing)
				return;

			try
			{
				if (output.StartsWith("OPMREAD"))
					return;

				if (this.InvokeRequired)
				{
					BeginInvoke(new Action<string>(this.WriteOutgoingOutput), output);
					return;
				}

				DateTime d = DateTime.Now;
				lbOutput.Items.Add(string.Format("[{0}:{1}] {2}", d.ToString("G"), d.Millisecond, output));
				lbOutput.TopIndex = Math.Max(lbOutput.Items.Count - lbOutput.ClientSize.Height / lbOutput.ItemHeight + 1, 0);
			}
			catch
			{
			}
		}

        public void SetLocked(bool locked)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action<bool>(this.SetLocked),locked);
                return;
            }

            this.lblLocked.Text = locked ? "Locked" : "Unlocked";
        }

        /// <summary>
        /// When both targets are set, the command goes to both. The stream gets the UTF-8 text
        /// framed by a carriage return on each side, and an empty box sends nothing.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            if (cmbCommand.Text.Length > 0)
            {
	            if (Device != null) 
	                Device.SendCommand(cmbCommand.Text);
				
	            if (MsgStream != null)
	                MsgStream.Send(new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\r" + cmbCommand.Text + "\r")));
			}
        }

        private bool _isLoaded = false;

        private void Diagnostics_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Canceling the close and hiding keeps the form and its logged lines alive for reuse.
            e.Cancel = true;
            this.Hide();
        }  

        

        private void btnClear_Click(object sender, EventArgs e)
        {
            lbOutput.Items.Clear();
        }

        private void btnFirmwareUpgrade_Click(object sender, EventArgs e)
        {
            OpenFileDialog of = new OpenFileDialog();
            of.Filter = "hex files (*.hex)|*.hex|All files (*.*)|*.*";
            if (of.ShowDialog() == DialogResult.OK)
            {
                byte[] data = null;
                using (BinaryReader reader = new BinaryReader(of.OpenFile()))
                {
                    int len = (int)reader.BaseStream.Length;
                    data = new byte[len];
                    reader.Read(data, 0, len);
                }


            }
        }

        private void trackExposure_Scroll(object sender, EventArgs e)
        {
            // Only a DolphinDeviceHost receives slider changes; other hosts ignore them.
            if (Device is DolphinDeviceHost)
                ((DolphinDeviceHost)Device).Exposure = trackExposure.Value;
        }

        private void btnSaveLog_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Log files (*.log)|*.log|All files (*.*)|*.*";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                using (TextWriter tw = File.CreateText(sfd.FileName))
                {
                    // Every entry was added as a string, so the string cast in foreach holds.
                    foreach (string item in lbOutput.Items)
                        tw.WriteLine(item);
                }
            }
        }

        private void Diagnostics_Load(object sender, EventArgs e)
        {
            // show the inspection engine version
            string engineFile = Path.Combine(Environment.CurrentDirectory, "ImageEngine.dll");
            if (File.Exists(engineFile))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(engineFile);
                lblInspectionVer.Text = string.Format("Inspection Engine Version: {0}", fvi.FileVersion);
            }

            if (Device != null)
            {
                Version ver;
                // The firmware label changes only when GetVersion reports success.
                if (Device.GetVersion(out ver))
                    lblFirmwareVersion.Text = "Firmware Version : " + ver.ToString();

                lblLocked.Text = "Lock State: " + (Device.IsUnlocked ? "Unlocked" : "Locked");
            }

            _isLoaded = true;
        }

		private void showOutgoingChkBx_CheckedChanged(object sender, EventArgs e)
		{
			_showOutgoing = showOutgoingChkBx.Checked;
		}

		private void cmbCommand_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter reuses the Send path; the click handler ignores its sender and args, so
			// passing nulls is fine.
			if (e.KeyCode == Keys.Enter)
				btnSend_Click(null, null);
		}
    }
}

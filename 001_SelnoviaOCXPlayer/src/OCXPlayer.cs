/*
 * Plays one live stream in a hosted ActiveX video control, with a row of toggle buttons for hot
 * point, digital PTZ, speaker audio and microphone. The constructor reads twelve positional
 * arguments, configures the control and opens the stream. After the sixth non-empty live-info
 * report, the form automatically starts one of the two zoom modes. Hot point and DPTZ are
 * exclusive modes tracked by two flags. DPTZ zoom comes from a reusable DPTZScale slider window
 * whose value becomes a string such as "4X".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using AxValteNex;
using CMS.Utility;
using DataAccessLibrary;

namespace SelnoviaOCXPlayer
{
	public class OCXPlayer : Form
	{
		private AxAMCCtrl ocxCtrl;

		/// <summary>
		/// This comes from argument 7. When it is true, the hot point button is disabled, which
		/// makes the automatic start choose DPTZ.
		/// </summary>
		private bool bIsDPTZ = false;

		/// <summary>
		/// iLeft and iTop come from arguments 10 and 11, and OnOCXLive is raised only when both are
		/// nonzero.
		/// </summary>
		private int iLeft = 0;

		private int iTop = 0;

		private int iUi = 0;

		private DPTZScale dptzScale;

		private DataAccess DA;

		/// <summary>
		/// Counts only non-empty live-info reports.
		/// </summary>
		private int iCount = 0;

		/// <summary>
		/// This flag and bIsStartDPTZ are never both true, because every mode change writes both of
		/// them.
		/// </summary>
		private bool bIsStartHotPoint = false;

		private bool bIsStartDPTZ = false;

		private bool bIsStartAudio = false;

		private bool bIsStartMIC = false;

		private IContainer components = null;

		private TableLayoutPanel tlpOCX;

		private Panel plControl;

		private Button btnPTZ;

		private Button btnDPTZ;

		private ToolTip tTips;

		private Button btnAudio;

		private Button btnMIC;

		public event OCXPlayer.OCXEventHandler OnOCXLive;

		/// <summary>
		/// Expects at least twelve entries: ip, port, user, password, title, resolution, format,
		/// DPTZ flag, channel, RTSP path, left, top. A short array or an unparsable number or flag
		/// throws before any controls are built.
		/// </summary>
		public OCXPlayer(string[] arr)
		{
			string liveip = arr[0];

			int liveport = Convert.ToInt32(arr[1]);

			string liveid = arr[2];

			string livepwd = arr[3];

			string chname = arr[4];

			string resolution = arr[5];

			string format = arr[6];

			bIsDPTZ = Convert.ToBoolean(arr[7]);

			int channel = Convert.ToInt32(arr[8]);

			string rtsp = arr[9];

			iLeft = Convert.ToInt32(arr[10]);

			iTop = Convert.ToInt32(arr[11]);

			iUi = 0;

			DA = new DataAccess("SQLite", "");

			// This must run first, because the video control goes into tlpOCX cell (0,0), above
			// the 24-pixel button row.
			this.InitializeComponent();

			ocxCtrl = new AxAMCCtrl();

			ocxCtrl.BeginInit();

			ocxCtrl.Margin = new Padding(0);

			ocxCtrl.Dock = DockStyle.Fill;

			tlpOCX.Controls.Add(ocxCtrl, 0, 0);

			ocxCtrl.EndInit();

			ocxCtrl.get_SetOverlayFlag(1);

			ocxCtrl.get_SetFocusRectFlag(0);

			// Audio starts off, which matches bIsStartAudio being false.
			ocxCtrl.get_AudioOff(0);

			ocxCtrl.get_SetChannelTitle(0, chname);

			ocxCtrl.get_SetStreamFormat(0, format);

			if (resolution != "")
				ocxCtrl.get_SetResolution(0, resolution);

			ocxCtrl.get_DPTZOff(iUi, "");

			ocxCtrl.get_PTZOff(0);

			Debug.WriteLine(string.Format("OCX Live -> {0} : {1}",format,resolution));

			// A channel above zero selects single-channel mode; zero or less skips both calls.
			if (channel > 0)
			{
				ocxCtrl.get_SetMobilePath(0, 2);
				ocxCtrl.get_SetSingleChannel(0, channel);
			}

			if (rtsp != "")
				ocxCtrl.get_SetRtspPath(0, rtsp);

			// All the stream settings above must be applied before this open call.
			ocxCtrl.get_LiveOpen(0, liveip, liveport, liveid, livepwd);

			if (bIsDPTZ)
			{
				this.btnPTZ.Enabled = false;

				this.btnPTZ.BackgroundImage = Properties.Resources.hotpoint_disabled;
			}

			Language defLang = new Language();

			string iniFile = System.Windows.Forms.Application.StartupPath;

			this.ocxCtrl.OnLiveInfo += new AxValteNex._IAMCCtrlEvents_OnLiveInfoEventHandler(ocxCtrl_OnLiveInfo);

			dptzScale = new DPTZScale();

			dptzScale.trackBarScale.ValueChanged += new XComponent.SliderBar.ValueChangedHandler(TrackBarScale_ValueChanged);

			dptzScale.btnOK.Click += new EventHandler(this.BtnScaleOK_Click);

			dptzScale.StartPosition = FormStartPosition.CenterParent;

		}

		/// <summary>
		/// Each slider move re-applies DPTZ at the new factor, so a value of 6 gives "6X". This
		/// switches DPTZ on even if it was off.
		/// </summary>
		private void TrackBarScale_ValueChanged(object sender, decimal value)
		{
			ActivateDPTZ(value.ToString() + "X");
		}

		private void BtnScaleOK_Click(object sender, EventArgs e)
		{
			dptzScale.Hide();
		}

		private void ocxCtrl_OnLiveInfo(object sender, AxValteNex._IAMCCtrlEvents_OnLiveInfoEvent e)
		{
			if (e.info != "")
			{
				iCount++;
				
				// On the sixth non-empty report iCount becomes 6. The handler detaches straight
				// afterwards, so the automatic start runs only once.
				if (iCount > 5)
				{
					if (btnPTZ.Enabled)
						DoHotPointAction();
					else
						DoDPTZAction();

					// A new delegate instance still removes the handler, because delegates match
					// by target and method.
					ocxCtrl.OnLiveInfo -= new AxValteNex._IAMCCtrlEvents_OnLiveInfoEventHandler(ocxCtrl_OnLiveInfo);
				}
			}

			// This runs for every report, empty ones included, up to and including the report that
			// detaches the handler.
			if (iLeft != 0 && iTop != 0 && this.OnOCXLive != null)
				this.OnOCXLive();
		}

		/// <summary>
		/// Toggles hot point. Both branches switch DPTZ off and reset both flags, images and
		/// tooltips so they stay consistent.
		/// </summary>
		private void DoHotPointAction()
		{
			if (!bIsStartHotPoint)
			{
				ocxCtrl.get_DPTZOff(iUi, "");

				ocxCtrl.get_PTZOn(0);

				tTips.SetToolTip(btnPTZ, "Stop Hot Point");

				tTips.SetToolTip(btnDPTZ, "Enable DPTZ");

				btnPTZ.BackgroundImage = Properties.Resources.hotpoint_on;

				btnDPTZ.BackgroundImage = Properties.Resources.dptz_off;

				bIsStartHotPoint = true;

				bIsStartDPTZ = false;
			}
			else
			{
				ocxCtrl.get_DPTZOff(iUi, "");

				ocxCtrl.get_PTZOff(0);

				tTips.SetToolTip(btnPTZ, "Enable Hot Point");

				tTips.SetToolTip(btnDPTZ, "Enable DPTZ");

				btnPTZ.BackgroundImage = Properties.Resources.hotpoint_off;

				btnDPTZ.BackgroundImage = Properties.Resources.dptz_off;

				bIsStartHotPoint = false;

				bIsStartDPTZ = false;
			}
		}

		private void btnPTZ_Click(object sender, EventArgs e)
		{
			DoHotPointAction();
		}
		private void OCXPlayer_Load(object sender, EventArgs e)
		{
			this.BringToFront();

			this.TopMost = true;
		}

		/// <summary>
		/// The UPDATE has no WHERE clause, so every selections row gets ptz='0'; form closing does
		/// the same.
		/// </summary>
		public void CloseOCXPlayer()
		{
			ocxCtrl.get_LiveClose(0);

			string query_str = string.Format("UPDATE selections SET ptz='0'");

			DA.UpdateInfoData(query_str);
		}

		private void OCXPlayer_FormClosing(object sender, FormClosingEventArgs e)
		{
			ocxCtrl.get_LiveClose(0);

			string query_str = string.Format("UPDATE selections SET ptz='0'");

			DA.UpdateInfoData(query_str);
		}

		/// <summary>
		/// Starting DPTZ always uses 2X, whatever the slider shows. Stopping switches both modes
		/// off.
		/// </summary>
		private void DoDPTZAction()
		{
			if (!bIsStartDPTZ)
			{
				ActivateDPTZ("2X");

				// The zoom slider (2X to 10X) comes up with DPTZ, from the button or the sixth live report; its OK
				// button hides it.
				if (!dptzScale.Visible)
					dptzScale.Show(this);
			}
			else
			{
				ocxCtrl.get_PTZOff(0);

				ocxCtrl.get_DPTZOff(iUi, "");

				tTips.SetToolTip(btnDPTZ, "Enable DPTZ");

				tTips.SetToolTip(btnPTZ, "Enable Hot Point");

				btnPTZ.BackgroundImage = Properties.Resources.hotpoint_off;

				btnDPTZ.BackgroundImage = Properties.Resources.dptz_off;

				bIsStartDPTZ = false;

				bIsStartHotPoint = false;
			}
		}

		/// <summary>
		/// PTZ is turned off before DPTZ is turned on, so the two are never left on together.
		/// Afterwards, keyboard focus returns to the video control.
		/// </summary>
		private void ActivateDPTZ(string resolution)
		{
			ocxCtrl.get_PTZOff(0);

			ocxCtrl.get_DPTZOn(0, resolution);

			tTips.SetToolTip(btnDPTZ, "Stop DPTZ");

			tTips.SetToolTip(btnPTZ, "Enable Hot Point");

			btnPTZ.BackgroundImage = Properties.Resources.hotpoint_off;

			btnDPTZ.BackgroundImage = Properties.Resources.dptz_on;

			bIsStartDPTZ = true;

			bIsStartHotPoint = false;

			ocxCtrl.Focus();
		}

		private void btnDPTZ_Click(object sender, EventArgs e)
		{
			DoDPTZAction();
		}

		/// <summary>
		/// Flips speaker audio; the flag, tooltip and image change together. btnMIC_Click does the
		/// same for audio output.
		/// </summary>
		private void btnAudio_Click(object sender, EventArgs e)
		{
			if (!bIsStartAudio)
			{
				ocxCtrl.get_AudioOn(0);

				tTips.SetToolTip(btnAudio, "Disable Audio");

				btnAudio.BackgroundImage = Properties.Resources.audio_on;

				bIsStartAudio = true;
			}
			else
			{
				ocxCtrl.get_AudioOff(0);

				tTips.SetToolTip(btnAudio, "Enable Audio");

				btnAudio.BackgroundImage = Properties.Resources.audio_off;

				bIsStartAudio = false;
			}
		}

		private void btnMIC_Click(object sender, EventArgs e)
		{
			if (!bIsStartMIC)
			{
				ocxCtrl.get_AudioOutOn(0);

				tTips.SetToolTip(btnMIC, "Disable Microphone");

				btnMIC.BackgroundImage = Properties.Resources.microphone_on;

				bIsStartMIC = true;
			}
			else
			{
				ocxCtrl.get_AudioOutOff(0);

				tTips.SetToolTip(btnMIC, "Enable Microphone");

				btnMIC.BackgroundImage = Properties.Resources.microphone_off;

				bIsStartMIC = false;
			}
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
		/// Row 0 of the layout takes all the remaining height for video, and row 1 is a fixed
		/// 24-pixel strip holding four buttons anchored bottom-right.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tlpOCX = new System.Windows.Forms.TableLayoutPanel();
			this.plControl = new System.Windows.Forms.Panel();
			this.btnAudio = new System.Windows.Forms.Button();
			this.btnMIC = new System.Windows.Forms.Button();
			this.btnDPTZ = new System.Windows.Forms.Button();
			this.btnPTZ = new System.Windows.Forms.Button();
			this.tTips = new System.Windows.Forms.ToolTip(this.components);
			this.tlpOCX.SuspendLayout();
			this.plControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// tlpOCX
			// 
			this.tlpOCX.BackColor = System.Drawing.Color.Black;
			this.tlpOCX.ColumnCount = 1;
			this.tlpOCX.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpOCX.Controls.Add(this.plControl, 0, 1);
			this.tlpOCX.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpOCX.Location = new System.Drawing.Point(0, 0);
			this.tlpOCX.Margin = new System.Windows.Forms.Padding(0);
			this.tlpOCX.Name = "tlpOCX";
			this.tlpOCX.RowCount = 2;
			this.tlpOCX.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpOCX.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
			this.tlpOCX.Size = new System.Drawing.Size(898, 660);
			this.tlpOCX.TabIndex = 1;
			// 
			// plControl
			// 
			this.plControl.Controls.Add(this.btnAudio);
			this.plControl.Controls.Add(this.btnMIC);
			this.plControl.Controls.Add(this.btnDPTZ);
			this.plControl.Controls.Add(this.btnPTZ);
			this.plControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plControl.Location = new System.Drawing.Point(0, 636);
			this.plControl.Margin = new System.Windows.Forms.Padding(0);
			this.plControl.Name = "plControl";
			this.plControl.Size = new System.Drawing.Size(898, 24);
			this.plControl.TabIndex = 1;
			// 
			// btnAudio
			// 
			this.btnAudio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAudio.BackgroundImage = global::SelnoviaOCXPlayer.Properties.Resources.audio_off;
			this.btnAudio.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.btnAudio.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnAudio.FlatAppearance.BorderSize = 0;
			this.btnAudio.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAudio.Font = new System.Drawing.Font("PMingLiU", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.btnAudio.ForeColor = System.Drawing.Color.LightCyan;
			this.btnAudio.Location = new System.Drawing.Point(774, 0);
			this.btnAudio.Margin = new System.Windows.Forms.Padding(0);
			this.btnAudio.Name = "btnAudio";
			this.btnAudio.Size = new System.Drawing.Size(31, 24);
			this.btnAudio.TabIndex = 3;
			this.tTips.SetToolTip(this.btnAudio, "Enable Audio");
			this.btnAudio.UseVisualStyleBackColor = true;
			this.btnAudio.Click += new System.EventHandler(this.btnAudio_Click);
			// 
			// btnMIC
			// 
			this.btnMIC.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMIC.BackgroundImage = global::SelnoviaOCXPlayer.Properties.Resources.microphone_off;
			this.btnMIC.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.btnMIC.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnMIC.FlatAppearance.BorderSize = 0;
			this.btnMIC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnMIC.Font = new System.Drawing.Font("PMingLiU", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.btnMIC.ForeColor = System.Drawing.Color.LightCyan;
			this.btnMIC.Location = new System.Drawing.Point(805, 0);
			this.btnMIC.Margin = new System.Windows.Forms.Padding(0);
			this.btnMIC.Name = "btnMIC";
			this.btnMIC.Size = new System.Drawing.Size(31, 24);
			this.btnMIC.TabIndex = 2;
			this.tTips.SetToolTip(this.btnMIC, "Enable Microphone");
			this.btnMIC.UseVisualStyleBackColor = true;
			this.btnMIC.Click += new System.EventHandler(this.btnMIC_Click);
			// 
			// btnDPTZ
			// 
			this.btnDPTZ.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDPTZ.BackgroundImage = global::SelnoviaOCXPlayer.Properties.Resources.dptz_on;
			this.btnDPTZ.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.btnDPTZ.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnDPTZ.FlatAppearance.BorderSize = 0;
			this.btnDPTZ.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnDPTZ.Font = new System.Drawing.Font("PMingLiU", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.btnDPTZ.ForeColor = System.Drawing.Color.LightCyan;
			this.btnDPTZ.Location = new System.Drawing.Point(836, 0);
			this.btnDPTZ.Margin = new System.Windows.Forms.Padding(0);
			this.btnDPTZ.Name = "btnDPTZ";
			this.btnDPTZ.Size = new System.Drawing.Size(31, 24);
			this.btnDPTZ.TabIndex = 1;
			this.btnDPTZ.UseVisualStyleBackColor = true;
			this.btnDPTZ.Click += new System.EventHandler(this.btnDPTZ_Click);
			// 
			// btnPTZ
			// 
			this.btnPTZ.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPTZ.BackgroundImage = global::SelnoviaOCXPlayer.Properties.Resources.hotpoint_on;
			this.btnPTZ.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.btnPTZ.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnPTZ.FlatAppearance.BorderSize = 0;
			this.btnPTZ.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnPTZ.Font = new System.Drawing.Font("PMingLiU", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.btnPTZ.ForeColor = System.Drawing.Color.LightCyan;
			this.btnPTZ.Location = new System.Drawing.Point(867, 0);
			this.btnPTZ.Margin = new System.Windows.Forms.Padding(0);
			this.btnPTZ.Name = "btnPTZ";
			this.btnPTZ.Size = new System.Drawing.Size(31, 24);
			this.btnPTZ.TabIndex = 0;
			this.btnPTZ.UseVisualStyleBackColor = true;
			this.btnPTZ.Click += new System.EventHandler(this.btnPTZ_Click);
			// 
			// OCXPlayer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(898, 660);
			this.Controls.Add(this.tlpOCX);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OCXPlayer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DPTZ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OCXPlayer_FormClosing);
			this.Load += new System.EventHandler(this.OCXPlayer_Load);
			this.tlpOCX.ResumeLayout(false);
			this.plControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// A parameterless delegate type used by OnOCXLive.
		/// </summary>
		public delegate void OCXEventHandler();
	}
}

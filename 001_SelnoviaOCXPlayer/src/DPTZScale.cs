/*
 * A borderless, topmost, 80%-opaque popup with a vertical slider running from 2 to 10 and an OK
 * button. Both controls are public, and OCXPlayer hooks the slider's value changes and the
 * button's click.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelnoviaOCXPlayer
{
	public class DPTZScale : Form
	{
		public Button btnOK;

		public XComponent.SliderBar.MACTrackBar trackBarScale;

		private IContainer components = null;

		public DPTZScale()
		{
			InitializeComponent();
		}

		private void DPTZOptions_Load(object sender, EventArgs e)
		{
			// The width is 59 + 12 = 71, which copies the left margin onto the right side.
			base.ClientSize = new System.Drawing.Size(this.btnOK.Right + this.btnOK.Left, 200);
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ClassStyle |= 131072;
				return createParams;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnOK = new Button();
			this.trackBarScale = new XComponent.SliderBar.MACTrackBar();
			base.SuspendLayout();
			this.btnOK.BackColor = System.Drawing.Color.FromArgb(28, 28, 28);
			this.btnOK.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(91, 97, 104);
			this.btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(35, 137, 198);
			this.btnOK.FlatStyle = FlatStyle.Flat;
			this.btnOK.Location = new System.Drawing.Point(12, 165);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(47, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = false;
			this.trackBarScale.BackColor = System.Drawing.Color.Transparent;
			this.trackBarScale.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.trackBarScale.Cursor = Cursors.SizeNS;
			this.trackBarScale.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
			this.trackBarScale.ForeColor = System.Drawing.Color.White;
			this.trackBarScale.IndentHeight = 6;
			this.trackBarScale.LargeChange = 1;
			this.trackBarScale.Location = new System.Drawing.Point(12, 12);
			this.trackBarScale.Maximum = 10;
			this.trackBarScale.Minimum = 2;
			this.trackBarScale.Name = "trackBarScale";
			this.trackBarScale.Orientation = Orientation.Vertical;
			this.trackBarScale.Size = new System.Drawing.Size(47, 147);
			this.trackBarScale.TabIndex = 1;
			this.trackBarScale.TextTickStyle = TickStyle.TopLeft;
			this.trackBarScale.TickColor = System.Drawing.Color.FromArgb(148, 146, 148);
			this.trackBarScale.TickHeight = 4;
			this.trackBarScale.TickStyle = TickStyle.TopLeft;
			this.trackBarScale.TrackerColor = System.Drawing.Color.White;
			this.trackBarScale.TrackerSize = new System.Drawing.Size(14, 14);
			this.trackBarScale.TrackLineColor = System.Drawing.Color.FromArgb(90, 93, 90);
			this.trackBarScale.TrackLineHeight = 1;
			this.trackBarScale.Value = 2;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.FromArgb(40, 40, 40);
			base.ClientSize = new System.Drawing.Size(77, 203);
			base.Controls.Add(this.trackBarScale);
			base.Controls.Add(this.btnOK);
			this.ForeColor = System.Drawing.Color.White;
			base.FormBorderStyle = FormBorderStyle.None;
			base.Name = "DPTZScale";
			this.Opacity = 0.8;
			base.ShowInTaskbar = false;
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "DPTZ Scale";
			base.TopMost = true;
			base.Load += new EventHandler(this.DPTZOptions_Load);
			base.ResumeLayout(false);
		}
	}
}

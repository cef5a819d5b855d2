/*
 * A borderless, topmost, dark popup that stacks three flat buttons labelled 10X, 8X and 4X. The
 * buttons are public so that another form can attach click handlers to them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelnoviaOCXPlayer
{
	public class DPTZOptions : Form
	{
		public Button btn10x;

		public Button btn8x;

		public Button btn4x;

		private IContainer components = null;

		public DPTZOptions()
		{
			InitializeComponent();
		}

		private void DPTZOptions_Load(object sender, EventArgs e)
		{
			// The width becomes the button's right edge plus its left margin, 86 + 12 = 98, so the
			// right margin matches the left.
			base.ClientSize = new System.Drawing.Size(this.btn10x.Right + this.btn10x.Left, 104);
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
			this.btn4x = new Button();
			this.btn10x = new Button();
			this.btn8x = new Button();
			base.SuspendLayout();
			this.btn4x.BackColor = System.Drawing.Color.FromArgb(28, 28, 28);
			this.btn4x.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(91, 97, 104);
			this.btn4x.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(35, 137, 198);
			this.btn4x.FlatStyle = FlatStyle.Flat;
			this.btn4x.Location = new System.Drawing.Point(12, 70);
			this.btn4x.Name = "btn4x";
			this.btn4x.Size = new System.Drawing.Size(74, 23);
			this.btn4x.TabIndex = 1;
			this.btn4x.Text = "4X";
			this.btn4x.UseVisualStyleBackColor = false;
			this.btn10x.BackColor = System.Drawing.Color.FromArgb(28, 28, 28);
			this.btn10x.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(91, 97, 104);
			this.btn10x.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(35, 137, 198);
			this.btn10x.FlatStyle = FlatStyle.Flat;
			this.btn10x.Location = new System.Drawing.Point(12, 12);
			this.btn10x.Name = "btn10x";
			this.btn10x.Size = new System.Drawing.Size(74, 23);
			this.btn10x.TabIndex = 2;
			this.btn10x.Text = "10X";
			this.btn10x.UseVisualStyleBackColor = false;
			this.btn8x.BackColor = System.Drawing.Color.FromArgb(28, 28, 28);
			this.btn8x.BackgroundImageLayout = ImageLayout.Zoom;
			this.btn8x.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(91, 97, 104);
			this.btn8x.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(35, 137, 198);
			this.btn8x.FlatStyle = FlatStyle.Flat;
			this.btn8x.Location = new System.Drawing.Point(12, 41);
			this.btn8x.Name = "btn8x";
			this.btn8x.Size = new System.Drawing.Size(74, 23);
			this.btn8x.TabIndex = 0;
			this.btn8x.Text = "8X";
			this.btn8x.UseVisualStyleBackColor = false;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.FromArgb(40, 40, 40);
			base.ClientSize = new System.Drawing.Size(98, 104);
			base.Controls.Add(this.btn10x);
			base.Controls.Add(this.btn4x);
			base.Controls.Add(this.btn8x);
			this.ForeColor = System.Drawing.Color.White;
			base.FormBorderStyle = FormBorderStyle.None;
			base.Name = "DPTZOptions";
			base.ShowInTaskbar = false;
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "DPTZ Options";
			base.TopMost = true;
			base.Load += new EventHandler(this.DPTZOptions_Load);
			base.ResumeLayout(false);
		}
	}
}

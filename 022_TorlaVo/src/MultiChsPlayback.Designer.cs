namespace TorlaVo
{
    partial class MultiChsPlayback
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiChsPlayback));
            this.ehMultiCHsPlayback = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // ehMultiCHsPlayback
            // 
            this.ehMultiCHsPlayback.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ehMultiCHsPlayback.Location = new System.Drawing.Point(0, 0);
            this.ehMultiCHsPlayback.Name = "ehMultiCHsPlayback";
            this.ehMultiCHsPlayback.Size = new System.Drawing.Size(284, 262);
            this.ehMultiCHsPlayback.TabIndex = 0;
            this.ehMultiCHsPlayback.Text = "elementHost1";
            this.ehMultiCHsPlayback.Child = null;
            // 
            // MultiChsPlayback
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.ehMultiCHsPlayback);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MultiChsPlayback";
            this.Text = "Multi-Channel Playback";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost ehMultiCHsPlayback;
    }
}

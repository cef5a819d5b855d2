namespace QuaviDor
{
    partial class OneRallaFen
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

        private void InitializeComponent()
        {
            this.tlpLive = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tlpLive
            // 
            this.tlpLive.ColumnCount = 2;
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpLive.Location = new System.Drawing.Point(0, 0);
            this.tlpLive.Margin = new System.Windows.Forms.Padding(0);
            this.tlpLive.Name = "tlpLive";
            this.tlpLive.RowCount = 2;
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Size = new System.Drawing.Size(545, 465);
            this.tlpLive.TabIndex = 0;
            // 
            // OneRallaFen
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(545, 465);
            this.Controls.Add(this.tlpLive);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "OneRallaFen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OneRallaFen_FormClosing);
            this.Load += new System.EventHandler(this.OneRallaFen_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

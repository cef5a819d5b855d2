using System.Windows.Forms;
namespace SelnoviaLiveMonitor
{
    partial class SelnoviaVDPlayer
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelnoviaVDPlayer));
            this.tlpLive = new TableLayoutPanel();
            this.pnlControl = new System.Windows.Forms.Panel();
            this.tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.tlpLive.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpLive
            // 
            this.tlpLive.BackgroundImageLayout = ImageLayout.Zoom;
            this.tlpLive.ColumnCount = 2;
            this.tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tlpLive.Controls.Add(this.pnlControl, 0, 0);
            this.tlpLive.Dock = DockStyle.Fill;
            this.tlpLive.Location = new System.Drawing.Point(0, 0);
            this.tlpLive.Name = "tlpLive";
            this.tlpLive.RowCount = 2;
            this.tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tlpLive.Size = new System.Drawing.Size(800, 450);
            this.tlpLive.TabIndex = 1;
            // 
            // pnlControl
            // 
            this.pnlControl.Location = new System.Drawing.Point(3, 3);
            this.pnlControl.Name = "pnlControl";
            this.pnlControl.Size = new System.Drawing.Size(200, 100);
            this.pnlControl.TabIndex = 3;
            // 
            // SelnoviaVDPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.tlpLive);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelnoviaVDPlayer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Live Player";
            this.Load += new System.EventHandler(this.SelnoviaVDPlayer_Load);
            this.tlpLive.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TableLayoutPanel tlpLive;
        private System.Windows.Forms.Panel pnlControl;
        private System.Windows.Forms.ToolTip tooltip;
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace PM360.Update
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblTitle;
        private Label lblStatus;
        private ProgressBar progressBar1;
        private Label lblDetail;
        private LinkLabel lnkCancel;
        private Panel panelMain;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panelMain = new Panel();
            lnkCancel = new LinkLabel();
            lblDetail = new Label();
            progressBar1 = new ProgressBar();
            lblStatus = new Label();
            lblTitle = new Label();

            panelMain.SuspendLayout();
            SuspendLayout();

            // panelMain
            panelMain.BackColor = Color.White;
            panelMain.BorderStyle = BorderStyle.FixedSingle;
            panelMain.Controls.Add(lnkCancel);
            panelMain.Controls.Add(lblDetail);
            panelMain.Controls.Add(progressBar1);
            panelMain.Controls.Add(lblStatus);
            panelMain.Controls.Add(lblTitle);
            panelMain.Location = new Point(12, 12);
            panelMain.Name = "panelMain";
            panelMain.Size = new Size(616, 126);
            panelMain.TabIndex = 0;

            // lnkCancel
            lnkCancel.ActiveLinkColor = Color.Firebrick;
            lnkCancel.AutoSize = true;
            lnkCancel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lnkCancel.LinkBehavior = LinkBehavior.HoverUnderline;
            lnkCancel.LinkColor = Color.Firebrick;
            lnkCancel.Location = new Point(520, 91);
            lnkCancel.Name = "lnkCancel";
            lnkCancel.Size = new Size(77, 15);
            lnkCancel.TabIndex = 4;
            lnkCancel.TabStop = true;
            lnkCancel.Text = "Hủy cập nhật";
            lnkCancel.VisitedLinkColor = Color.Firebrick;
            lnkCancel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkCancel_LinkClicked);

            // lblDetail
            lblDetail.AutoSize = true;
            lblDetail.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblDetail.ForeColor = Color.DimGray;
            lblDetail.Location = new Point(18, 91);
            lblDetail.Name = "lblDetail";
            lblDetail.Size = new Size(146, 15);
            lblDetail.TabIndex = 3;
            lblDetail.Text = "Chuẩn bị tải bản cập nhật...";

            // progressBar1
            progressBar1.Location = new Point(21, 57);
            progressBar1.MarqueeAnimationSpeed = 30;
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(576, 18);
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.TabIndex = 2;

            // lblStatus
            lblStatus.AutoSize = true;
            lblStatus.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblStatus.ForeColor = Color.FromArgb(70, 70, 70);
            lblStatus.Location = new Point(18, 34);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(164, 15);
            lblStatus.TabIndex = 1;
            lblStatus.Text = "Đang kiểm tra dữ liệu tải về...";

            // lblTitle
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.ForeColor = Color.FromArgb(35, 35, 35);
            lblTitle.Location = new Point(17, 10);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(247, 20);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Đang tải bản cập nhật PM360 Pro...";

            // Form1
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(245, 247, 250);
            ClientSize = new Size(640, 150);
            Controls.Add(panelMain);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cập nhật phần mềm";

            panelMain.ResumeLayout(false);
            panelMain.PerformLayout();
            ResumeLayout(false);
        }
    }
}

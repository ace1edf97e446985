/*
 * Shows the signed-in account in one label, marked as user, number and contract number. The
 * constructor reads the text from static zennevio.MSMclass fields, so those must be set before
 * this window is created.
 */
using System;
using System.Windows.Forms;
namespace client
{
    public class frmMain : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUser;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lblUser = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(24, 24);
            this.lblUser.Name = "lblUser";
            this.lblUser.TabIndex = 0;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 120);
            this.Controls.Add(this.lblUser);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "短信通";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public frmMain()
        {
            InitializeComponent();
            lblUser.Text = "用户：" + zennevio.MSMclass.USER + "    编号：" + zennevio.MSMclass.USERID + "    合同号：" + zennevio.MSMclass.USERHT;
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Application.Exit closes every open form, so a hidden login window cannot keep the
            // program running.
            Application.Exit();
        }
    }
}

/*
 * Presents a borderless login window that checks its two text boxes, signs in against the server
 * at MSMclass.URL, and opens frmMain on success. A login first fetches the login page with
 * URLclass.GetHtml to get a session cookie. It then posts the GB2312 URL-encoded name and password
 * with URLclass.PostPage, using that cookie. The reply text is scanned with regular expressions,
 * and the results go into MSMclass's static fields for later code. The mouse handlers share
 * isMouseDown and mouseOffset so the user can drag the borderless window by its background.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Web;
namespace client
{
    public class login : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox kfgldl;
        private System.Windows.Forms.TextBox kfglmm;
        DevComponents.DotNetBar.ButtonX buttonX11;
        DevComponents.DotNetBar.ButtonX buttonX1;
        DevComponents.DotNetBar.ButtonX buttonX2;

        /// <summary>
        /// Set by a left-button press and cleared by its release; while it is true, each mouse move
        /// repositions the form.
        /// </summary>
        bool isMouseDown = false;
        /// <summary>
        /// Added to the screen cursor position on each move to get the form's new top-left corner.
        /// </summary>
        Point mouseOffset;

        /// <summary>
        /// Raw Set-Cookie value from the first GET of the login page, passed into the POST so both
        /// requests share one session.
        /// </summary>
        string aspcookie;
        /// <summary>
        /// Cookie header that PostPage builds from the request's cookie container, copied into
        /// MSMclass.cookie after login; static, so every login instance shares it.
        /// </summary>
        protected static string cookieHeader;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码



        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(login));
            this.kfgldl = new System.Windows.Forms.TextBox();
            this.kfglmm = new System.Windows.Forms.TextBox();
            this.buttonX11 = new DevComponents.DotNetBar.ButtonX();
            this.buttonX1 = new DevComponents.DotNetBar.ButtonX();
            this.buttonX2 = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // kfgldl
            // 
            this.kfgldl.Location = new System.Drawing.Point(213, 304);
            this.kfgldl.Name = "kfgldl";
            this.kfgldl.Size = new System.Drawing.Size(105, 21);
            this.kfgldl.TabIndex = 0;
            this.kfgldl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.kfgldl_KeyPress);
            // 
            // kfglmm
            // 
            this.kfglmm.Location = new System.Drawing.Point(377, 304);
            this.kfglmm.Name = "kfglmm";
            this.kfglmm.PasswordChar = '*';
            this.kfglmm.Size = new System.Drawing.Size(105, 21);
            this.kfglmm.TabIndex = 1;
            this.kfglmm.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.kfglmm_KeyPress);
            // 
            // buttonX11
            // 
            this.buttonX11.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonX11.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueOrb;
            this.buttonX11.Location = new System.Drawing.Point(398, 346);
            this.buttonX11.Name = "buttonX11";
            this.buttonX11.Size = new System.Drawing.Size(84, 29);
            this.buttonX11.TabIndex = 14;
            this.buttonX11.Text = "登录";
            this.buttonX11.Tooltip = "登录平台";
            this.buttonX11.Click += new System.EventHandler(this.buttonX11_Click);
            // 
            // buttonX1
            // 
            this.buttonX1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonX1.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueOrb;
            this.buttonX1.Location = new System.Drawing.Point(528, 346);
            this.buttonX1.Name = "buttonX1";
            this.buttonX1.Size = new System.Drawing.Size(84, 29);
            this.buttonX1.TabIndex = 15;
            this.buttonX1.Text = "取消";
            this.buttonX1.Tooltip = "取消登录";
            this.buttonX1.Click += new System.EventHandler(this.buttonX1_Click);
            // 
            // buttonX2
            // 
            this.buttonX2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonX2.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueOrb;
            this.buttonX2.Location = new System.Drawing.Point(71, 299);
            this.buttonX2.Name = "buttonX2";
            this.buttonX2.Size = new System.Drawing.Size(84, 29);
            this.buttonX2.TabIndex = 16;
            this.buttonX2.Text = "注册";
            this.buttonX2.Tooltip = "注册用户";
            this.buttonX2.Click += new System.EventHandler(this.buttonX2_Click);
            // 
            // login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(674, 402);
            this.Controls.Add(this.buttonX2);
            this.Controls.Add(this.buttonX1);
            this.Controls.Add(this.buttonX11);
            this.Controls.Add(this.kfglmm);
            this.Controls.Add(this.kfgldl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "短信通";
            this.Load += new System.EventHandler(this.frmLogin_Load);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.login_MouseUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.login_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.login_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public login()
        {
            InitializeComponent();          
        }

        private void frmLogin_Load(object sender, System.EventArgs e)
        {
            this.kfgldl.Focus();
        }

        private void login_MouseDown(object sender, MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Left)
            {
                // The offset is the negated click point, adjusted by system frame and caption
                // sizes and fixed constants; for example, a click at X=50 with a 4-pixel frame
                // border gives -50-4-4+10 = -48.
                int xOffset = (-e.X - SystemInformation.FrameBorderSize.Width - SystemInformation.FrameBorderSize.Width + 10);
               
                int yOffset = (-e.Y - SystemInformation.CaptionHeight - SystemInformation.FrameBorderSize.Height + 30);              
                 mouseOffset = new Point(xOffset, yOffset);
                 isMouseDown = true;
            }

        }
        private void login_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                Point mousePos = Control.MousePosition;
                // Control.MousePosition is in screen coordinates, and Offset shifts this local
                // Point copy in place before it becomes the form location.
                mousePos.Offset(mouseOffset.X, mouseOffset.Y);
                Location = mousePos;
            }

        }
        private void login_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the left button ends the drag, matching the button that started it in
            // login_MouseDown.
            if (e.Button == MouseButtons.Left)
            {                
                isMouseDown = false;
            }
        }

        private void login_Load(object sender, EventArgs e)
        {
        }

        private void buttonX1_Click(object sender, EventArgs e)
        {
           // Ends the whole application message loop, not just this form.
           Application.Exit();
        }
        private void buttonX11_Click(object sender, EventArgs e)
        {
              
         
                // Validation stops at the first empty field and returns focus to it; no request is
                // sent until both fields are filled.
                if (kfgldl.Text == "")
                {
                    MessageBox.Show("用户名不能为空", "温馨小提示！", MessageBoxButtons.OK);
                    kfgldl.Focus();
                }
                else if (kfglmm.Text == "")
                {
                    MessageBox.Show("密码不能为空", "温馨小提示！", MessageBoxButtons.OK);
                    kfglmm.Focus();
                }
                else
                {


                    // Both fields are URL-encoded from GB2312 bytes, so the post body holds only
                    // ASCII characters, and PostPage's ASCII conversion leaves it unchanged.
                    string EncUser = HttpUtility.UrlEncode(kfgldl.Text, System.Text.Encoding.GetEncoding("GB2312"));
                    string EncPwd = HttpUtility.UrlEncode(kfglmm.Text, System.Text.Encoding.GetEncoding("GB2312"));

                    string URL1 = zennevio.MSMclass.URL + "/sms-logindl.asp?web=web";
                    string postString1 = "smsxm=" + EncUser + "&smsm=" + EncPwd;
                    // A plain GET of the login page, made only to collect the session cookie; its
                    // HTML is discarded.
                    zennevio.URLclass.GetHtml(URL1, out aspcookie);



                    // Posts the credentials with that cookie and the base URL as Referer;
                    // cookieHeader receives every cookie the request's container then holds for
                    // URL1.
                    string reply = zennevio.URLclass.PostPage(URL1, postString1, aspcookie, zennevio.MSMclass.URL, out cookieHeader);

                    // Captures the text between clientqx= and the next &; with no match, the group
                    // value is an empty string, so clientqxz is cleared.
                    Regex reg0 = new Regex(@"clientqx=(?<key>.*?)&", RegexOptions.IgnoreCase);
                    Match m0 = reg0.Match(reply);
                    zennevio.MSMclass.clientqxz= m0.Groups["key"].Value;

                    zennevio.MSMclass.cookie = cookieHeader;

                    // Three named captures in a fixed order, each ending at the next &; for
                    // kfglid=7&kfgldl=a&kfglqyh=x& this yields userid 7, user a and useryh x. If
                    // several matches occur, the last one wins; with none, the USER fields keep
                    // their earlier values.
                    string userPattern = "kfglid=(?<userid>.*?)&kfgldl=(?<user>.*?)&kfglqyh=(?<useryh>.*?)&";
                    foreach (Match match in Regex.Matches(reply, userPattern))
                    {
                        zennevio.MSMclass.USER = match.Groups["user"].Value;
                        zennevio.MSMclass.USERID = match.Groups["userid"].Value;
                        zennevio.MSMclass.USERHT = match.Groups["useryh"].Value;
                    }
                    // The parentheses here are groups, not literal text, so key is everything
                    // between alert and the first semicolon; stripping quotes and brackets then
                    // turns alert('msg'); into msg.
                    Regex reg1 = new Regex(@"alert((?<key>.*?));", RegexOptions.IgnoreCase);
                    Match m = reg1.Match(reply);
                    reply = m.Groups["key"].Value;
                    reply = reply.Replace("\"", "");
                    reply = reply.Replace("(", "");
                    reply = reply.Replace(")", "");
                    reply = reply.Replace("'", "");

                    // Success needs both an alert text other than the server's login-failure
                    // message and a user name parsed from the reply; an empty USER alone counts as
                    // failure.
                    if (reply != "温馨小提示：登录失败！" && zennevio.MSMclass.USER != "")
                    {
                        frmMain f = new frmMain();
                        f.Show();
                        // The form is hidden rather than closed, because closing the main form
                        // passed to Application.Run would end the application.
                        this.Hide();
                    }
                    else
                    {
                        MessageBox.Show("用户名或者密码错误！", "温馨小提示！", MessageBoxButtons.OK);                       
                    }
                    
                }            
           
        }

        private void kfglmm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                // Enter in the password box runs the same path as clicking the login button.
                this.buttonX11_Click(sender, e);
            }
        }

        private void kfgldl_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                // Enter in the user name box only moves focus to the password box and never
                // submits.
                if (kfgldl.Text == "")
                {
                    MessageBox.Show("用户名不能为空", "温馨小提示！", MessageBoxButtons.OK);
                    kfgldl.Focus();
                }
                else
                {
                    this.kfglmm.Focus();
                }
            }    
            
        }

        private void buttonX2_Click(object sender, EventArgs e)
        {
            // Opens the registration page under MSMclass.URL with the shell's default handler for
            // the address.
            System.Diagnostics.Process.Start(zennevio.MSMclass.URL + "/zennevio_reg.html");
        }



    }
}

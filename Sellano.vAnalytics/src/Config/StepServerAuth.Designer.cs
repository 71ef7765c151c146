namespace Sellano.vAnalytics.Config
{
    partial class StepServerAuth
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.Label lblServerUrl;
        private System.Windows.Forms.TextBox txtServerUrl;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox chkUseProxy;
        private System.Windows.Forms.Label lblProxyServer;
        private System.Windows.Forms.TextBox txtProxyServer;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.TextBox txtProxyPort;
        private System.Windows.Forms.CheckBox chkProxyAuth;
        private System.Windows.Forms.Label lblProxyUsername;
        private System.Windows.Forms.TextBox txtProxyUsername;
        private System.Windows.Forms.Label lblProxyPassword;
        private System.Windows.Forms.TextBox txtProxyPassword;
        private System.Windows.Forms.Button cmdBack;
        private System.Windows.Forms.Button cmdNext;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblIntro = new System.Windows.Forms.Label();
            this.lblServerUrl = new System.Windows.Forms.Label();
            this.txtServerUrl = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkUseProxy = new System.Windows.Forms.CheckBox();
            this.lblProxyServer = new System.Windows.Forms.Label();
            this.txtProxyServer = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.txtProxyPort = new System.Windows.Forms.TextBox();
            this.chkProxyAuth = new System.Windows.Forms.CheckBox();
            this.lblProxyUsername = new System.Windows.Forms.Label();
            this.txtProxyUsername = new System.Windows.Forms.TextBox();
            this.lblProxyPassword = new System.Windows.Forms.Label();
            this.txtProxyPassword = new System.Windows.Forms.TextBox();
            this.cmdBack = new System.Windows.Forms.Button();
            this.cmdNext = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(51, 36);
            this.lblTitle.Text = "Connect to the vAnalytics server";
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TabIndex = 0;
            // 
            // lblIntro
            // 
            this.lblIntro.Size = new System.Drawing.Size(560, 40);
            this.lblIntro.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntro.Location = new System.Drawing.Point(51, 65);
            this.lblIntro.Text = "Enter the address of your vAnalytics server and the account the data collector signs in with.";
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.TabIndex = 1;
            // 
            // lblServerUrl
            // 
            this.lblServerUrl.AutoSize = true;
            this.lblServerUrl.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServerUrl.Location = new System.Drawing.Point(51, 113);
            this.lblServerUrl.Text = "Server URL:";
            this.lblServerUrl.Name = "lblServerUrl";
            this.lblServerUrl.TabIndex = 2;
            // 
            // txtServerUrl
            // 
            this.txtServerUrl.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtServerUrl.Location = new System.Drawing.Point(200, 110);
            this.txtServerUrl.Size = new System.Drawing.Size(390, 25);
            this.txtServerUrl.Name = "txtServerUrl";
            this.txtServerUrl.TabIndex = 3;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsername.Location = new System.Drawing.Point(51, 146);
            this.lblUsername.Text = "Username:";
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.TabIndex = 4;
            // 
            // txtUsername
            // 
            this.txtUsername.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUsername.Location = new System.Drawing.Point(200, 143);
            this.txtUsername.Size = new System.Drawing.Size(390, 25);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.TabIndex = 5;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassword.Location = new System.Drawing.Point(51, 179);
            this.lblPassword.Text = "Password:";
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.TabIndex = 6;
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword.Location = new System.Drawing.Point(200, 176);
            this.txtPassword.Size = new System.Drawing.Size(390, 25);
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.TabIndex = 7;
            // 
            // chkUseProxy
            // 
            this.chkUseProxy.AutoSize = true;
            this.chkUseProxy.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkUseProxy.Location = new System.Drawing.Point(51, 215);
            this.chkUseProxy.Text = "Connect through a proxy server";
            this.chkUseProxy.UseVisualStyleBackColor = true;
            this.chkUseProxy.CheckedChanged += new System.EventHandler(this.chkProxy_CheckedChanged);
            this.chkUseProxy.Name = "chkUseProxy";
            this.chkUseProxy.TabIndex = 8;
            // 
            // lblProxyServer
            // 
            this.lblProxyServer.AutoSize = true;
            this.lblProxyServer.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyServer.Location = new System.Drawing.Point(71, 248);
            this.lblProxyServer.Text = "Proxy server:";
            this.lblProxyServer.Name = "lblProxyServer";
            this.lblProxyServer.TabIndex = 9;
            // 
            // txtProxyServer
            // 
            this.txtProxyServer.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyServer.Location = new System.Drawing.Point(200, 245);
            this.txtProxyServer.Size = new System.Drawing.Size(250, 25);
            this.txtProxyServer.Name = "txtProxyServer";
            this.txtProxyServer.TabIndex = 10;
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.AutoSize = true;
            this.lblProxyPort.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyPort.Location = new System.Drawing.Point(465, 248);
            this.lblProxyPort.Text = "Port:";
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.TabIndex = 11;
            // 
            // txtProxyPort
            // 
            this.txtProxyPort.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyPort.Location = new System.Drawing.Point(510, 245);
            this.txtProxyPort.Size = new System.Drawing.Size(80, 25);
            this.txtProxyPort.Name = "txtProxyPort";
            this.txtProxyPort.TabIndex = 12;
            // 
            // chkProxyAuth
            // 
            this.chkProxyAuth.AutoSize = true;
            this.chkProxyAuth.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkProxyAuth.Location = new System.Drawing.Point(71, 280);
            this.chkProxyAuth.Text = "The proxy server requires a username and password";
            this.chkProxyAuth.UseVisualStyleBackColor = true;
            this.chkProxyAuth.CheckedChanged += new System.EventHandler(this.chkProxy_CheckedChanged);
            this.chkProxyAuth.Name = "chkProxyAuth";
            this.chkProxyAuth.TabIndex = 13;
            // 
            // lblProxyUsername
            // 
            this.lblProxyUsername.AutoSize = true;
            this.lblProxyUsername.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyUsername.Location = new System.Drawing.Point(91, 313);
            this.lblProxyUsername.Text = "Username:";
            this.lblProxyUsername.Name = "lblProxyUsername";
            this.lblProxyUsername.TabIndex = 14;
            // 
            // txtProxyUsername
            // 
            this.txtProxyUsername.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyUsername.Location = new System.Drawing.Point(200, 310);
            this.txtProxyUsername.Size = new System.Drawing.Size(390, 25);
            this.txtProxyUsername.Name = "txtProxyUsername";
            this.txtProxyUsername.TabIndex = 15;
            // 
            // lblProxyPassword
            // 
            this.lblProxyPassword.AutoSize = true;
            this.lblProxyPassword.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProxyPassword.Location = new System.Drawing.Point(91, 346);
            this.lblProxyPassword.Text = "Password:";
            this.lblProxyPassword.Name = "lblProxyPassword";
            this.lblProxyPassword.TabIndex = 16;
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtProxyPassword.Location = new System.Drawing.Point(200, 343);
            this.txtProxyPassword.Size = new System.Drawing.Size(390, 25);
            this.txtProxyPassword.UseSystemPasswordChar = true;
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.TabIndex = 17;
            // 
            // cmdBack
            // 
            this.cmdBack.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdBack.FlatAppearance.BorderSize = 0;
            this.cmdBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdBack.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdBack.ForeColor = System.Drawing.Color.White;
            this.cmdBack.Location = new System.Drawing.Point(15, 391);
            this.cmdBack.Size = new System.Drawing.Size(122, 28);
            this.cmdBack.Text = "< Back";
            this.cmdBack.UseVisualStyleBackColor = false;
            this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.TabIndex = 18;
            // 
            // cmdNext
            // 
            this.cmdNext.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdNext.FlatAppearance.BorderSize = 0;
            this.cmdNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdNext.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdNext.ForeColor = System.Drawing.Color.White;
            this.cmdNext.Location = new System.Drawing.Point(514, 391);
            this.cmdNext.Size = new System.Drawing.Size(122, 28);
            this.cmdNext.Text = "Next >";
            this.cmdNext.UseVisualStyleBackColor = false;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.TabIndex = 19;
            // 
            // StepServerAuth
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.lblServerUrl);
            this.Controls.Add(this.txtServerUrl);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.chkUseProxy);
            this.Controls.Add(this.lblProxyServer);
            this.Controls.Add(this.txtProxyServer);
            this.Controls.Add(this.lblProxyPort);
            this.Controls.Add(this.txtProxyPort);
            this.Controls.Add(this.chkProxyAuth);
            this.Controls.Add(this.lblProxyUsername);
            this.Controls.Add(this.txtProxyUsername);
            this.Controls.Add(this.lblProxyPassword);
            this.Controls.Add(this.txtProxyPassword);
            this.Controls.Add(this.cmdBack);
            this.Controls.Add(this.cmdNext);
            this.Name = "StepServerAuth";
            this.Size = new System.Drawing.Size(650, 426);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    partial class FrontEndConnectivitySettings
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
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrontEndConnectivitySettings));
            this.panelFrontEndSettings = new System.Windows.Forms.Panel();
            this.lblHostError = new System.Windows.Forms.Label();
            this.lblPasswordError = new System.Windows.Forms.Label();
            this.txtPassword = new Sellano.vAnalytics.Config.DeviceSettings.CueTextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblUsernameError = new System.Windows.Forms.Label();
            this.txtUsername = new Sellano.vAnalytics.Config.DeviceSettings.CueTextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtHostname = new Sellano.vAnalytics.Config.DeviceSettings.CueTextBox();
            this.lblHostname = new System.Windows.Forms.Label();
            this.iconValidationSucceeded_panelFrontEndSettings = new System.Windows.Forms.PictureBox();
            this.iconValidationFailed_panelFrontEndSettings = new System.Windows.Forms.PictureBox();
            this.panelFrontEndSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelFrontEndSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelFrontEndSettings)).BeginInit();
            this.SuspendLayout();
            // 
            // panelFrontEndSettings
            // 
            this.panelFrontEndSettings.BackColor = System.Drawing.Color.White;
            this.panelFrontEndSettings.CausesValidation = false;
            this.panelFrontEndSettings.Controls.Add(this.lblHostError);
            this.panelFrontEndSettings.Controls.Add(this.lblPasswordError);
            this.panelFrontEndSettings.Controls.Add(this.txtPassword);
            this.panelFrontEndSettings.Controls.Add(this.lblPassword);
            this.panelFrontEndSettings.Controls.Add(this.lblUsernameError);
            this.panelFrontEndSettings.Controls.Add(this.txtUsername);
            this.panelFrontEndSettings.Controls.Add(this.lblUsername);
            this.panelFrontEndSettings.Controls.Add(this.txtHostname);
            this.panelFrontEndSettings.Controls.Add(this.lblHostname);
            this.panelFrontEndSettings.Controls.Add(this.iconValidationSucceeded_panelFrontEndSettings);
            this.panelFrontEndSettings.Controls.Add(this.iconValidationFailed_panelFrontEndSettings);
            this.panelFrontEndSettings.Location = new System.Drawing.Point(3, 3);
            this.panelFrontEndSettings.Name = "panelFrontEndSettings";
            this.panelFrontEndSettings.Size = new System.Drawing.Size(644, 312);
            this.panelFrontEndSettings.TabIndex = 1094;
            this.panelFrontEndSettings.Visible = false;
            // 
            // lblHostError
            // 
            this.lblHostError.AutoSize = true;
            this.lblHostError.CausesValidation = false;
            this.lblHostError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostError.ForeColor = System.Drawing.Color.Red;
            this.lblHostError.Location = new System.Drawing.Point(521, 40);
            this.lblHostError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblHostError.Name = "lblHostError";
            this.lblHostError.Size = new System.Drawing.Size(15, 17);
            this.lblHostError.TabIndex = 1098;
            this.lblHostError.Text = "*";
            this.lblHostError.Visible = false;
            // 
            // lblPasswordError
            // 
            this.lblPasswordError.AutoSize = true;
            this.lblPasswordError.CausesValidation = false;
            this.lblPasswordError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPasswordError.ForeColor = System.Drawing.Color.Red;
            this.lblPasswordError.Location = new System.Drawing.Point(521, 116);
            this.lblPasswordError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPasswordError.Name = "lblPasswordError";
            this.lblPasswordError.Size = new System.Drawing.Size(15, 17);
            this.lblPasswordError.TabIndex = 1097;
            this.lblPasswordError.Text = "*";
            this.lblPasswordError.Visible = false;
            // 
            // txtPassword
            // 
            this.txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPassword.CausesValidation = false;
            this.txtPassword.Cue = "";
            this.txtPassword.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.txtPassword.Location = new System.Drawing.Point(210, 116);
            this.txtPassword.Margin = new System.Windows.Forms.Padding(2);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(307, 24);
            this.txtPassword.TabIndex = 1095;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtPassword_Validating);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.CausesValidation = false;
            this.lblPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassword.Location = new System.Drawing.Point(140, 118);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(65, 17);
            this.lblPassword.TabIndex = 1096;
            this.lblPassword.Text = "Password:";
            // 
            // lblUsernameError
            // 
            this.lblUsernameError.AutoSize = true;
            this.lblUsernameError.CausesValidation = false;
            this.lblUsernameError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsernameError.ForeColor = System.Drawing.Color.Red;
            this.lblUsernameError.Location = new System.Drawing.Point(521, 78);
            this.lblUsernameError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblUsernameError.Name = "lblUsernameError";
            this.lblUsernameError.Size = new System.Drawing.Size(15, 17);
            this.lblUsernameError.TabIndex = 1094;
            this.lblUsernameError.Text = "*";
            this.lblUsernameError.Visible = false;
            // 
            // txtUsername
            // 
            this.txtUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtUsername.CausesValidation = false;
            this.txtUsername.Cue = "";
            this.txtUsername.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.txtUsername.Location = new System.Drawing.Point(210, 78);
            this.txtUsername.Margin = new System.Windows.Forms.Padding(2);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(307, 24);
            this.txtUsername.TabIndex = 1092;
            this.txtUsername.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtUsername.Validating += new System.ComponentModel.CancelEventHandler(this.txtUsername_Validating);
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.CausesValidation = false;
            this.lblUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsername.Location = new System.Drawing.Point(135, 80);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(70, 17);
            this.lblUsername.TabIndex = 1093;
            this.lblUsername.Text = "Username:";
            // 
            // txtHostname
            // 
            this.txtHostname.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtHostname.CausesValidation = false;
            this.txtHostname.Cue = "";
            this.txtHostname.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.txtHostname.Location = new System.Drawing.Point(210, 40);
            this.txtHostname.Margin = new System.Windows.Forms.Padding(2);
            this.txtHostname.Name = "txtHostname";
            this.txtHostname.Size = new System.Drawing.Size(307, 24);
            this.txtHostname.TabIndex = 1039;
            this.txtHostname.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtHostname.Validating += new System.ComponentModel.CancelEventHandler(this.txtHostname_Validating);
            // 
            // lblHostname
            // 
            this.lblHostname.AutoSize = true;
            this.lblHostname.CausesValidation = false;
            this.lblHostname.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostname.Location = new System.Drawing.Point(23, 42);
            this.lblHostname.Name = "lblHostname";
            this.lblHostname.Size = new System.Drawing.Size(182, 17);
            this.lblHostname.TabIndex = 1040;
            this.lblHostname.Text = "Front End Server Hostname/IP:";
            // 
            // iconValidationSucceeded_panelFrontEndSettings
            // 
            this.iconValidationSucceeded_panelFrontEndSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelFrontEndSettings.Image")));
            this.iconValidationSucceeded_panelFrontEndSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelFrontEndSettings.InitialImage")));
            this.iconValidationSucceeded_panelFrontEndSettings.Location = new System.Drawing.Point(522, 153);
            this.iconValidationSucceeded_panelFrontEndSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationSucceeded_panelFrontEndSettings.Name = "iconValidationSucceeded_panelFrontEndSettings";
            this.iconValidationSucceeded_panelFrontEndSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationSucceeded_panelFrontEndSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationSucceeded_panelFrontEndSettings.TabIndex = 1091;
            this.iconValidationSucceeded_panelFrontEndSettings.TabStop = false;
            this.iconValidationSucceeded_panelFrontEndSettings.Visible = false;
            // 
            // iconValidationFailed_panelFrontEndSettings
            // 
            this.iconValidationFailed_panelFrontEndSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelFrontEndSettings.Image")));
            this.iconValidationFailed_panelFrontEndSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelFrontEndSettings.InitialImage")));
            this.iconValidationFailed_panelFrontEndSettings.Location = new System.Drawing.Point(522, 153);
            this.iconValidationFailed_panelFrontEndSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationFailed_panelFrontEndSettings.Name = "iconValidationFailed_panelFrontEndSettings";
            this.iconValidationFailed_panelFrontEndSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationFailed_panelFrontEndSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationFailed_panelFrontEndSettings.TabIndex = 1064;
            this.iconValidationFailed_panelFrontEndSettings.TabStop = false;
            this.iconValidationFailed_panelFrontEndSettings.Visible = false;
            // 
            // FrontEndConnectivitySettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelFrontEndSettings);
            this.Name = "FrontEndConnectivitySettings";
            this.Size = new System.Drawing.Size(650, 318);
            this.panelFrontEndSettings.ResumeLayout(false);
            this.panelFrontEndSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelFrontEndSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelFrontEndSettings)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelFrontEndSettings;
        private CueTextBox txtHostname;
        private System.Windows.Forms.Label lblHostname;
        private System.Windows.Forms.PictureBox iconValidationSucceeded_panelFrontEndSettings;
        private System.Windows.Forms.PictureBox iconValidationFailed_panelFrontEndSettings;
        private System.Windows.Forms.Label lblPasswordError;
        private CueTextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblUsernameError;
        private CueTextBox txtUsername;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Label lblHostError;
    }
}

using Sellano.vAnalytics.Config.Controls;

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    partial class ApiConnectivitySettings
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApiConnectivitySettings));
            this.panelConnectionSettings = new System.Windows.Forms.Panel();
            this.lblHostnameError = new System.Windows.Forms.Label();
            this.checkboxUseSsl = new System.Windows.Forms.CheckBox();
            this.labelUseSsl = new System.Windows.Forms.Label();
            this.txtAppServerHostIPURL = new CueTextBox();
            this.labelSystemHost = new System.Windows.Forms.Label();
            this.iconValidationSucceeded_panelConnectionSettings = new System.Windows.Forms.PictureBox();
            this.iconValidationFailed_panelConnectionSettings = new System.Windows.Forms.PictureBox();
            this.panelCredentialSettings = new System.Windows.Forms.Panel();
            this.lblPasswordError = new System.Windows.Forms.Label();
            this.lblUsernameError = new System.Windows.Forms.Label();
            this.labelSystemUsername = new System.Windows.Forms.Label();
            this.txtAppServerUsername = new System.Windows.Forms.TextBox();
            this.labelSystemPassword = new System.Windows.Forms.Label();
            this.txtAppServerPassword = new System.Windows.Forms.TextBox();
            this.iconValidationFailed_panelCredentialSettings = new System.Windows.Forms.PictureBox();
            this.iconValidationSucceeded_panelCredentialSettings = new System.Windows.Forms.PictureBox();
            this.panelConnectionSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelConnectionSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelConnectionSettings)).BeginInit();
            this.panelCredentialSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelCredentialSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelCredentialSettings)).BeginInit();
            this.SuspendLayout();
            // 
            // panelConnectionSettings
            // 
            this.panelConnectionSettings.BackColor = System.Drawing.Color.White;
            this.panelConnectionSettings.CausesValidation = false;
            this.panelConnectionSettings.Controls.Add(this.lblHostnameError);
            this.panelConnectionSettings.Controls.Add(this.checkboxUseSsl);
            this.panelConnectionSettings.Controls.Add(this.labelUseSsl);
            this.panelConnectionSettings.Controls.Add(this.txtAppServerHostIPURL);
            this.panelConnectionSettings.Controls.Add(this.labelSystemHost);
            this.panelConnectionSettings.Controls.Add(this.iconValidationSucceeded_panelConnectionSettings);
            this.panelConnectionSettings.Controls.Add(this.iconValidationFailed_panelConnectionSettings);
            this.panelConnectionSettings.Location = new System.Drawing.Point(3, 3);
            this.panelConnectionSettings.Name = "panelConnectionSettings";
            this.panelConnectionSettings.Size = new System.Drawing.Size(644, 312);
            this.panelConnectionSettings.TabIndex = 0;
            this.panelConnectionSettings.Visible = false;
            this.panelConnectionSettings.Validating += new System.ComponentModel.CancelEventHandler(this.panelConnectionSettings_Validating);
            // 
            // lblHostnameError
            // 
            this.lblHostnameError.AutoSize = true;
            this.lblHostnameError.CausesValidation = false;
            this.lblHostnameError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostnameError.ForeColor = System.Drawing.Color.Red;
            this.lblHostnameError.Location = new System.Drawing.Point(521, 40);
            this.lblHostnameError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblHostnameError.Name = "lblHostnameError";
            this.lblHostnameError.Size = new System.Drawing.Size(15, 17);
            this.lblHostnameError.TabIndex = 1090;
            this.lblHostnameError.Text = "*";
            this.lblHostnameError.Visible = false;
            // 
            // checkboxUseSsl
            // 
            this.checkboxUseSsl.AutoSize = true;
            this.checkboxUseSsl.CausesValidation = false;
            this.checkboxUseSsl.Checked = true;
            this.checkboxUseSsl.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkboxUseSsl.Location = new System.Drawing.Point(210, 77);
            this.checkboxUseSsl.Name = "checkboxUseSsl";
            this.checkboxUseSsl.Size = new System.Drawing.Size(15, 14);
            this.checkboxUseSsl.TabIndex = 1042;
            this.checkboxUseSsl.UseVisualStyleBackColor = true;
            this.checkboxUseSsl.CheckedChanged += new System.EventHandler(this.ResetValidationStatus);
            // 
            // labelUseSsl
            // 
            this.labelUseSsl.CausesValidation = false;
            this.labelUseSsl.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUseSsl.Location = new System.Drawing.Point(12, 75);
            this.labelUseSsl.Name = "labelUseSsl";
            this.labelUseSsl.Size = new System.Drawing.Size(193, 17);
            this.labelUseSsl.TabIndex = 1041;
            this.labelUseSsl.Text = "Use SSL:";
            this.labelUseSsl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtAppServerHostIPURL
            // 
            this.txtAppServerHostIPURL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppServerHostIPURL.CausesValidation = false;
            this.txtAppServerHostIPURL.Cue = "";
            this.txtAppServerHostIPURL.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.txtAppServerHostIPURL.Location = new System.Drawing.Point(210, 40);
            this.txtAppServerHostIPURL.Margin = new System.Windows.Forms.Padding(2);
            this.txtAppServerHostIPURL.Name = "txtAppServerHostIPURL";
            this.txtAppServerHostIPURL.Size = new System.Drawing.Size(307, 24);
            this.txtAppServerHostIPURL.TabIndex = 1039;
            this.txtAppServerHostIPURL.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtAppServerHostIPURL.Validating += new System.ComponentModel.CancelEventHandler(this.txtAppServerHostIPURL_Validating);
            // 
            // labelSystemHost
            // 
            this.labelSystemHost.CausesValidation = false;
            this.labelSystemHost.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemHost.Location = new System.Drawing.Point(9, 43);
            this.labelSystemHost.Name = "labelSystemHost";
            this.labelSystemHost.Size = new System.Drawing.Size(196, 17);
            this.labelSystemHost.TabIndex = 1040;
            this.labelSystemHost.Text = "Hostname:";
            this.labelSystemHost.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // iconValidationSucceeded_panelConnectionSettings
            // 
            this.iconValidationSucceeded_panelConnectionSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelConnectionSettings.Image")));
            this.iconValidationSucceeded_panelConnectionSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelConnectionSettings.InitialImage")));
            this.iconValidationSucceeded_panelConnectionSettings.Location = new System.Drawing.Point(522, 93);
            this.iconValidationSucceeded_panelConnectionSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationSucceeded_panelConnectionSettings.Name = "iconValidationSucceeded_panelConnectionSettings";
            this.iconValidationSucceeded_panelConnectionSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationSucceeded_panelConnectionSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationSucceeded_panelConnectionSettings.TabIndex = 1091;
            this.iconValidationSucceeded_panelConnectionSettings.TabStop = false;
            this.iconValidationSucceeded_panelConnectionSettings.Visible = false;
            // 
            // iconValidationFailed_panelConnectionSettings
            // 
            this.iconValidationFailed_panelConnectionSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelConnectionSettings.Image")));
            this.iconValidationFailed_panelConnectionSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelConnectionSettings.InitialImage")));
            this.iconValidationFailed_panelConnectionSettings.Location = new System.Drawing.Point(522, 93);
            this.iconValidationFailed_panelConnectionSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationFailed_panelConnectionSettings.Name = "iconValidationFailed_panelConnectionSettings";
            this.iconValidationFailed_panelConnectionSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationFailed_panelConnectionSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationFailed_panelConnectionSettings.TabIndex = 1064;
            this.iconValidationFailed_panelConnectionSettings.TabStop = false;
            this.iconValidationFailed_panelConnectionSettings.Visible = false;
            // 
            // panelCredentialSettings
            // 
            this.panelCredentialSettings.BackColor = System.Drawing.Color.White;
            this.panelCredentialSettings.CausesValidation = false;
            this.panelCredentialSettings.Controls.Add(this.lblPasswordError);
            this.panelCredentialSettings.Controls.Add(this.lblUsernameError);
            this.panelCredentialSettings.Controls.Add(this.labelSystemUsername);
            this.panelCredentialSettings.Controls.Add(this.txtAppServerUsername);
            this.panelCredentialSettings.Controls.Add(this.labelSystemPassword);
            this.panelCredentialSettings.Controls.Add(this.txtAppServerPassword);
            this.panelCredentialSettings.Controls.Add(this.iconValidationFailed_panelCredentialSettings);
            this.panelCredentialSettings.Controls.Add(this.iconValidationSucceeded_panelCredentialSettings);
            this.panelCredentialSettings.Location = new System.Drawing.Point(3, 3);
            this.panelCredentialSettings.Name = "panelCredentialSettings";
            this.panelCredentialSettings.Size = new System.Drawing.Size(644, 312);
            this.panelCredentialSettings.TabIndex = 1;
            this.panelCredentialSettings.Visible = false;
            this.panelCredentialSettings.Validating += new System.ComponentModel.CancelEventHandler(this.panelCredentialSettings_Validating);
            // 
            // lblPasswordError
            // 
            this.lblPasswordError.AutoSize = true;
            this.lblPasswordError.CausesValidation = false;
            this.lblPasswordError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPasswordError.ForeColor = System.Drawing.Color.Red;
            this.lblPasswordError.Location = new System.Drawing.Point(522, 74);
            this.lblPasswordError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPasswordError.Name = "lblPasswordError";
            this.lblPasswordError.Size = new System.Drawing.Size(15, 17);
            this.lblPasswordError.TabIndex = 1094;
            this.lblPasswordError.Text = "*";
            this.lblPasswordError.Visible = false;
            // 
            // lblUsernameError
            // 
            this.lblUsernameError.AutoSize = true;
            this.lblUsernameError.CausesValidation = false;
            this.lblUsernameError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsernameError.ForeColor = System.Drawing.Color.Red;
            this.lblUsernameError.Location = new System.Drawing.Point(522, 40);
            this.lblUsernameError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblUsernameError.Name = "lblUsernameError";
            this.lblUsernameError.Size = new System.Drawing.Size(15, 17);
            this.lblUsernameError.TabIndex = 1095;
            this.lblUsernameError.Text = "*";
            this.lblUsernameError.Visible = false;
            // 
            // labelSystemUsername
            // 
            this.labelSystemUsername.CausesValidation = false;
            this.labelSystemUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemUsername.Location = new System.Drawing.Point(9, 43);
            this.labelSystemUsername.Name = "labelSystemUsername";
            this.labelSystemUsername.Size = new System.Drawing.Size(196, 17);
            this.labelSystemUsername.TabIndex = 1092;
            this.labelSystemUsername.Text = "Username:";
            this.labelSystemUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtAppServerUsername
            // 
            this.txtAppServerUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppServerUsername.CausesValidation = false;
            this.txtAppServerUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAppServerUsername.Location = new System.Drawing.Point(210, 40);
            this.txtAppServerUsername.Name = "txtAppServerUsername";
            this.txtAppServerUsername.Size = new System.Drawing.Size(307, 24);
            this.txtAppServerUsername.TabIndex = 1090;
            this.txtAppServerUsername.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtAppServerUsername.Validating += new System.ComponentModel.CancelEventHandler(this.txtAppServerUsername_Validating);
            // 
            // labelSystemPassword
            // 
            this.labelSystemPassword.CausesValidation = false;
            this.labelSystemPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemPassword.Location = new System.Drawing.Point(12, 77);
            this.labelSystemPassword.Name = "labelSystemPassword";
            this.labelSystemPassword.Size = new System.Drawing.Size(192, 17);
            this.labelSystemPassword.TabIndex = 1093;
            this.labelSystemPassword.Text = "Password:";
            this.labelSystemPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtAppServerPassword
            // 
            this.txtAppServerPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppServerPassword.CausesValidation = false;
            this.txtAppServerPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAppServerPassword.Location = new System.Drawing.Point(210, 74);
            this.txtAppServerPassword.Name = "txtAppServerPassword";
            this.txtAppServerPassword.PasswordChar = '*';
            this.txtAppServerPassword.Size = new System.Drawing.Size(307, 24);
            this.txtAppServerPassword.TabIndex = 1091;
            this.txtAppServerPassword.UseSystemPasswordChar = true;
            this.txtAppServerPassword.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtAppServerPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtAppServerPassword_Validating);
            // 
            // iconValidationFailed_panelCredentialSettings
            // 
            this.iconValidationFailed_panelCredentialSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelCredentialSettings.Image")));
            this.iconValidationFailed_panelCredentialSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelCredentialSettings.InitialImage")));
            this.iconValidationFailed_panelCredentialSettings.Location = new System.Drawing.Point(525, 111);
            this.iconValidationFailed_panelCredentialSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationFailed_panelCredentialSettings.Name = "iconValidationFailed_panelCredentialSettings";
            this.iconValidationFailed_panelCredentialSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationFailed_panelCredentialSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationFailed_panelCredentialSettings.TabIndex = 1097;
            this.iconValidationFailed_panelCredentialSettings.TabStop = false;
            this.iconValidationFailed_panelCredentialSettings.Visible = false;
            // 
            // iconValidationSucceeded_panelCredentialSettings
            // 
            this.iconValidationSucceeded_panelCredentialSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelCredentialSettings.Image")));
            this.iconValidationSucceeded_panelCredentialSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelCredentialSettings.InitialImage")));
            this.iconValidationSucceeded_panelCredentialSettings.Location = new System.Drawing.Point(525, 111);
            this.iconValidationSucceeded_panelCredentialSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationSucceeded_panelCredentialSettings.Name = "iconValidationSucceeded_panelCredentialSettings";
            this.iconValidationSucceeded_panelCredentialSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationSucceeded_panelCredentialSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationSucceeded_panelCredentialSettings.TabIndex = 1096;
            this.iconValidationSucceeded_panelCredentialSettings.TabStop = false;
            this.iconValidationSucceeded_panelCredentialSettings.Visible = false;
            // 
            // ApiConnectivitySettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.White;
            this.CausesValidation = false;
            this.Controls.Add(this.panelConnectionSettings);
            this.Controls.Add(this.panelCredentialSettings);
            this.Name = "ApiConnectivitySettings";
            this.Size = new System.Drawing.Size(650, 318);
            this.Load += new System.EventHandler(this.APIConnectivitySettings_Load);
            this.panelConnectionSettings.ResumeLayout(false);
            this.panelConnectionSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelConnectionSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelConnectionSettings)).EndInit();
            this.panelCredentialSettings.ResumeLayout(false);
            this.panelCredentialSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelCredentialSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelCredentialSettings)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelConnectionSettings;
        private System.Windows.Forms.Panel panelCredentialSettings;
        private CueTextBox txtAppServerHostIPURL;
        private System.Windows.Forms.Label labelSystemHost;
        private System.Windows.Forms.CheckBox checkboxUseSsl;
        private System.Windows.Forms.Label labelUseSsl;
        private System.Windows.Forms.Label lblPasswordError;
        private System.Windows.Forms.Label lblUsernameError;
        private System.Windows.Forms.Label labelSystemUsername;
        private System.Windows.Forms.TextBox txtAppServerUsername;
        private System.Windows.Forms.Label labelSystemPassword;
        private System.Windows.Forms.TextBox txtAppServerPassword;
        private System.Windows.Forms.Label lblHostnameError;
        private System.Windows.Forms.PictureBox iconValidationFailed_panelConnectionSettings;
        private System.Windows.Forms.PictureBox iconValidationSucceeded_panelConnectionSettings;
        private System.Windows.Forms.PictureBox iconValidationSucceeded_panelCredentialSettings;
        private System.Windows.Forms.PictureBox iconValidationFailed_panelCredentialSettings;
    }
}

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    partial class DatabaseConnectivitySettings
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseConnectivitySettings));
            this.panelServerConnectionSettings = new System.Windows.Forms.Panel();
            this.iconValidationSucceeded_panelServerConnectionSettings = new System.Windows.Forms.PictureBox();
            this.iconValidationFailed_panelServerConnectionSettings = new System.Windows.Forms.PictureBox();
            this.lblDatabaseServerError = new System.Windows.Forms.Label();
            this.txtDBServerHostIP = new CueTextBox();
            this.txtDBServerPort = new CueTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelDatabaseTimezone = new System.Windows.Forms.Panel();
            this.lblDatabaseTimezoneError = new System.Windows.Forms.Label();
            this.iconValidationFailed_panelDatabaseTimezone = new System.Windows.Forms.PictureBox();
            this.iconValidationSucceeded_panelDatabaseTimezone = new System.Windows.Forms.PictureBox();
            this.lblDatabaseTimezone = new System.Windows.Forms.Label();
            this.comboBoxDatabaseTimezones = new System.Windows.Forms.ComboBox();
            this.panelDatabaseConnectionSettings = new System.Windows.Forms.Panel();
            this.checkboxDbUseWindowsAuth = new System.Windows.Forms.CheckBox();
            this.lblFirstStageTitle = new System.Windows.Forms.Label();
            this.iconValidationFailed_panelDatabaseConnectionSettings = new System.Windows.Forms.PictureBox();
            this.iconValidationSucceeded_panelDatabaseConnectionSettings = new System.Windows.Forms.PictureBox();
            this.lblPasswordError = new System.Windows.Forms.Label();
            this.lblUsernameError = new System.Windows.Forms.Label();
            this.txtDBServerInstance = new CueTextBox();
            this.txtDatabaseName = new CueTextBox();
            this.labelSystemInfoDbName = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDBServerPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtDBServerUsername = new System.Windows.Forms.TextBox();
            this.panelServerConnectionSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelServerConnectionSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelServerConnectionSettings)).BeginInit();
            this.panelDatabaseTimezone.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelDatabaseTimezone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelDatabaseTimezone)).BeginInit();
            this.panelDatabaseConnectionSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelDatabaseConnectionSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelDatabaseConnectionSettings)).BeginInit();
            this.SuspendLayout();
            // 
            // panelServerConnectionSettings
            // 
            this.panelServerConnectionSettings.CausesValidation = false;
            this.panelServerConnectionSettings.Controls.Add(this.iconValidationSucceeded_panelServerConnectionSettings);
            this.panelServerConnectionSettings.Controls.Add(this.iconValidationFailed_panelServerConnectionSettings);
            this.panelServerConnectionSettings.Controls.Add(this.lblDatabaseServerError);
            this.panelServerConnectionSettings.Controls.Add(this.txtDBServerHostIP);
            this.panelServerConnectionSettings.Controls.Add(this.txtDBServerPort);
            this.panelServerConnectionSettings.Controls.Add(this.label4);
            this.panelServerConnectionSettings.Controls.Add(this.label1);
            this.panelServerConnectionSettings.Location = new System.Drawing.Point(3, 3);
            this.panelServerConnectionSettings.Name = "panelServerConnectionSettings";
            this.panelServerConnectionSettings.Size = new System.Drawing.Size(644, 312);
            this.panelServerConnectionSettings.TabIndex = 0;
            this.panelServerConnectionSettings.Visible = false;
            this.panelServerConnectionSettings.Validating += new System.ComponentModel.CancelEventHandler(this.panelServerConnectionSettings_Validating);
            // 
            // iconValidationSucceeded_panelServerConnectionSettings
            // 
            this.iconValidationSucceeded_panelServerConnectionSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelServerConnectionSettings.Image")));
            this.iconValidationSucceeded_panelServerConnectionSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelServerConnectionSettings.InitialImage")));
            this.iconValidationSucceeded_panelServerConnectionSettings.Location = new System.Drawing.Point(522, 101);
            this.iconValidationSucceeded_panelServerConnectionSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationSucceeded_panelServerConnectionSettings.Name = "iconValidationSucceeded_panelServerConnectionSettings";
            this.iconValidationSucceeded_panelServerConnectionSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationSucceeded_panelServerConnectionSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationSucceeded_panelServerConnectionSettings.TabIndex = 1112;
            this.iconValidationSucceeded_panelServerConnectionSettings.TabStop = false;
            this.iconValidationSucceeded_panelServerConnectionSettings.Visible = false;
            // 
            // iconValidationFailed_panelServerConnectionSettings
            // 
            this.iconValidationFailed_panelServerConnectionSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelServerConnectionSettings.Image")));
            this.iconValidationFailed_panelServerConnectionSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelServerConnectionSettings.InitialImage")));
            this.iconValidationFailed_panelServerConnectionSettings.Location = new System.Drawing.Point(522, 101);
            this.iconValidationFailed_panelServerConnectionSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationFailed_panelServerConnectionSettings.Name = "iconValidationFailed_panelServerConnectionSettings";
            this.iconValidationFailed_panelServerConnectionSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationFailed_panelServerConnectionSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationFailed_panelServerConnectionSettings.TabIndex = 1111;
            this.iconValidationFailed_panelServerConnectionSettings.TabStop = false;
            this.iconValidationFailed_panelServerConnectionSettings.Visible = false;
            // 
            // lblDatabaseServerError
            // 
            this.lblDatabaseServerError.AutoSize = true;
            this.lblDatabaseServerError.CausesValidation = false;
            this.lblDatabaseServerError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDatabaseServerError.ForeColor = System.Drawing.Color.Red;
            this.lblDatabaseServerError.Location = new System.Drawing.Point(521, 40);
            this.lblDatabaseServerError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDatabaseServerError.Name = "lblDatabaseServerError";
            this.lblDatabaseServerError.Size = new System.Drawing.Size(15, 17);
            this.lblDatabaseServerError.TabIndex = 1095;
            this.lblDatabaseServerError.Text = "*";
            this.lblDatabaseServerError.Visible = false;
            // 
            // txtDBServerHostIP
            // 
            this.txtDBServerHostIP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerHostIP.CausesValidation = false;
            this.txtDBServerHostIP.Cue = "e.g. entdb.company.example -or- 10.10.10.112";
            this.txtDBServerHostIP.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerHostIP.Location = new System.Drawing.Point(210, 40);
            this.txtDBServerHostIP.Margin = new System.Windows.Forms.Padding(2);
            this.txtDBServerHostIP.Name = "txtDBServerHostIP";
            this.txtDBServerHostIP.Size = new System.Drawing.Size(307, 24);
            this.txtDBServerHostIP.TabIndex = 1107;
            this.txtDBServerHostIP.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtDBServerHostIP.Validating += new System.ComponentModel.CancelEventHandler(this.txtDBServerHostIP_Validating);
            // 
            // txtDBServerPort
            // 
            this.txtDBServerPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerPort.CausesValidation = false;
            this.txtDBServerPort.Cue = "leave blank if default";
            this.txtDBServerPort.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerPort.Location = new System.Drawing.Point(210, 70);
            this.txtDBServerPort.Margin = new System.Windows.Forms.Padding(2);
            this.txtDBServerPort.Name = "txtDBServerPort";
            this.txtDBServerPort.ShortcutsEnabled = false;
            this.txtDBServerPort.Size = new System.Drawing.Size(307, 24);
            this.txtDBServerPort.TabIndex = 1108;
            this.txtDBServerPort.Text = "1433";
            this.txtDBServerPort.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtDBServerPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDBServerPort_KeyPress);
            // 
            // label4
            // 
            this.label4.CausesValidation = false;
            this.label4.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(3, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(202, 17);
            this.label4.TabIndex = 1110;
            this.label4.Text = "Port:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.CausesValidation = false;
            this.label1.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(202, 17);
            this.label1.TabIndex = 1109;
            this.label1.Text = "Database Server:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panelDatabaseTimezone
            // 
            this.panelDatabaseTimezone.CausesValidation = false;
            this.panelDatabaseTimezone.Controls.Add(this.lblDatabaseTimezoneError);
            this.panelDatabaseTimezone.Controls.Add(this.iconValidationFailed_panelDatabaseTimezone);
            this.panelDatabaseTimezone.Controls.Add(this.iconValidationSucceeded_panelDatabaseTimezone);
            this.panelDatabaseTimezone.Controls.Add(this.lblDatabaseTimezone);
            this.panelDatabaseTimezone.Controls.Add(this.comboBoxDatabaseTimezones);
            this.panelDatabaseTimezone.Location = new System.Drawing.Point(3, 3);
            this.panelDatabaseTimezone.Name = "panelDatabaseTimezone";
            this.panelDatabaseTimezone.Size = new System.Drawing.Size(644, 312);
            this.panelDatabaseTimezone.TabIndex = 3;
            this.panelDatabaseTimezone.Visible = false;
            // 
            // lblDatabaseTimezoneError
            // 
            this.lblDatabaseTimezoneError.AutoSize = true;
            this.lblDatabaseTimezoneError.CausesValidation = false;
            this.lblDatabaseTimezoneError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDatabaseTimezoneError.ForeColor = System.Drawing.Color.Red;
            this.lblDatabaseTimezoneError.Location = new System.Drawing.Point(519, 37);
            this.lblDatabaseTimezoneError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDatabaseTimezoneError.Name = "lblDatabaseTimezoneError";
            this.lblDatabaseTimezoneError.Size = new System.Drawing.Size(15, 17);
            this.lblDatabaseTimezoneError.TabIndex = 1158;
            this.lblDatabaseTimezoneError.Text = "*";
            this.lblDatabaseTimezoneError.Visible = false;
            // 
            // iconValidationFailed_panelDatabaseTimezone
            // 
            this.iconValidationFailed_panelDatabaseTimezone.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelDatabaseTimezone.Image")));
            this.iconValidationFailed_panelDatabaseTimezone.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelDatabaseTimezone.InitialImage")));
            this.iconValidationFailed_panelDatabaseTimezone.Location = new System.Drawing.Point(518, 72);
            this.iconValidationFailed_panelDatabaseTimezone.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationFailed_panelDatabaseTimezone.Name = "iconValidationFailed_panelDatabaseTimezone";
            this.iconValidationFailed_panelDatabaseTimezone.Size = new System.Drawing.Size(14, 14);
            this.iconValidationFailed_panelDatabaseTimezone.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationFailed_panelDatabaseTimezone.TabIndex = 1114;
            this.iconValidationFailed_panelDatabaseTimezone.TabStop = false;
            this.iconValidationFailed_panelDatabaseTimezone.Visible = false;
            // 
            // iconValidationSucceeded_panelDatabaseTimezone
            // 
            this.iconValidationSucceeded_panelDatabaseTimezone.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelDatabaseTimezone.Image")));
            this.iconValidationSucceeded_panelDatabaseTimezone.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelDatabaseTimezone.InitialImage")));
            this.iconValidationSucceeded_panelDatabaseTimezone.Location = new System.Drawing.Point(518, 72);
            this.iconValidationSucceeded_panelDatabaseTimezone.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationSucceeded_panelDatabaseTimezone.Name = "iconValidationSucceeded_panelDatabaseTimezone";
            this.iconValidationSucceeded_panelDatabaseTimezone.Size = new System.Drawing.Size(14, 14);
            this.iconValidationSucceeded_panelDatabaseTimezone.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationSucceeded_panelDatabaseTimezone.TabIndex = 1113;
            this.iconValidationSucceeded_panelDatabaseTimezone.TabStop = false;
            this.iconValidationSucceeded_panelDatabaseTimezone.Visible = false;
            // 
            // lblDatabaseTimezone
            // 
            this.lblDatabaseTimezone.CausesValidation = false;
            this.lblDatabaseTimezone.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDatabaseTimezone.Location = new System.Drawing.Point(0, 39);
            this.lblDatabaseTimezone.Name = "lblDatabaseTimezone";
            this.lblDatabaseTimezone.Size = new System.Drawing.Size(202, 17);
            this.lblDatabaseTimezone.TabIndex = 1110;
            this.lblDatabaseTimezone.Text = "Time Zone:";
            this.lblDatabaseTimezone.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxDatabaseTimezones
            // 
            this.comboBoxDatabaseTimezones.CausesValidation = false;
            this.comboBoxDatabaseTimezones.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDatabaseTimezones.FormattingEnabled = true;
            this.comboBoxDatabaseTimezones.Location = new System.Drawing.Point(207, 38);
            this.comboBoxDatabaseTimezones.Name = "comboBoxDatabaseTimezones";
            this.comboBoxDatabaseTimezones.Size = new System.Drawing.Size(306, 21);
            this.comboBoxDatabaseTimezones.TabIndex = 1111;
            this.comboBoxDatabaseTimezones.SelectedIndexChanged += new System.EventHandler(this.comboBoxDatabaseTimezones_SelectedIndexChanged);
            this.comboBoxDatabaseTimezones.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.comboBoxDatabaseTimezones.Validating += new System.ComponentModel.CancelEventHandler(this.comboBoxDatabaseTimezones_Validating);
            // 
            // panelDatabaseConnectionSettings
            // 
            this.panelDatabaseConnectionSettings.CausesValidation = false;
            this.panelDatabaseConnectionSettings.Controls.Add(this.checkboxDbUseWindowsAuth);
            this.panelDatabaseConnectionSettings.Controls.Add(this.lblFirstStageTitle);
            this.panelDatabaseConnectionSettings.Controls.Add(this.iconValidationFailed_panelDatabaseConnectionSettings);
            this.panelDatabaseConnectionSettings.Controls.Add(this.iconValidationSucceeded_panelDatabaseConnectionSettings);
            this.panelDatabaseConnectionSettings.Controls.Add(this.lblPasswordError);
            this.panelDatabaseConnectionSettings.Controls.Add(this.lblUsernameError);
            this.panelDatabaseConnectionSettings.Controls.Add(this.txtDBServerInstance);
            this.panelDatabaseConnectionSettings.Controls.Add(this.txtDatabaseName);
            this.panelDatabaseConnectionSettings.Controls.Add(this.labelSystemInfoDbName);
            this.panelDatabaseConnectionSettings.Controls.Add(this.label5);
            this.panelDatabaseConnectionSettings.Controls.Add(this.label2);
            this.panelDatabaseConnectionSettings.Controls.Add(this.txtDBServerPassword);
            this.panelDatabaseConnectionSettings.Controls.Add(this.label3);
            this.panelDatabaseConnectionSettings.Controls.Add(this.txtDBServerUsername);
            this.panelDatabaseConnectionSettings.Location = new System.Drawing.Point(3, 3);
            this.panelDatabaseConnectionSettings.Name = "panelDatabaseConnectionSettings";
            this.panelDatabaseConnectionSettings.Size = new System.Drawing.Size(644, 312);
            this.panelDatabaseConnectionSettings.TabIndex = 1;
            this.panelDatabaseConnectionSettings.Visible = false;
            this.panelDatabaseConnectionSettings.Validating += new System.ComponentModel.CancelEventHandler(this.panelDatabaseConnectionSettings_Validating);
            // 
            // checkboxDbUseWindowsAuth
            // 
            this.checkboxDbUseWindowsAuth.AutoSize = true;
            this.checkboxDbUseWindowsAuth.CausesValidation = false;
            this.checkboxDbUseWindowsAuth.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.checkboxDbUseWindowsAuth.Location = new System.Drawing.Point(210, 162);
            this.checkboxDbUseWindowsAuth.Name = "checkboxDbUseWindowsAuth";
            this.checkboxDbUseWindowsAuth.Size = new System.Drawing.Size(188, 21);
            this.checkboxDbUseWindowsAuth.TabIndex = 1163;
            this.checkboxDbUseWindowsAuth.Tag = "";
            this.checkboxDbUseWindowsAuth.Text = "Use Windows authentication";
            this.checkboxDbUseWindowsAuth.UseVisualStyleBackColor = true;
            this.checkboxDbUseWindowsAuth.Visible = false;
            this.checkboxDbUseWindowsAuth.CheckedChanged += new System.EventHandler(this.checkboxUseWindowsAuth_CheckedChanged);
            // 
            // lblFirstStageTitle
            // 
            this.lblFirstStageTitle.CausesValidation = false;
            this.lblFirstStageTitle.Font = new System.Drawing.Font("Calibri", 11F);
            this.lblFirstStageTitle.Location = new System.Drawing.Point(0, 3);
            this.lblFirstStageTitle.Name = "lblFirstStageTitle";
            this.lblFirstStageTitle.Size = new System.Drawing.Size(644, 19);
            this.lblFirstStageTitle.TabIndex = 1162;
            this.lblFirstStageTitle.Text = "Main Database Settings ({0}):";
            this.lblFirstStageTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblFirstStageTitle.Visible = false;
            // 
            // iconValidationFailed_panelDatabaseConnectionSettings
            // 
            this.iconValidationFailed_panelDatabaseConnectionSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelDatabaseConnectionSettings.Image")));
            this.iconValidationFailed_panelDatabaseConnectionSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed_panelDatabaseConnectionSettings.InitialImage")));
            this.iconValidationFailed_panelDatabaseConnectionSettings.Location = new System.Drawing.Point(526, 179);
            this.iconValidationFailed_panelDatabaseConnectionSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationFailed_panelDatabaseConnectionSettings.Name = "iconValidationFailed_panelDatabaseConnectionSettings";
            this.iconValidationFailed_panelDatabaseConnectionSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationFailed_panelDatabaseConnectionSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationFailed_panelDatabaseConnectionSettings.TabIndex = 1160;
            this.iconValidationFailed_panelDatabaseConnectionSettings.TabStop = false;
            this.iconValidationFailed_panelDatabaseConnectionSettings.Visible = false;
            // 
            // iconValidationSucceeded_panelDatabaseConnectionSettings
            // 
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelDatabaseConnectionSettings.Image")));
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded_panelDatabaseConnectionSettings.InitialImage")));
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.Location = new System.Drawing.Point(526, 179);
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.Margin = new System.Windows.Forms.Padding(2);
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.Name = "iconValidationSucceeded_panelDatabaseConnectionSettings";
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.Size = new System.Drawing.Size(14, 14);
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.TabIndex = 1159;
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.TabStop = false;
            this.iconValidationSucceeded_panelDatabaseConnectionSettings.Visible = false;
            // 
            // lblPasswordError
            // 
            this.lblPasswordError.AutoSize = true;
            this.lblPasswordError.CausesValidation = false;
            this.lblPasswordError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPasswordError.ForeColor = System.Drawing.Color.Red;
            this.lblPasswordError.Location = new System.Drawing.Point(523, 129);
            this.lblPasswordError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPasswordError.Name = "lblPasswordError";
            this.lblPasswordError.Size = new System.Drawing.Size(15, 17);
            this.lblPasswordError.TabIndex = 1158;
            this.lblPasswordError.Text = "*";
            this.lblPasswordError.Visible = false;
            // 
            // lblUsernameError
            // 
            this.lblUsernameError.AutoSize = true;
            this.lblUsernameError.CausesValidation = false;
            this.lblUsernameError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsernameError.ForeColor = System.Drawing.Color.Red;
            this.lblUsernameError.Location = new System.Drawing.Point(523, 99);
            this.lblUsernameError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblUsernameError.Name = "lblUsernameError";
            this.lblUsernameError.Size = new System.Drawing.Size(15, 17);
            this.lblUsernameError.TabIndex = 1157;
            this.lblUsernameError.Text = "*";
            this.lblUsernameError.Visible = false;
            // 
            // txtDBServerInstance
            // 
            this.txtDBServerInstance.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerInstance.CausesValidation = false;
            this.txtDBServerInstance.Cue = "leave blank if default";
            this.txtDBServerInstance.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerInstance.Location = new System.Drawing.Point(210, 40);
            this.txtDBServerInstance.Margin = new System.Windows.Forms.Padding(2);
            this.txtDBServerInstance.Name = "txtDBServerInstance";
            this.txtDBServerInstance.Size = new System.Drawing.Size(307, 24);
            this.txtDBServerInstance.TabIndex = 1149;
            this.txtDBServerInstance.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            // 
            // txtDatabaseName
            // 
            this.txtDatabaseName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDatabaseName.CausesValidation = false;
            this.txtDatabaseName.Cue = "leave blank if default";
            this.txtDatabaseName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDatabaseName.Location = new System.Drawing.Point(210, 70);
            this.txtDatabaseName.Margin = new System.Windows.Forms.Padding(2);
            this.txtDatabaseName.Name = "txtDatabaseName";
            this.txtDatabaseName.Size = new System.Drawing.Size(307, 24);
            this.txtDatabaseName.TabIndex = 1150;
            this.txtDatabaseName.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            // 
            // labelSystemInfoDbName
            // 
            this.labelSystemInfoDbName.CausesValidation = false;
            this.labelSystemInfoDbName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemInfoDbName.Location = new System.Drawing.Point(3, 42);
            this.labelSystemInfoDbName.Name = "labelSystemInfoDbName";
            this.labelSystemInfoDbName.Size = new System.Drawing.Size(202, 17);
            this.labelSystemInfoDbName.TabIndex = 1153;
            this.labelSystemInfoDbName.Text = "Instance Name:";
            this.labelSystemInfoDbName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.CausesValidation = false;
            this.label5.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 72);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(202, 17);
            this.label5.TabIndex = 1156;
            this.label5.Text = "Database Name:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.CausesValidation = false;
            this.label2.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(3, 101);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(201, 17);
            this.label2.TabIndex = 1154;
            this.label2.Text = "Username:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDBServerPassword
            // 
            this.txtDBServerPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerPassword.CausesValidation = false;
            this.txtDBServerPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerPassword.Location = new System.Drawing.Point(210, 129);
            this.txtDBServerPassword.Name = "txtDBServerPassword";
            this.txtDBServerPassword.Size = new System.Drawing.Size(307, 24);
            this.txtDBServerPassword.TabIndex = 1152;
            this.txtDBServerPassword.UseSystemPasswordChar = true;
            this.txtDBServerPassword.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtDBServerPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtDBServerPassword_Validating);
            // 
            // label3
            // 
            this.label3.CausesValidation = false;
            this.label3.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(3, 131);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(201, 17);
            this.label3.TabIndex = 1155;
            this.label3.Text = "Password:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtDBServerUsername
            // 
            this.txtDBServerUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerUsername.CausesValidation = false;
            this.txtDBServerUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerUsername.Location = new System.Drawing.Point(210, 99);
            this.txtDBServerUsername.Name = "txtDBServerUsername";
            this.txtDBServerUsername.Size = new System.Drawing.Size(307, 24);
            this.txtDBServerUsername.TabIndex = 1151;
            this.txtDBServerUsername.TextChanged += new System.EventHandler(this.ResetValidationStatus);
            this.txtDBServerUsername.Validating += new System.ComponentModel.CancelEventHandler(this.txtDBServerUsername_Validating);
            // 
            // DatabaseConnectivitySettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelServerConnectionSettings);
            this.Controls.Add(this.panelDatabaseConnectionSettings);
            this.Controls.Add(this.panelDatabaseTimezone);
            this.Name = "DatabaseConnectivitySettings";
            this.Size = new System.Drawing.Size(650, 318);
            this.Load += new System.EventHandler(this.DatabaseConnectivitySettings_Load);
            this.panelServerConnectionSettings.ResumeLayout(false);
            this.panelServerConnectionSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelServerConnectionSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelServerConnectionSettings)).EndInit();
            this.panelDatabaseTimezone.ResumeLayout(false);
            this.panelDatabaseTimezone.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelDatabaseTimezone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelDatabaseTimezone)).EndInit();
            this.panelDatabaseConnectionSettings.ResumeLayout(false);
            this.panelDatabaseConnectionSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed_panelDatabaseConnectionSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded_panelDatabaseConnectionSettings)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox txtDBServerUsername;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtDBServerPassword;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelSystemInfoDbName;
        private CueTextBox txtDatabaseName;
        private CueTextBox txtDBServerInstance;
        private System.Windows.Forms.Label lblUsernameError;
        private System.Windows.Forms.Label lblPasswordError;
        private System.Windows.Forms.Panel panelDatabaseConnectionSettings;
        private System.Windows.Forms.Panel panelServerConnectionSettings;
        private CueTextBox txtDBServerHostIP;
        private CueTextBox txtDBServerPort;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblDatabaseServerError;
        private System.Windows.Forms.PictureBox iconValidationFailed_panelServerConnectionSettings;
        private System.Windows.Forms.PictureBox iconValidationSucceeded_panelServerConnectionSettings;
        private System.Windows.Forms.PictureBox iconValidationSucceeded_panelDatabaseConnectionSettings;
        private System.Windows.Forms.PictureBox iconValidationFailed_panelDatabaseConnectionSettings;
        private System.Windows.Forms.Label lblFirstStageTitle;
        private System.Windows.Forms.Panel panelDatabaseTimezone;
        private System.Windows.Forms.Label lblDatabaseTimezone;
        private System.Windows.Forms.ComboBox comboBoxDatabaseTimezones;
        private System.Windows.Forms.PictureBox iconValidationSucceeded_panelDatabaseTimezone;
        private System.Windows.Forms.PictureBox iconValidationFailed_panelDatabaseTimezone;
        private System.Windows.Forms.Label lblDatabaseTimezoneError;
        private System.Windows.Forms.CheckBox checkboxDbUseWindowsAuth;
    }
}

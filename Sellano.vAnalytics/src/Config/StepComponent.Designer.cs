namespace Sellano.vAnalytics.Config {
    partial class StepComponent {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepComponent));
            this.iconError2 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.labelSystemInfoDbName = new System.Windows.Forms.Label();
            this.txtDBServerPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmdSave = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.grpAppSettings = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.chkRememberAppsCredentials = new System.Windows.Forms.CheckBox();
            this.txtConnectionType = new System.Windows.Forms.TextBox();
            this.lblError5 = new System.Windows.Forms.Label();
            this.lblError4 = new System.Windows.Forms.Label();
            this.lblError3 = new System.Windows.Forms.Label();
            this.labelSystemHost = new System.Windows.Forms.Label();
            this.labelSystemUsername = new System.Windows.Forms.Label();
            this.iconSuccess1 = new System.Windows.Forms.PictureBox();
            this.txtAppServerUsername = new System.Windows.Forms.TextBox();
            this.labelSystemPassword = new System.Windows.Forms.Label();
            this.txtAppServerPassword = new System.Windows.Forms.TextBox();
            this.grpDBSettings = new System.Windows.Forms.GroupBox();
            this.chkSpecifyDBCredentials = new System.Windows.Forms.CheckBox();
            this.lblError9 = new System.Windows.Forms.Label();
            this.chkRememberDBCredentials = new System.Windows.Forms.CheckBox();
            this.lblError8 = new System.Windows.Forms.Label();
            this.lblError7 = new System.Windows.Forms.Label();
            this.lblError6 = new System.Windows.Forms.Label();
            this.iconSuccess2 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtDBServerUsername = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbComponentType = new System.Windows.Forms.ComboBox();
            this.labelSystemType = new System.Windows.Forms.Label();
            this.labelSystemName = new System.Windows.Forms.Label();
            this.txtComponentName = new System.Windows.Forms.TextBox();
            this.lblError1 = new System.Windows.Forms.Label();
            this.lblError2 = new System.Windows.Forms.Label();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.lblValidWait = new System.Windows.Forms.Label();
            this.btnValidate = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label7 = new System.Windows.Forms.Label();
            this.lblNavError = new System.Windows.Forms.Label();
            this.lblCheckingDuplicates = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.txtComponentDescription = new System.Windows.Forms.TextBox();
            this.iconProgress = new System.Windows.Forms.PictureBox();
            this.txtAppServerHostIPURL = new Sellano.vAnalytics.Config.CueTextBox();
            this.txtDBServerInstance = new Sellano.vAnalytics.Config.CueTextBox();
            this.txtDatabaseName = new Sellano.vAnalytics.Config.CueTextBox();
            this.txtDBServerPort = new Sellano.vAnalytics.Config.CueTextBox();
            this.txtDBServerHostIP = new Sellano.vAnalytics.Config.CueTextBox();
            this.chkTmsEndpointSync = new System.Windows.Forms.CheckBox();
            this.cmdSyncNow = new System.Windows.Forms.Button();
            this.grpTMSSyncOptions = new System.Windows.Forms.GroupBox();
            this.cmbAcanoServerTypes = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtAcanoMediaTokenLimit = new System.Windows.Forms.TextBox();
            this.lblAcanoMax720pCalls = new System.Windows.Forms.Label();
            this.lblError10 = new System.Windows.Forms.Label();
            this.lblError11 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.txtAcanoMax720pCalls = new System.Windows.Forms.TextBox();
            this.chkAcanoIsEdgeOnly = new System.Windows.Forms.CheckBox();
            this.grpAcanoCapacity = new System.Windows.Forms.GroupBox();
            this.chkCDRForwardURL = new System.Windows.Forms.CheckBox();
            this.cmdCopyToClipboard = new System.Windows.Forms.Button();
            this.txtAcanoURL = new System.Windows.Forms.TextBox();
            this.lblAcanoURL = new System.Windows.Forms.Label();
            this.txtCDRForwardURL = new System.Windows.Forms.TextBox();
            this.grpAcanoOptions = new System.Windows.Forms.GroupBox();
            this.iconError1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.iconError2)).BeginInit();
            this.grpAppSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess1)).BeginInit();
            this.grpDBSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress)).BeginInit();
            this.grpTMSSyncOptions.SuspendLayout();
            this.grpAcanoCapacity.SuspendLayout();
            this.grpAcanoOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconError1)).BeginInit();
            this.SuspendLayout();
            // 
            // iconError2
            // 
            this.iconError2.Image = ((System.Drawing.Image)(resources.GetObject("iconError2.Image")));
            this.iconError2.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconError2.InitialImage")));
            this.iconError2.Location = new System.Drawing.Point(598, 128);
            this.iconError2.Margin = new System.Windows.Forms.Padding(2);
            this.iconError2.Name = "iconError2";
            this.iconError2.Size = new System.Drawing.Size(14, 14);
            this.iconError2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconError2.TabIndex = 1065;
            this.iconError2.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(416, 17);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 17);
            this.label4.TabIndex = 1056;
            this.label4.Text = "Port";
            // 
            // labelSystemInfoDbName
            // 
            this.labelSystemInfoDbName.AutoSize = true;
            this.labelSystemInfoDbName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemInfoDbName.Location = new System.Drawing.Point(75, 53);
            this.labelSystemInfoDbName.Name = "labelSystemInfoDbName";
            this.labelSystemInfoDbName.Size = new System.Drawing.Size(93, 17);
            this.labelSystemInfoDbName.TabIndex = 1048;
            this.labelSystemInfoDbName.Text = "Instance Name";
            // 
            // txtDBServerPassword
            // 
            this.txtDBServerPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerPassword.Location = new System.Drawing.Point(452, 90);
            this.txtDBServerPassword.Name = "txtDBServerPassword";
            this.txtDBServerPassword.Size = new System.Drawing.Size(138, 24);
            this.txtDBServerPassword.TabIndex = 37;
            this.txtDBServerPassword.UseSystemPasswordChar = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(11, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 34);
            this.label1.TabIndex = 1053;
            this.label1.Text = "Database Server Hostname\r\n / IP Address";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(351, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(99, 17);
            this.label5.TabIndex = 1058;
            this.label5.Text = "Database Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(100, 90);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 17);
            this.label2.TabIndex = 1054;
            this.label2.Text = "Username";
            // 
            // cmdSave
            // 
            this.cmdSave.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdSave.FlatAppearance.BorderSize = 0;
            this.cmdSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSave.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.cmdSave.ForeColor = System.Drawing.Color.White;
            this.cmdSave.Location = new System.Drawing.Point(514, 391);
            this.cmdSave.Margin = new System.Windows.Forms.Padding(2);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(122, 28);
            this.cmdSave.TabIndex = 42;
            this.cmdSave.Text = "Save";
            this.cmdSave.UseVisualStyleBackColor = false;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdCancel.FlatAppearance.BorderSize = 0;
            this.cmdCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdCancel.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.cmdCancel.ForeColor = System.Drawing.Color.White;
            this.cmdCancel.Location = new System.Drawing.Point(15, 391);
            this.cmdCancel.Margin = new System.Windows.Forms.Padding(2);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(122, 28);
            this.cmdCancel.TabIndex = 43;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // grpAppSettings
            // 
            this.grpAppSettings.Controls.Add(this.label6);
            this.grpAppSettings.Controls.Add(this.chkRememberAppsCredentials);
            this.grpAppSettings.Controls.Add(this.txtConnectionType);
            this.grpAppSettings.Controls.Add(this.lblError5);
            this.grpAppSettings.Controls.Add(this.lblError4);
            this.grpAppSettings.Controls.Add(this.lblError3);
            this.grpAppSettings.Controls.Add(this.txtAppServerHostIPURL);
            this.grpAppSettings.Controls.Add(this.iconError1);
            this.grpAppSettings.Controls.Add(this.labelSystemHost);
            this.grpAppSettings.Controls.Add(this.labelSystemUsername);
            this.grpAppSettings.Controls.Add(this.iconSuccess1);
            this.grpAppSettings.Controls.Add(this.txtAppServerUsername);
            this.grpAppSettings.Controls.Add(this.labelSystemPassword);
            this.grpAppSettings.Controls.Add(this.txtAppServerPassword);
            this.grpAppSettings.Location = new System.Drawing.Point(16, 90);
            this.grpAppSettings.Margin = new System.Windows.Forms.Padding(2);
            this.grpAppSettings.Name = "grpAppSettings";
            this.grpAppSettings.Padding = new System.Windows.Forms.Padding(2);
            this.grpAppSettings.Size = new System.Drawing.Size(626, 118);
            this.grpAppSettings.TabIndex = 28;
            this.grpAppSettings.TabStop = false;
            this.grpAppSettings.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(353, 19);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(55, 17);
            this.label6.TabIndex = 1095;
            this.label6.Text = "Protocol";
            // 
            // chkRememberAppsCredentials
            // 
            this.chkRememberAppsCredentials.AutoSize = true;
            this.chkRememberAppsCredentials.Checked = true;
            this.chkRememberAppsCredentials.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRememberAppsCredentials.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkRememberAppsCredentials.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkRememberAppsCredentials.Location = new System.Drawing.Point(243, 94);
            this.chkRememberAppsCredentials.Name = "chkRememberAppsCredentials";
            this.chkRememberAppsCredentials.Size = new System.Drawing.Size(235, 17);
            this.chkRememberAppsCredentials.TabIndex = 31;
            this.chkRememberAppsCredentials.Text = "Remember credentials for next component(s)";
            this.chkRememberAppsCredentials.UseVisualStyleBackColor = true;
            // 
            // txtConnectionType
            // 
            this.txtConnectionType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtConnectionType.Enabled = false;
            this.txtConnectionType.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtConnectionType.Location = new System.Drawing.Point(416, 20);
            this.txtConnectionType.Margin = new System.Windows.Forms.Padding(0);
            this.txtConnectionType.Name = "txtConnectionType";
            this.txtConnectionType.Size = new System.Drawing.Size(41, 21);
            this.txtConnectionType.TabIndex = 28;
            this.txtConnectionType.TabStop = false;
            this.txtConnectionType.Text = "HTTP/S";
            this.txtConnectionType.WordWrap = false;
            // 
            // lblError5
            // 
            this.lblError5.AutoSize = true;
            this.lblError5.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError5.ForeColor = System.Drawing.Color.Red;
            this.lblError5.Location = new System.Drawing.Point(554, 68);
            this.lblError5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError5.Name = "lblError5";
            this.lblError5.Size = new System.Drawing.Size(15, 17);
            this.lblError5.TabIndex = 1089;
            this.lblError5.Text = "*";
            this.lblError5.Visible = false;
            // 
            // lblError4
            // 
            this.lblError4.AutoSize = true;
            this.lblError4.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError4.ForeColor = System.Drawing.Color.Red;
            this.lblError4.Location = new System.Drawing.Point(332, 66);
            this.lblError4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError4.Name = "lblError4";
            this.lblError4.Size = new System.Drawing.Size(15, 17);
            this.lblError4.TabIndex = 1089;
            this.lblError4.Text = "*";
            this.lblError4.Visible = false;
            // 
            // lblError3
            // 
            this.lblError3.AutoSize = true;
            this.lblError3.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError3.ForeColor = System.Drawing.Color.Red;
            this.lblError3.Location = new System.Drawing.Point(333, 19);
            this.lblError3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError3.Name = "lblError3";
            this.lblError3.Size = new System.Drawing.Size(15, 17);
            this.lblError3.TabIndex = 1089;
            this.lblError3.Text = "*";
            this.lblError3.Visible = false;
            // 
            // labelSystemHost
            // 
            this.labelSystemHost.AutoSize = true;
            this.labelSystemHost.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemHost.Location = new System.Drawing.Point(100, 17);
            this.labelSystemHost.Name = "labelSystemHost";
            this.labelSystemHost.Size = new System.Drawing.Size(66, 17);
            this.labelSystemHost.TabIndex = 1038;
            this.labelSystemHost.Text = "Hostname";
            // 
            // labelSystemUsername
            // 
            this.labelSystemUsername.AutoSize = true;
            this.labelSystemUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemUsername.Location = new System.Drawing.Point(100, 61);
            this.labelSystemUsername.Name = "labelSystemUsername";
            this.labelSystemUsername.Size = new System.Drawing.Size(66, 17);
            this.labelSystemUsername.TabIndex = 1039;
            this.labelSystemUsername.Text = "Username";
            // 
            // iconSuccess1
            // 
            this.iconSuccess1.Image = ((System.Drawing.Image)(resources.GetObject("iconSuccess1.Image")));
            this.iconSuccess1.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconSuccess1.InitialImage")));
            this.iconSuccess1.Location = new System.Drawing.Point(598, 93);
            this.iconSuccess1.Margin = new System.Windows.Forms.Padding(2);
            this.iconSuccess1.Name = "iconSuccess1";
            this.iconSuccess1.Size = new System.Drawing.Size(14, 14);
            this.iconSuccess1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconSuccess1.TabIndex = 1046;
            this.iconSuccess1.TabStop = false;
            // 
            // txtAppServerUsername
            // 
            this.txtAppServerUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppServerUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAppServerUsername.Location = new System.Drawing.Point(172, 61);
            this.txtAppServerUsername.Name = "txtAppServerUsername";
            this.txtAppServerUsername.Size = new System.Drawing.Size(157, 24);
            this.txtAppServerUsername.TabIndex = 29;
            // 
            // labelSystemPassword
            // 
            this.labelSystemPassword.AutoSize = true;
            this.labelSystemPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemPassword.Location = new System.Drawing.Point(351, 62);
            this.labelSystemPassword.Name = "labelSystemPassword";
            this.labelSystemPassword.Size = new System.Drawing.Size(61, 17);
            this.labelSystemPassword.TabIndex = 1040;
            this.labelSystemPassword.Text = "Password";
            // 
            // txtAppServerPassword
            // 
            this.txtAppServerPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppServerPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAppServerPassword.Location = new System.Drawing.Point(416, 61);
            this.txtAppServerPassword.Name = "txtAppServerPassword";
            this.txtAppServerPassword.PasswordChar = '*';
            this.txtAppServerPassword.Size = new System.Drawing.Size(136, 24);
            this.txtAppServerPassword.TabIndex = 30;
            this.txtAppServerPassword.UseSystemPasswordChar = true;
            // 
            // grpDBSettings
            // 
            this.grpDBSettings.Controls.Add(this.chkSpecifyDBCredentials);
            this.grpDBSettings.Controls.Add(this.lblError9);
            this.grpDBSettings.Controls.Add(this.chkRememberDBCredentials);
            this.grpDBSettings.Controls.Add(this.lblError8);
            this.grpDBSettings.Controls.Add(this.lblError7);
            this.grpDBSettings.Controls.Add(this.lblError6);
            this.grpDBSettings.Controls.Add(this.txtDBServerInstance);
            this.grpDBSettings.Controls.Add(this.txtDatabaseName);
            this.grpDBSettings.Controls.Add(this.txtDBServerPort);
            this.grpDBSettings.Controls.Add(this.txtDBServerHostIP);
            this.grpDBSettings.Controls.Add(this.iconError2);
            this.grpDBSettings.Controls.Add(this.iconSuccess2);
            this.grpDBSettings.Controls.Add(this.label1);
            this.grpDBSettings.Controls.Add(this.label4);
            this.grpDBSettings.Controls.Add(this.labelSystemInfoDbName);
            this.grpDBSettings.Controls.Add(this.label5);
            this.grpDBSettings.Controls.Add(this.label2);
            this.grpDBSettings.Controls.Add(this.txtDBServerPassword);
            this.grpDBSettings.Controls.Add(this.label3);
            this.grpDBSettings.Controls.Add(this.txtDBServerUsername);
            this.grpDBSettings.Location = new System.Drawing.Point(16, 209);
            this.grpDBSettings.Margin = new System.Windows.Forms.Padding(2);
            this.grpDBSettings.Name = "grpDBSettings";
            this.grpDBSettings.Padding = new System.Windows.Forms.Padding(2);
            this.grpDBSettings.Size = new System.Drawing.Size(626, 148);
            this.grpDBSettings.TabIndex = 32;
            this.grpDBSettings.TabStop = false;
            this.grpDBSettings.Visible = false;
            // 
            // chkSpecifyDBCredentials
            // 
            this.chkSpecifyDBCredentials.AutoSize = true;
            this.chkSpecifyDBCredentials.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkSpecifyDBCredentials.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSpecifyDBCredentials.Location = new System.Drawing.Point(14, 123);
            this.chkSpecifyDBCredentials.Name = "chkSpecifyDBCredentials";
            this.chkSpecifyDBCredentials.Size = new System.Drawing.Size(183, 17);
            this.chkSpecifyDBCredentials.TabIndex = 1092;
            this.chkSpecifyDBCredentials.Text = "Specify different host / credentials";
            this.chkSpecifyDBCredentials.UseVisualStyleBackColor = true;
            this.chkSpecifyDBCredentials.Visible = false;
            this.chkSpecifyDBCredentials.CheckedChanged += new System.EventHandler(this.chkSpecifyDBCredentials_CheckedChanged);
            // 
            // lblError9
            // 
            this.lblError9.AutoSize = true;
            this.lblError9.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError9.ForeColor = System.Drawing.Color.Red;
            this.lblError9.Location = new System.Drawing.Point(590, 59);
            this.lblError9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError9.Name = "lblError9";
            this.lblError9.Size = new System.Drawing.Size(15, 17);
            this.lblError9.TabIndex = 1091;
            this.lblError9.Text = "*";
            this.lblError9.Visible = false;
            // 
            // chkRememberDBCredentials
            // 
            this.chkRememberDBCredentials.AutoSize = true;
            this.chkRememberDBCredentials.Checked = true;
            this.chkRememberDBCredentials.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRememberDBCredentials.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkRememberDBCredentials.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkRememberDBCredentials.Location = new System.Drawing.Point(243, 123);
            this.chkRememberDBCredentials.Name = "chkRememberDBCredentials";
            this.chkRememberDBCredentials.Size = new System.Drawing.Size(235, 17);
            this.chkRememberDBCredentials.TabIndex = 38;
            this.chkRememberDBCredentials.Text = "Remember credentials for next component(s)";
            this.chkRememberDBCredentials.UseVisualStyleBackColor = true;
            // 
            // lblError8
            // 
            this.lblError8.AutoSize = true;
            this.lblError8.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError8.ForeColor = System.Drawing.Color.Red;
            this.lblError8.Location = new System.Drawing.Point(590, 97);
            this.lblError8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError8.Name = "lblError8";
            this.lblError8.Size = new System.Drawing.Size(15, 17);
            this.lblError8.TabIndex = 1090;
            this.lblError8.Text = "*";
            this.lblError8.Visible = false;
            // 
            // lblError7
            // 
            this.lblError7.AutoSize = true;
            this.lblError7.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError7.ForeColor = System.Drawing.Color.Red;
            this.lblError7.Location = new System.Drawing.Point(338, 97);
            this.lblError7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError7.Name = "lblError7";
            this.lblError7.Size = new System.Drawing.Size(15, 17);
            this.lblError7.TabIndex = 1089;
            this.lblError7.Text = "*";
            this.lblError7.Visible = false;
            // 
            // lblError6
            // 
            this.lblError6.AutoSize = true;
            this.lblError6.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError6.ForeColor = System.Drawing.Color.Red;
            this.lblError6.Location = new System.Drawing.Point(396, 25);
            this.lblError6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError6.Name = "lblError6";
            this.lblError6.Size = new System.Drawing.Size(15, 17);
            this.lblError6.TabIndex = 1089;
            this.lblError6.Text = "*";
            this.lblError6.Visible = false;
            // 
            // iconSuccess2
            // 
            this.iconSuccess2.Image = ((System.Drawing.Image)(resources.GetObject("iconSuccess2.Image")));
            this.iconSuccess2.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconSuccess2.InitialImage")));
            this.iconSuccess2.Location = new System.Drawing.Point(598, 128);
            this.iconSuccess2.Margin = new System.Windows.Forms.Padding(2);
            this.iconSuccess2.Name = "iconSuccess2";
            this.iconSuccess2.Size = new System.Drawing.Size(14, 14);
            this.iconSuccess2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconSuccess2.TabIndex = 1064;
            this.iconSuccess2.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(378, 91);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 17);
            this.label3.TabIndex = 1055;
            this.label3.Text = "Password";
            // 
            // txtDBServerUsername
            // 
            this.txtDBServerUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerUsername.Location = new System.Drawing.Point(172, 90);
            this.txtDBServerUsername.Name = "txtDBServerUsername";
            this.txtDBServerUsername.Size = new System.Drawing.Size(166, 24);
            this.txtDBServerUsername.TabIndex = 36;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(26, 533);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(0, 17);
            this.label9.TabIndex = 1080;
            // 
            // cmbComponentType
            // 
            this.cmbComponentType.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbComponentType.FormattingEnabled = true;
            this.cmbComponentType.Location = new System.Drawing.Point(188, 9);
            this.cmbComponentType.Name = "cmbComponentType";
            this.cmbComponentType.Size = new System.Drawing.Size(382, 25);
            this.cmbComponentType.TabIndex = 25;
            this.cmbComponentType.SelectedIndexChanged += new System.EventHandler(this.comboBoxSystemType_SelectedIndexChanged);
            // 
            // labelSystemType
            // 
            this.labelSystemType.AutoSize = true;
            this.labelSystemType.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemType.Location = new System.Drawing.Point(68, 11);
            this.labelSystemType.Name = "labelSystemType";
            this.labelSystemType.Size = new System.Drawing.Size(116, 17);
            this.labelSystemType.TabIndex = 1077;
            this.labelSystemType.Text = "Infrastructure Type";
            this.toolTip1.SetToolTip(this.labelSystemType, "Select a collaboration infrastructure component type");
            // 
            // labelSystemName
            // 
            this.labelSystemName.AutoSize = true;
            this.labelSystemName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSystemName.Location = new System.Drawing.Point(141, 42);
            this.labelSystemName.Name = "labelSystemName";
            this.labelSystemName.Size = new System.Drawing.Size(42, 17);
            this.labelSystemName.TabIndex = 1078;
            this.labelSystemName.Text = "Name";
            this.toolTip1.SetToolTip(this.labelSystemName, "Enter any name to remember this entry by");
            // 
            // txtComponentName
            // 
            this.txtComponentName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtComponentName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtComponentName.Location = new System.Drawing.Point(188, 40);
            this.txtComponentName.Name = "txtComponentName";
            this.txtComponentName.Size = new System.Drawing.Size(380, 24);
            this.txtComponentName.TabIndex = 26;
            // 
            // lblError1
            // 
            this.lblError1.AutoSize = true;
            this.lblError1.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError1.ForeColor = System.Drawing.Color.Red;
            this.lblError1.Location = new System.Drawing.Point(570, 11);
            this.lblError1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError1.Name = "lblError1";
            this.lblError1.Size = new System.Drawing.Size(15, 17);
            this.lblError1.TabIndex = 1087;
            this.lblError1.Text = "*";
            this.lblError1.Visible = false;
            // 
            // lblError2
            // 
            this.lblError2.AutoSize = true;
            this.lblError2.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError2.ForeColor = System.Drawing.Color.Red;
            this.lblError2.Location = new System.Drawing.Point(570, 44);
            this.lblError2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError2.Name = "lblError2";
            this.lblError2.Size = new System.Drawing.Size(15, 17);
            this.lblError2.TabIndex = 1088;
            this.lblError2.Text = "*";
            this.lblError2.Visible = false;
            // 
            // lblErrorMessage
            // 
            this.lblErrorMessage.AutoSize = true;
            this.lblErrorMessage.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorMessage.ForeColor = System.Drawing.Color.Red;
            this.lblErrorMessage.Location = new System.Drawing.Point(163, 398);
            this.lblErrorMessage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.Size = new System.Drawing.Size(146, 13);
            this.lblErrorMessage.TabIndex = 1089;
            this.lblErrorMessage.Text = "Please provide correct values";
            this.lblErrorMessage.Visible = false;
            // 
            // lblValidWait
            // 
            this.lblValidWait.AutoSize = true;
            this.lblValidWait.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.lblValidWait.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValidWait.ForeColor = System.Drawing.Color.White;
            this.lblValidWait.Location = new System.Drawing.Point(190, 398);
            this.lblValidWait.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblValidWait.Name = "lblValidWait";
            this.lblValidWait.Size = new System.Drawing.Size(119, 13);
            this.lblValidWait.TabIndex = 1092;
            this.lblValidWait.Text = "Validating... please wait";
            this.lblValidWait.Visible = false;
            // 
            // btnValidate
            // 
            this.btnValidate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.btnValidate.FlatAppearance.BorderSize = 0;
            this.btnValidate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnValidate.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.btnValidate.ForeColor = System.Drawing.Color.White;
            this.btnValidate.Location = new System.Drawing.Point(375, 391);
            this.btnValidate.Margin = new System.Windows.Forms.Padding(2);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(122, 28);
            this.btnValidate.TabIndex = 41;
            this.btnValidate.Text = "Validate";
            this.btnValidate.UseVisualStyleBackColor = false;
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(111, 73);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 17);
            this.label7.TabIndex = 1100;
            this.label7.Text = "Description";
            this.toolTip1.SetToolTip(this.label7, "Enter any name to remember this entry by");
            // 
            // lblNavError
            // 
            this.lblNavError.AutoSize = true;
            this.lblNavError.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNavError.ForeColor = System.Drawing.Color.Red;
            this.lblNavError.Location = new System.Drawing.Point(163, 398);
            this.lblNavError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNavError.Name = "lblNavError";
            this.lblNavError.Size = new System.Drawing.Size(135, 13);
            this.lblNavError.TabIndex = 1094;
            this.lblNavError.Text = "Please provide a hostname\r\n";
            this.lblNavError.Visible = false;
            // 
            // lblCheckingDuplicates
            // 
            this.lblCheckingDuplicates.AutoSize = true;
            this.lblCheckingDuplicates.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.lblCheckingDuplicates.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCheckingDuplicates.ForeColor = System.Drawing.Color.White;
            this.lblCheckingDuplicates.Location = new System.Drawing.Point(165, 398);
            this.lblCheckingDuplicates.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCheckingDuplicates.Name = "lblCheckingDuplicates";
            this.lblCheckingDuplicates.Size = new System.Drawing.Size(167, 13);
            this.lblCheckingDuplicates.TabIndex = 1095;
            this.lblCheckingDuplicates.Text = "Checking duplicates... please wait";
            this.lblCheckingDuplicates.Visible = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.pictureBox3.Location = new System.Drawing.Point(0, 384);
            this.pictureBox3.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(650, 42);
            this.pictureBox3.TabIndex = 1098;
            this.pictureBox3.TabStop = false;
            // 
            // txtComponentDescription
            // 
            this.txtComponentDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtComponentDescription.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtComponentDescription.Location = new System.Drawing.Point(188, 71);
            this.txtComponentDescription.Name = "txtComponentDescription";
            this.txtComponentDescription.Size = new System.Drawing.Size(380, 24);
            this.txtComponentDescription.TabIndex = 27;
            // 
            // iconProgress
            // 
            this.iconProgress.Image = ((System.Drawing.Image)(resources.GetObject("iconProgress.Image")));
            this.iconProgress.Location = new System.Drawing.Point(342, 395);
            this.iconProgress.Name = "iconProgress";
            this.iconProgress.Size = new System.Drawing.Size(16, 16);
            this.iconProgress.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.iconProgress.TabIndex = 1101;
            this.iconProgress.TabStop = false;
            this.iconProgress.Visible = false;
            // 
            // txtAppServerHostIPURL
            // 
            this.txtAppServerHostIPURL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppServerHostIPURL.Cue = "";
            this.txtAppServerHostIPURL.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.txtAppServerHostIPURL.Location = new System.Drawing.Point(172, 17);
            this.txtAppServerHostIPURL.Margin = new System.Windows.Forms.Padding(2);
            this.txtAppServerHostIPURL.Name = "txtAppServerHostIPURL";
            this.txtAppServerHostIPURL.Size = new System.Drawing.Size(157, 24);
            this.txtAppServerHostIPURL.TabIndex = 28;
            // 
            // txtDBServerInstance
            // 
            this.txtDBServerInstance.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerInstance.Cue = "leave blank if default";
            this.txtDBServerInstance.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerInstance.Location = new System.Drawing.Point(172, 54);
            this.txtDBServerInstance.Margin = new System.Windows.Forms.Padding(2);
            this.txtDBServerInstance.Name = "txtDBServerInstance";
            this.txtDBServerInstance.Size = new System.Drawing.Size(166, 24);
            this.txtDBServerInstance.TabIndex = 34;
            // 
            // txtDatabaseName
            // 
            this.txtDatabaseName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDatabaseName.Cue = "leave blank if default";
            this.txtDatabaseName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDatabaseName.Location = new System.Drawing.Point(452, 54);
            this.txtDatabaseName.Margin = new System.Windows.Forms.Padding(2);
            this.txtDatabaseName.Name = "txtDatabaseName";
            this.txtDatabaseName.Size = new System.Drawing.Size(138, 24);
            this.txtDatabaseName.TabIndex = 35;
            // 
            // txtDBServerPort
            // 
            this.txtDBServerPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerPort.Cue = "leave blank if default";
            this.txtDBServerPort.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerPort.Location = new System.Drawing.Point(452, 17);
            this.txtDBServerPort.Margin = new System.Windows.Forms.Padding(2);
            this.txtDBServerPort.Name = "txtDBServerPort";
            this.txtDBServerPort.Size = new System.Drawing.Size(138, 24);
            this.txtDBServerPort.TabIndex = 33;
            // 
            // txtDBServerHostIP
            // 
            this.txtDBServerHostIP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServerHostIP.Cue = "e.g. entdb.example -or- 10.10.10.112";
            this.txtDBServerHostIP.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBServerHostIP.Location = new System.Drawing.Point(172, 17);
            this.txtDBServerHostIP.Margin = new System.Windows.Forms.Padding(2);
            this.txtDBServerHostIP.Name = "txtDBServerHostIP";
            this.txtDBServerHostIP.Size = new System.Drawing.Size(224, 24);
            this.txtDBServerHostIP.TabIndex = 32;
            // 
            // chkTmsEndpointSync
            // 
            this.chkTmsEndpointSync.AutoSize = true;
            this.chkTmsEndpointSync.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkTmsEndpointSync.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.chkTmsEndpointSync.Location = new System.Drawing.Point(138, 18);
            this.chkTmsEndpointSync.Name = "chkTmsEndpointSync";
            this.chkTmsEndpointSync.Size = new System.Drawing.Size(309, 21);
            this.chkTmsEndpointSync.TabIndex = 39;
            this.chkTmsEndpointSync.Text = "Perform periodic synchronization of TMS Endpoints";
            this.chkTmsEndpointSync.UseVisualStyleBackColor = true;
            this.chkTmsEndpointSync.CheckedChanged += new System.EventHandler(this.chkTmsEndpointSync_CheckedChanged);
            // 
            // cmdSyncNow
            // 
            this.cmdSyncNow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdSyncNow.FlatAppearance.BorderSize = 0;
            this.cmdSyncNow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSyncNow.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.cmdSyncNow.ForeColor = System.Drawing.Color.White;
            this.cmdSyncNow.Location = new System.Drawing.Point(495, 13);
            this.cmdSyncNow.Margin = new System.Windows.Forms.Padding(2);
            this.cmdSyncNow.Name = "cmdSyncNow";
            this.cmdSyncNow.Size = new System.Drawing.Size(122, 28);
            this.cmdSyncNow.TabIndex = 40;
            this.cmdSyncNow.Text = "Sync Now";
            this.cmdSyncNow.UseVisualStyleBackColor = false;
            this.cmdSyncNow.Click += new System.EventHandler(this.cmdSyncNow_Click);
            // 
            // grpTMSSyncOptions
            // 
            this.grpTMSSyncOptions.Controls.Add(this.cmdSyncNow);
            this.grpTMSSyncOptions.Controls.Add(this.chkTmsEndpointSync);
            this.grpTMSSyncOptions.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.grpTMSSyncOptions.Location = new System.Drawing.Point(16, 339);
            this.grpTMSSyncOptions.Name = "grpTMSSyncOptions";
            this.grpTMSSyncOptions.Size = new System.Drawing.Size(622, 48);
            this.grpTMSSyncOptions.TabIndex = 39;
            this.grpTMSSyncOptions.TabStop = false;
            this.grpTMSSyncOptions.Text = "Additional Options";
            this.grpTMSSyncOptions.Visible = false;
            // 
            // cmbAcanoServerTypes
            // 
            this.cmbAcanoServerTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAcanoServerTypes.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbAcanoServerTypes.FormattingEnabled = true;
            this.cmbAcanoServerTypes.Items.AddRange(new object[] {
            "X2",
            "X3",
            "VM"});
            this.cmbAcanoServerTypes.Location = new System.Drawing.Point(82, 29);
            this.cmbAcanoServerTypes.MaxDropDownItems = 3;
            this.cmbAcanoServerTypes.Name = "cmbAcanoServerTypes";
            this.cmbAcanoServerTypes.Size = new System.Drawing.Size(47, 25);
            this.cmbAcanoServerTypes.TabIndex = 34;
            this.cmbAcanoServerTypes.SelectedIndexChanged += new System.EventHandler(this.cmbAcanoServerTypes_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(7, 31);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(73, 17);
            this.label8.TabIndex = 1049;
            this.label8.Text = "Server Type";
            // 
            // txtAcanoMediaTokenLimit
            // 
            this.txtAcanoMediaTokenLimit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAcanoMediaTokenLimit.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAcanoMediaTokenLimit.Location = new System.Drawing.Point(570, 29);
            this.txtAcanoMediaTokenLimit.Name = "txtAcanoMediaTokenLimit";
            this.txtAcanoMediaTokenLimit.ReadOnly = true;
            this.txtAcanoMediaTokenLimit.Size = new System.Drawing.Size(47, 24);
            this.txtAcanoMediaTokenLimit.TabIndex = 1050;
            this.txtAcanoMediaTokenLimit.TabStop = false;
            this.txtAcanoMediaTokenLimit.Text = "3000";
            this.txtAcanoMediaTokenLimit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblAcanoMax720pCalls
            // 
            this.lblAcanoMax720pCalls.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAcanoMax720pCalls.Location = new System.Drawing.Point(281, 15);
            this.lblAcanoMax720pCalls.Name = "lblAcanoMax720pCalls";
            this.lblAcanoMax720pCalls.Size = new System.Drawing.Size(103, 45);
            this.lblAcanoMax720pCalls.TabIndex = 1051;
            this.lblAcanoMax720pCalls.Text = "Max concurrent 720p HD calls";
            this.lblAcanoMax720pCalls.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblError10
            // 
            this.lblError10.AutoSize = true;
            this.lblError10.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError10.ForeColor = System.Drawing.Color.Red;
            this.lblError10.Location = new System.Drawing.Point(132, 31);
            this.lblError10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError10.Name = "lblError10";
            this.lblError10.Size = new System.Drawing.Size(15, 17);
            this.lblError10.TabIndex = 1089;
            this.lblError10.Text = "*";
            this.lblError10.Visible = false;
            // 
            // lblError11
            // 
            this.lblError11.AutoSize = true;
            this.lblError11.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError11.ForeColor = System.Drawing.Color.Red;
            this.lblError11.Location = new System.Drawing.Point(427, 31);
            this.lblError11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblError11.Name = "lblError11";
            this.lblError11.Size = new System.Drawing.Size(15, 17);
            this.lblError11.TabIndex = 1090;
            this.lblError11.Text = "*";
            this.lblError11.Visible = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(456, 31);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(107, 17);
            this.label11.TabIndex = 1091;
            this.label11.Text = "Media token limit";
            // 
            // txtAcanoMax720pCalls
            // 
            this.txtAcanoMax720pCalls.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAcanoMax720pCalls.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAcanoMax720pCalls.Location = new System.Drawing.Point(389, 30);
            this.txtAcanoMax720pCalls.Name = "txtAcanoMax720pCalls";
            this.txtAcanoMax720pCalls.Size = new System.Drawing.Size(37, 24);
            this.txtAcanoMax720pCalls.TabIndex = 35;
            this.txtAcanoMax720pCalls.Text = "250";
            this.txtAcanoMax720pCalls.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtAcanoMax720pCalls.TextChanged += new System.EventHandler(this.txtAcanoMax720pCalls_TextChanged);
            // 
            // chkAcanoIsEdgeOnly
            // 
            this.chkAcanoIsEdgeOnly.AutoSize = true;
            this.chkAcanoIsEdgeOnly.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkAcanoIsEdgeOnly.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.chkAcanoIsEdgeOnly.Location = new System.Drawing.Point(187, 29);
            this.chkAcanoIsEdgeOnly.Name = "chkAcanoIsEdgeOnly";
            this.chkAcanoIsEdgeOnly.Size = new System.Drawing.Size(80, 21);
            this.chkAcanoIsEdgeOnly.TabIndex = 1092;
            this.chkAcanoIsEdgeOnly.Text = "Edge Only";
            this.chkAcanoIsEdgeOnly.UseVisualStyleBackColor = true;
            this.chkAcanoIsEdgeOnly.CheckedChanged += new System.EventHandler(this.chkAcanoIsEdgeOnly_CheckedChanged);
            // 
            // grpAcanoCapacity
            // 
            this.grpAcanoCapacity.Controls.Add(this.chkAcanoIsEdgeOnly);
            this.grpAcanoCapacity.Controls.Add(this.txtAcanoMax720pCalls);
            this.grpAcanoCapacity.Controls.Add(this.label11);
            this.grpAcanoCapacity.Controls.Add(this.lblError11);
            this.grpAcanoCapacity.Controls.Add(this.lblError10);
            this.grpAcanoCapacity.Controls.Add(this.lblAcanoMax720pCalls);
            this.grpAcanoCapacity.Controls.Add(this.txtAcanoMediaTokenLimit);
            this.grpAcanoCapacity.Controls.Add(this.label8);
            this.grpAcanoCapacity.Controls.Add(this.cmbAcanoServerTypes);
            this.grpAcanoCapacity.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.grpAcanoCapacity.Location = new System.Drawing.Point(16, 209);
            this.grpAcanoCapacity.Margin = new System.Windows.Forms.Padding(2);
            this.grpAcanoCapacity.Name = "grpAcanoCapacity";
            this.grpAcanoCapacity.Padding = new System.Windows.Forms.Padding(2);
            this.grpAcanoCapacity.Size = new System.Drawing.Size(626, 68);
            this.grpAcanoCapacity.TabIndex = 34;
            this.grpAcanoCapacity.TabStop = false;
            this.grpAcanoCapacity.Text = "Acano Capacity";
            this.grpAcanoCapacity.Visible = false;
            // 
            // chkCDRForwardURL
            // 
            this.chkCDRForwardURL.AutoSize = true;
            this.chkCDRForwardURL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkCDRForwardURL.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.chkCDRForwardURL.Location = new System.Drawing.Point(16, 67);
            this.chkCDRForwardURL.Name = "chkCDRForwardURL";
            this.chkCDRForwardURL.Size = new System.Drawing.Size(139, 21);
            this.chkCDRForwardURL.TabIndex = 38;
            this.chkCDRForwardURL.Text = "Forward CDR to URL";
            this.chkCDRForwardURL.UseVisualStyleBackColor = true;
            this.chkCDRForwardURL.CheckedChanged += new System.EventHandler(this.chkCDRForwardURL_CheckedChanged);
            // 
            // cmdCopyToClipboard
            // 
            this.cmdCopyToClipboard.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdCopyToClipboard.FlatAppearance.BorderSize = 0;
            this.cmdCopyToClipboard.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdCopyToClipboard.Font = new System.Drawing.Font("Calibri", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdCopyToClipboard.ForeColor = System.Drawing.Color.White;
            this.cmdCopyToClipboard.Location = new System.Drawing.Point(492, 29);
            this.cmdCopyToClipboard.Margin = new System.Windows.Forms.Padding(2);
            this.cmdCopyToClipboard.Name = "cmdCopyToClipboard";
            this.cmdCopyToClipboard.Size = new System.Drawing.Size(105, 21);
            this.cmdCopyToClipboard.TabIndex = 37;
            this.cmdCopyToClipboard.Text = "Copy to Clipboard";
            this.cmdCopyToClipboard.UseVisualStyleBackColor = false;
            this.cmdCopyToClipboard.Click += new System.EventHandler(this.cmdCopyToClipboard_Click);
            // 
            // txtAcanoURL
            // 
            this.txtAcanoURL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAcanoURL.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAcanoURL.Location = new System.Drawing.Point(16, 29);
            this.txtAcanoURL.Name = "txtAcanoURL";
            this.txtAcanoURL.ReadOnly = true;
            this.txtAcanoURL.Size = new System.Drawing.Size(467, 24);
            this.txtAcanoURL.TabIndex = 36;
            // 
            // lblAcanoURL
            // 
            this.lblAcanoURL.AutoSize = true;
            this.lblAcanoURL.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAcanoURL.Location = new System.Drawing.Point(13, 11);
            this.lblAcanoURL.Name = "lblAcanoURL";
            this.lblAcanoURL.Size = new System.Drawing.Size(307, 17);
            this.lblAcanoURL.TabIndex = 1041;
            this.lblAcanoURL.Text = "Please paste the following URL in Acano Admin Portal";
            // 
            // txtCDRForwardURL
            // 
            this.txtCDRForwardURL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtCDRForwardURL.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCDRForwardURL.Location = new System.Drawing.Point(174, 67);
            this.txtCDRForwardURL.Name = "txtCDRForwardURL";
            this.txtCDRForwardURL.Size = new System.Drawing.Size(409, 24);
            this.txtCDRForwardURL.TabIndex = 39;
            this.txtCDRForwardURL.Visible = false;
            // 
            // grpAcanoOptions
            // 
            this.grpAcanoOptions.Controls.Add(this.txtCDRForwardURL);
            this.grpAcanoOptions.Controls.Add(this.lblAcanoURL);
            this.grpAcanoOptions.Controls.Add(this.txtAcanoURL);
            this.grpAcanoOptions.Controls.Add(this.cmdCopyToClipboard);
            this.grpAcanoOptions.Controls.Add(this.chkCDRForwardURL);
            this.grpAcanoOptions.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.grpAcanoOptions.Location = new System.Drawing.Point(14, 277);
            this.grpAcanoOptions.Name = "grpAcanoOptions";
            this.grpAcanoOptions.Size = new System.Drawing.Size(622, 97);
            this.grpAcanoOptions.TabIndex = 36;
            this.grpAcanoOptions.TabStop = false;
            this.grpAcanoOptions.Visible = false;
            // 
            // iconError1
            // 
            this.iconError1.Image = ((System.Drawing.Image)(resources.GetObject("iconError1.Image")));
            this.iconError1.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconError1.InitialImage")));
            this.iconError1.Location = new System.Drawing.Point(598, 93);
            this.iconError1.Margin = new System.Windows.Forms.Padding(2);
            this.iconError1.Name = "iconError1";
            this.iconError1.Size = new System.Drawing.Size(14, 14);
            this.iconError1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconError1.TabIndex = 1063;
            this.iconError1.TabStop = false;
            // 
            // StepComponent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.grpAcanoCapacity);
            this.Controls.Add(this.grpAcanoOptions);
            this.Controls.Add(this.iconProgress);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtComponentDescription);
            this.Controls.Add(this.btnValidate);
            this.Controls.Add(this.grpTMSSyncOptions);
            this.Controls.Add(this.lblErrorMessage);
            this.Controls.Add(this.lblError2);
            this.Controls.Add(this.lblError1);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.grpAppSettings);
            this.Controls.Add(this.grpDBSettings);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.cmbComponentType);
            this.Controls.Add(this.labelSystemType);
            this.Controls.Add(this.labelSystemName);
            this.Controls.Add(this.txtComponentName);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.lblCheckingDuplicates);
            this.Controls.Add(this.lblNavError);
            this.Controls.Add(this.lblValidWait);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "StepComponent";
            this.Size = new System.Drawing.Size(650, 426);
            ((System.ComponentModel.ISupportInitialize)(this.iconError2)).EndInit();
            this.grpAppSettings.ResumeLayout(false);
            this.grpAppSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess1)).EndInit();
            this.grpDBSettings.ResumeLayout(false);
            this.grpDBSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress)).EndInit();
            this.grpTMSSyncOptions.ResumeLayout(false);
            this.grpTMSSyncOptions.PerformLayout();
            this.grpAcanoCapacity.ResumeLayout(false);
            this.grpAcanoCapacity.PerformLayout();
            this.grpAcanoOptions.ResumeLayout(false);
            this.grpAcanoOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconError1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox iconError2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelSystemInfoDbName;
        private System.Windows.Forms.TextBox txtDBServerPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button cmdSave;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.GroupBox grpAppSettings;
        private System.Windows.Forms.Label labelSystemHost;
        private System.Windows.Forms.Label labelSystemUsername;
        private System.Windows.Forms.PictureBox iconSuccess1;
        private System.Windows.Forms.TextBox txtAppServerUsername;
        private System.Windows.Forms.Label labelSystemPassword;
        private System.Windows.Forms.TextBox txtAppServerPassword;
        private System.Windows.Forms.GroupBox grpDBSettings;
        private System.Windows.Forms.PictureBox iconSuccess2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtDBServerUsername;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cmbComponentType;
        private System.Windows.Forms.Label labelSystemType;
        private System.Windows.Forms.Label labelSystemName;
        private System.Windows.Forms.TextBox txtComponentName;
        private Sellano.vAnalytics.Config.CueTextBox txtAppServerHostIPURL;
        private Sellano.vAnalytics.Config.CueTextBox txtDatabaseName;
        private Sellano.vAnalytics.Config.CueTextBox txtDBServerPort;
        private Sellano.vAnalytics.Config.CueTextBox txtDBServerHostIP;
        private Sellano.vAnalytics.Config.CueTextBox txtDBServerInstance;
        private System.Windows.Forms.Label lblError5;
        private System.Windows.Forms.Label lblError4;
        private System.Windows.Forms.Label lblError3;
        private System.Windows.Forms.Label lblError8;
        private System.Windows.Forms.Label lblError7;
        private System.Windows.Forms.Label lblError6;
        private System.Windows.Forms.Label lblError1;
        private System.Windows.Forms.Label lblError2;
        private System.Windows.Forms.Label lblErrorMessage;
        private System.Windows.Forms.TextBox txtConnectionType;
        private System.Windows.Forms.CheckBox chkRememberAppsCredentials;
        private System.Windows.Forms.CheckBox chkRememberDBCredentials;
        private System.Windows.Forms.Label lblValidWait;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblNavError;
        private System.Windows.Forms.Label lblCheckingDuplicates;
        private System.Windows.Forms.Label lblError9;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.CheckBox chkSpecifyDBCredentials;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtComponentDescription;
        private System.Windows.Forms.PictureBox iconProgress;
        private System.Windows.Forms.CheckBox chkTmsEndpointSync;
        private System.Windows.Forms.Button cmdSyncNow;
        private System.Windows.Forms.GroupBox grpTMSSyncOptions;
        private System.Windows.Forms.ComboBox cmbAcanoServerTypes;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtAcanoMediaTokenLimit;
        private System.Windows.Forms.Label lblAcanoMax720pCalls;
        private System.Windows.Forms.Label lblError10;
        private System.Windows.Forms.Label lblError11;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtAcanoMax720pCalls;
        private System.Windows.Forms.CheckBox chkAcanoIsEdgeOnly;
        private System.Windows.Forms.GroupBox grpAcanoCapacity;
        private System.Windows.Forms.CheckBox chkCDRForwardURL;
        private System.Windows.Forms.Button cmdCopyToClipboard;
        private System.Windows.Forms.TextBox txtAcanoURL;
        private System.Windows.Forms.Label lblAcanoURL;
        private System.Windows.Forms.TextBox txtCDRForwardURL;
        private System.Windows.Forms.GroupBox grpAcanoOptions;
        private System.Windows.Forms.PictureBox iconError1;
    }
}

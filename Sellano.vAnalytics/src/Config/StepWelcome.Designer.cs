namespace Sellano.vAnalytics.Config
{
    partial class StepWelcome
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button cmdProceed;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lblItem3;
        private System.Windows.Forms.Label lblItem2;
        private System.Windows.Forms.Label lblItem1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip1;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepWelcome));
            this.cmdProceed = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.lblItem3 = new System.Windows.Forms.Label();
            this.lblItem2 = new System.Windows.Forms.Label();
            this.lblItem1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblItem1HelpText = new System.Windows.Forms.Label();
            this.lblItem2HelpText = new System.Windows.Forms.Label();
            this.lblItem3HelpText = new System.Windows.Forms.Label();
            this.imgItem1HelpIcon = new System.Windows.Forms.PictureBox();
            this.imgItem2HelpIcon = new System.Windows.Forms.PictureBox();
            this.imgItem3HelpIcon = new System.Windows.Forms.PictureBox();
            this.imgItem1CloseIcon = new System.Windows.Forms.PictureBox();
            this.imgItem3CloseIcon = new System.Windows.Forms.PictureBox();
            this.imgItem2CloseIcon = new System.Windows.Forms.PictureBox();
            this.lnkDepGuide1 = new System.Windows.Forms.LinkLabel();
            this.pnlHelpText1 = new System.Windows.Forms.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.pnlHelpText2 = new System.Windows.Forms.Panel();
            this.lnkDepGuide2 = new System.Windows.Forms.LinkLabel();
            this.pnlHelpText3 = new System.Windows.Forms.Panel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem1HelpIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem2HelpIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem3HelpIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem1CloseIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem3CloseIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem2CloseIcon)).BeginInit();
            this.pnlHelpText1.SuspendLayout();
            this.pnlHelpText2.SuspendLayout();
            this.pnlHelpText3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdProceed
            // 
            this.cmdProceed.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdProceed.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.cmdProceed.FlatAppearance.BorderSize = 0;
            this.cmdProceed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdProceed.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdProceed.ForeColor = System.Drawing.Color.White;
            this.cmdProceed.Location = new System.Drawing.Point(514, 391);
            this.cmdProceed.Margin = new System.Windows.Forms.Padding(0);
            this.cmdProceed.Name = "cmdProceed";
            this.cmdProceed.Size = new System.Drawing.Size(122, 28);
            this.cmdProceed.TabIndex = 47;
            this.cmdProceed.Text = "Proceed >";
            this.cmdProceed.UseVisualStyleBackColor = false;
            this.cmdProceed.Click += new System.EventHandler(this.cmdProceed_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(51, 75);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(520, 38);
            this.label8.TabIndex = 35;
            this.label8.Text = "This wizard will guide you through adding connectors to collect data from your \r\nv" +
    "ideo/UC infrastructure.";
            // 
            // lblItem3
            // 
            this.lblItem3.AutoSize = true;
            this.lblItem3.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItem3.Location = new System.Drawing.Point(76, 323);
            this.lblItem3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblItem3.Name = "lblItem3";
            this.lblItem3.Size = new System.Drawing.Size(279, 19);
            this.lblItem3.TabIndex = 32;
            this.lblItem3.Text = "3. Requirements for Network Connectivity";
            // 
            // lblItem2
            // 
            this.lblItem2.AutoSize = true;
            this.lblItem2.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItem2.Location = new System.Drawing.Point(76, 247);
            this.lblItem2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblItem2.Name = "lblItem2";
            this.lblItem2.Size = new System.Drawing.Size(393, 19);
            this.lblItem2.TabIndex = 30;
            this.lblItem2.Text = "2. Service Accounts Configured on your Video Infrastructure";
            // 
            // lblItem1
            // 
            this.lblItem1.AutoSize = true;
            this.lblItem1.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItem1.Location = new System.Drawing.Point(76, 173);
            this.lblItem1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblItem1.Name = "lblItem1";
            this.lblItem1.Size = new System.Drawing.Size(333, 19);
            this.lblItem1.TabIndex = 27;
            this.lblItem1.Text = "1. Credentials for the vAnalytics™ Service Account";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(51, 136);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(415, 19);
            this.label2.TabIndex = 25;
            this.label2.Text = "Please have the following information handy before you begin:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(51, 36);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(506, 19);
            this.label1.TabIndex = 24;
            this.label1.Text = "Welcome to the Sellano vAnalytics™ Data Collector Configuration Wizard";
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 0;
            this.toolTip1.ReshowDelay = 0;
            // 
            // lblItem1HelpText
            // 
            this.lblItem1HelpText.AutoSize = true;
            this.lblItem1HelpText.Font = new System.Drawing.Font("Calibri", 10.11236F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItem1HelpText.ForeColor = System.Drawing.Color.Gray;
            this.lblItem1HelpText.Location = new System.Drawing.Point(5, 5);
            this.lblItem1HelpText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblItem1HelpText.Name = "lblItem1HelpText";
            this.lblItem1HelpText.Size = new System.Drawing.Size(445, 34);
            this.lblItem1HelpText.TabIndex = 48;
            this.lblItem1HelpText.Text = "The vAnalytics™ Service Account is used to authenticate with the Applications \r\n  " +
    "                                      . For more information, please refer to";
            // 
            // lblItem2HelpText
            // 
            this.lblItem2HelpText.AutoSize = true;
            this.lblItem2HelpText.Font = new System.Drawing.Font("Calibri", 10.11236F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItem2HelpText.ForeColor = System.Drawing.Color.Gray;
            this.lblItem2HelpText.Location = new System.Drawing.Point(5, 5);
            this.lblItem2HelpText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblItem2HelpText.Name = "lblItem2HelpText";
            this.lblItem2HelpText.Size = new System.Drawing.Size(509, 51);
            this.lblItem2HelpText.TabIndex = 49;
            this.lblItem2HelpText.Text = "vAnalytics™ requires communication with your video/UC Infrastructure.  You must c" +
    "reate \r\nservice accounts on each device to successfully collect data. For more i" +
    "nformation, \r\nrefer to";
            // 
            // lblItem3HelpText
            // 
            this.lblItem3HelpText.AutoSize = true;
            this.lblItem3HelpText.Font = new System.Drawing.Font("Calibri", 10.11236F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItem3HelpText.ForeColor = System.Drawing.Color.Gray;
            this.lblItem3HelpText.Location = new System.Drawing.Point(5, 5);
            this.lblItem3HelpText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblItem3HelpText.Name = "lblItem3HelpText";
            this.lblItem3HelpText.Size = new System.Drawing.Size(476, 34);
            this.lblItem3HelpText.TabIndex = 50;
            this.lblItem3HelpText.Text = "Depending on your network, you may have to configure firewall, proxy, and/or web" +
    " \r\nsecurity rules to connect to the Sellano Cloud and your Video Devices.";
            // 
            // imgItem1HelpIcon
            // 
            this.imgItem1HelpIcon.Image = ((System.Drawing.Image)(resources.GetObject("imgItem1HelpIcon.Image")));
            this.imgItem1HelpIcon.Location = new System.Drawing.Point(392, 177);
            this.imgItem1HelpIcon.Margin = new System.Windows.Forms.Padding(2);
            this.imgItem1HelpIcon.Name = "imgItem1HelpIcon";
            this.imgItem1HelpIcon.Size = new System.Drawing.Size(10, 10);
            this.imgItem1HelpIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgItem1HelpIcon.TabIndex = 51;
            this.imgItem1HelpIcon.TabStop = false;
            this.imgItem1HelpIcon.Click += new System.EventHandler(this.imgItem1HelpIcon_Click);
            // 
            // imgItem2HelpIcon
            // 
            this.imgItem2HelpIcon.Image = ((System.Drawing.Image)(resources.GetObject("imgItem2HelpIcon.Image")));
            this.imgItem2HelpIcon.Location = new System.Drawing.Point(453, 251);
            this.imgItem2HelpIcon.Margin = new System.Windows.Forms.Padding(2);
            this.imgItem2HelpIcon.Name = "imgItem2HelpIcon";
            this.imgItem2HelpIcon.Size = new System.Drawing.Size(10, 10);
            this.imgItem2HelpIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgItem2HelpIcon.TabIndex = 52;
            this.imgItem2HelpIcon.TabStop = false;
            this.imgItem2HelpIcon.Click += new System.EventHandler(this.imgItem2HelpIcon_Click);
            // 
            // imgItem3HelpIcon
            // 
            this.imgItem3HelpIcon.Image = ((System.Drawing.Image)(resources.GetObject("imgItem3HelpIcon.Image")));
            this.imgItem3HelpIcon.Location = new System.Drawing.Point(345, 328);
            this.imgItem3HelpIcon.Margin = new System.Windows.Forms.Padding(2);
            this.imgItem3HelpIcon.Name = "imgItem3HelpIcon";
            this.imgItem3HelpIcon.Size = new System.Drawing.Size(10, 10);
            this.imgItem3HelpIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgItem3HelpIcon.TabIndex = 53;
            this.imgItem3HelpIcon.TabStop = false;
            this.imgItem3HelpIcon.Click += new System.EventHandler(this.imgItem3HelpIcon_Click);
            // 
            // imgItem1CloseIcon
            // 
            this.imgItem1CloseIcon.Image = ((System.Drawing.Image)(resources.GetObject("imgItem1CloseIcon.Image")));
            this.imgItem1CloseIcon.Location = new System.Drawing.Point(527, 2);
            this.imgItem1CloseIcon.Margin = new System.Windows.Forms.Padding(2);
            this.imgItem1CloseIcon.Name = "imgItem1CloseIcon";
            this.imgItem1CloseIcon.Size = new System.Drawing.Size(10, 10);
            this.imgItem1CloseIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgItem1CloseIcon.TabIndex = 54;
            this.imgItem1CloseIcon.TabStop = false;
            this.imgItem1CloseIcon.Click += new System.EventHandler(this.imgItem1CloseIcon_Click);
            // 
            // imgItem3CloseIcon
            // 
            this.imgItem3CloseIcon.Image = ((System.Drawing.Image)(resources.GetObject("imgItem3CloseIcon.Image")));
            this.imgItem3CloseIcon.Location = new System.Drawing.Point(527, 2);
            this.imgItem3CloseIcon.Margin = new System.Windows.Forms.Padding(2);
            this.imgItem3CloseIcon.Name = "imgItem3CloseIcon";
            this.imgItem3CloseIcon.Size = new System.Drawing.Size(10, 10);
            this.imgItem3CloseIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgItem3CloseIcon.TabIndex = 55;
            this.imgItem3CloseIcon.TabStop = false;
            this.imgItem3CloseIcon.Click += new System.EventHandler(this.imgItem3CloseIcon_Click);
            // 
            // imgItem2CloseIcon
            // 
            this.imgItem2CloseIcon.Image = ((System.Drawing.Image)(resources.GetObject("imgItem2CloseIcon.Image")));
            this.imgItem2CloseIcon.Location = new System.Drawing.Point(527, 2);
            this.imgItem2CloseIcon.Margin = new System.Windows.Forms.Padding(2);
            this.imgItem2CloseIcon.Name = "imgItem2CloseIcon";
            this.imgItem2CloseIcon.Size = new System.Drawing.Size(10, 10);
            this.imgItem2CloseIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgItem2CloseIcon.TabIndex = 56;
            this.imgItem2CloseIcon.TabStop = false;
            this.imgItem2CloseIcon.Click += new System.EventHandler(this.imgItem2CloseIcon_Click);
            // 
            // lnkDepGuide1
            // 
            this.lnkDepGuide1.AutoSize = true;
            this.lnkDepGuide1.Font = new System.Drawing.Font("Calibri", 10.11236F);
            this.lnkDepGuide1.Location = new System.Drawing.Point(348, 22);
            this.lnkDepGuide1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lnkDepGuide1.Name = "lnkDepGuide1";
            this.lnkDepGuide1.Size = new System.Drawing.Size(178, 17);
            this.lnkDepGuide1.TabIndex = 57;
            this.lnkDepGuide1.TabStop = true;
            this.lnkDepGuide1.Text = "vAnalytics™ deployment guide";
            this.lnkDepGuide1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkDepGuide1_LinkClicked);
            // 
            // pnlHelpText1
            // 
            this.pnlHelpText1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlHelpText1.Controls.Add(this.linkLabel1);
            this.pnlHelpText1.Controls.Add(this.lnkDepGuide1);
            this.pnlHelpText1.Controls.Add(this.lblItem1HelpText);
            this.pnlHelpText1.Controls.Add(this.imgItem1CloseIcon);
            this.pnlHelpText1.Location = new System.Drawing.Point(100, 190);
            this.pnlHelpText1.Margin = new System.Windows.Forms.Padding(2);
            this.pnlHelpText1.Name = "pnlHelpText1";
            this.pnlHelpText1.Size = new System.Drawing.Size(542, 47);
            this.pnlHelpText1.TabIndex = 58;
            this.pnlHelpText1.Visible = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Calibri", 10.11236F);
            this.linkLabel1.Location = new System.Drawing.Point(6, 22);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(122, 17);
            this.linkLabel1.TabIndex = 58;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Management Portal";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // pnlHelpText2
            // 
            this.pnlHelpText2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlHelpText2.Controls.Add(this.lnkDepGuide2);
            this.pnlHelpText2.Controls.Add(this.lblItem2HelpText);
            this.pnlHelpText2.Controls.Add(this.imgItem2CloseIcon);
            this.pnlHelpText2.Location = new System.Drawing.Point(101, 268);
            this.pnlHelpText2.Margin = new System.Windows.Forms.Padding(2);
            this.pnlHelpText2.Name = "pnlHelpText2";
            this.pnlHelpText2.Size = new System.Drawing.Size(541, 62);
            this.pnlHelpText2.TabIndex = 59;
            this.pnlHelpText2.Visible = false;
            // 
            // lnkDepGuide2
            // 
            this.lnkDepGuide2.AutoSize = true;
            this.lnkDepGuide2.Font = new System.Drawing.Font("Calibri", 10.11236F);
            this.lnkDepGuide2.Location = new System.Drawing.Point(55, 39);
            this.lnkDepGuide2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lnkDepGuide2.Name = "lnkDepGuide2";
            this.lnkDepGuide2.Size = new System.Drawing.Size(178, 17);
            this.lnkDepGuide2.TabIndex = 58;
            this.lnkDepGuide2.TabStop = true;
            this.lnkDepGuide2.Text = "vAnalytics™ deployment guide";
            this.lnkDepGuide2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkDepGuide2_LinkClicked);
            // 
            // pnlHelpText3
            // 
            this.pnlHelpText3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlHelpText3.Controls.Add(this.lblItem3HelpText);
            this.pnlHelpText3.Controls.Add(this.imgItem3CloseIcon);
            this.pnlHelpText3.Location = new System.Drawing.Point(101, 334);
            this.pnlHelpText3.Margin = new System.Windows.Forms.Padding(2);
            this.pnlHelpText3.Name = "pnlHelpText3";
            this.pnlHelpText3.Size = new System.Drawing.Size(540, 45);
            this.pnlHelpText3.TabIndex = 60;
            this.pnlHelpText3.Visible = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.pictureBox3.Location = new System.Drawing.Point(0, 384);
            this.pictureBox3.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(650, 42);
            this.pictureBox3.TabIndex = 61;
            this.pictureBox3.TabStop = false;
            // 
            // StepWelcome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlHelpText3);
            this.Controls.Add(this.pnlHelpText2);
            this.Controls.Add(this.pnlHelpText1);
            this.Controls.Add(this.imgItem3HelpIcon);
            this.Controls.Add(this.imgItem2HelpIcon);
            this.Controls.Add(this.imgItem1HelpIcon);
            this.Controls.Add(this.cmdProceed);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.lblItem3);
            this.Controls.Add(this.lblItem2);
            this.Controls.Add(this.lblItem1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox3);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "StepWelcome";
            this.Size = new System.Drawing.Size(650, 426);
            ((System.ComponentModel.ISupportInitialize)(this.imgItem1HelpIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem2HelpIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem3HelpIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem1CloseIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem3CloseIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgItem2CloseIcon)).EndInit();
            this.pnlHelpText1.ResumeLayout(false);
            this.pnlHelpText1.PerformLayout();
            this.pnlHelpText2.ResumeLayout(false);
            this.pnlHelpText2.PerformLayout();
            this.pnlHelpText3.ResumeLayout(false);
            this.pnlHelpText3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblItem1HelpText;
        private System.Windows.Forms.Label lblItem2HelpText;
        private System.Windows.Forms.Label lblItem3HelpText;
        private System.Windows.Forms.PictureBox imgItem1HelpIcon;
        private System.Windows.Forms.PictureBox imgItem2HelpIcon;
        private System.Windows.Forms.PictureBox imgItem3HelpIcon;
        private System.Windows.Forms.PictureBox imgItem1CloseIcon;
        private System.Windows.Forms.PictureBox imgItem3CloseIcon;
        private System.Windows.Forms.PictureBox imgItem2CloseIcon;
        private System.Windows.Forms.LinkLabel lnkDepGuide1;
        private System.Windows.Forms.Panel pnlHelpText1;
        private System.Windows.Forms.Panel pnlHelpText2;
        private System.Windows.Forms.LinkLabel lnkDepGuide2;
        private System.Windows.Forms.Panel pnlHelpText3;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}

namespace Sellano.vAnalytics.Config
{
    partial class StepValidation
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.PictureBox iconSuccess1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblConnConfig;
        private System.Windows.Forms.Button cmdNext;
        private System.Windows.Forms.Button cmdBack;
        private System.Windows.Forms.PictureBox iconError1;
        private System.Windows.Forms.PictureBox iconSuccess4;
        private System.Windows.Forms.PictureBox iconError4;
        private System.Windows.Forms.Label lblFetchComponents;
        private System.Windows.Forms.Label lblNumberFound;
        private System.Windows.Forms.PictureBox iconProgress1;
        private System.Windows.Forms.PictureBox iconProgress4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox3;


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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepValidation));
            this.iconSuccess1 = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblConnConfig = new System.Windows.Forms.Label();
            this.cmdNext = new System.Windows.Forms.Button();
            this.cmdBack = new System.Windows.Forms.Button();
            this.iconError1 = new System.Windows.Forms.PictureBox();
            this.iconSuccess4 = new System.Windows.Forms.PictureBox();
            this.iconError4 = new System.Windows.Forms.PictureBox();
            this.lblFetchComponents = new System.Windows.Forms.Label();
            this.lblNumberFound = new System.Windows.Forms.Label();
            this.iconProgress1 = new System.Windows.Forms.PictureBox();
            this.iconProgress4 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconError1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconError4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // iconSuccess1
            // 
            this.iconSuccess1.Image = ((System.Drawing.Image)(resources.GetObject("iconSuccess1.Image")));
            this.iconSuccess1.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconSuccess1.InitialImage")));
            this.iconSuccess1.Location = new System.Drawing.Point(438, 152);
            this.iconSuccess1.Margin = new System.Windows.Forms.Padding(2);
            this.iconSuccess1.Name = "iconSuccess1";
            this.iconSuccess1.Size = new System.Drawing.Size(35, 26);
            this.iconSuccess1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconSuccess1.TabIndex = 1017;
            this.iconSuccess1.TabStop = false;
            this.iconSuccess1.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(26, 232);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 17);
            this.label5.TabIndex = 1008;
            // 
            // lblConnConfig
            // 
            this.lblConnConfig.AutoSize = true;
            this.lblConnConfig.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConnConfig.Location = new System.Drawing.Point(176, 152);
            this.lblConnConfig.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblConnConfig.Name = "lblConnConfig";
            this.lblConnConfig.Size = new System.Drawing.Size(225, 17);
            this.lblConnConfig.TabIndex = 1003;
            this.lblConnConfig.Text = "1. Connecting to configuration services";
            // 
            // cmdNext
            // 
            this.cmdNext.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdNext.Enabled = false;
            this.cmdNext.FlatAppearance.BorderSize = 0;
            this.cmdNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdNext.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdNext.ForeColor = System.Drawing.Color.White;
            this.cmdNext.Location = new System.Drawing.Point(514, 391);
            this.cmdNext.Margin = new System.Windows.Forms.Padding(2);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.Size = new System.Drawing.Size(122, 28);
            this.cmdNext.TabIndex = 13;
            this.cmdNext.Text = "Next >";
            this.cmdNext.UseVisualStyleBackColor = false;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            // 
            // cmdBack
            // 
            this.cmdBack.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdBack.FlatAppearance.BorderSize = 0;
            this.cmdBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdBack.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdBack.ForeColor = System.Drawing.Color.White;
            this.cmdBack.Location = new System.Drawing.Point(15, 391);
            this.cmdBack.Margin = new System.Windows.Forms.Padding(2);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.Size = new System.Drawing.Size(122, 28);
            this.cmdBack.TabIndex = 14;
            this.cmdBack.Text = "< Back";
            this.cmdBack.UseVisualStyleBackColor = false;
            this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
            // 
            // iconError1
            // 
            this.iconError1.Image = ((System.Drawing.Image)(resources.GetObject("iconError1.Image")));
            this.iconError1.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconError1.InitialImage")));
            this.iconError1.Location = new System.Drawing.Point(438, 152);
            this.iconError1.Margin = new System.Windows.Forms.Padding(2);
            this.iconError1.Name = "iconError1";
            this.iconError1.Size = new System.Drawing.Size(35, 26);
            this.iconError1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconError1.TabIndex = 1025;
            this.iconError1.TabStop = false;
            this.iconError1.Visible = false;
            // 
            // iconSuccess4
            // 
            this.iconSuccess4.Image = ((System.Drawing.Image)(resources.GetObject("iconSuccess4.Image")));
            this.iconSuccess4.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconSuccess4.InitialImage")));
            this.iconSuccess4.Location = new System.Drawing.Point(438, 208);
            this.iconSuccess4.Margin = new System.Windows.Forms.Padding(2);
            this.iconSuccess4.Name = "iconSuccess4";
            this.iconSuccess4.Size = new System.Drawing.Size(35, 26);
            this.iconSuccess4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconSuccess4.TabIndex = 1031;
            this.iconSuccess4.TabStop = false;
            this.iconSuccess4.Visible = false;
            // 
            // iconError4
            // 
            this.iconError4.Image = ((System.Drawing.Image)(resources.GetObject("iconError4.Image")));
            this.iconError4.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconError4.InitialImage")));
            this.iconError4.Location = new System.Drawing.Point(438, 208);
            this.iconError4.Margin = new System.Windows.Forms.Padding(2);
            this.iconError4.Name = "iconError4";
            this.iconError4.Size = new System.Drawing.Size(35, 26);
            this.iconError4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.iconError4.TabIndex = 1030;
            this.iconError4.TabStop = false;
            this.iconError4.Visible = false;
            // 
            // lblFetchComponents
            // 
            this.lblFetchComponents.AutoSize = true;
            this.lblFetchComponents.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFetchComponents.Location = new System.Drawing.Point(176, 213);
            this.lblFetchComponents.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblFetchComponents.Name = "lblFetchComponents";
            this.lblFetchComponents.Size = new System.Drawing.Size(197, 17);
            this.lblFetchComponents.TabIndex = 1029;
            this.lblFetchComponents.Text = "2. Fetching existing infrastructure";
            this.lblFetchComponents.Visible = false;
            // 
            // lblNumberFound
            // 
            this.lblNumberFound.AutoSize = true;
            this.lblNumberFound.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNumberFound.Location = new System.Drawing.Point(496, 213);
            this.lblNumberFound.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNumberFound.Name = "lblNumberFound";
            this.lblNumberFound.Size = new System.Drawing.Size(58, 17);
            this.lblNumberFound.TabIndex = 1032;
            this.lblNumberFound.Text = "(0 found)";
            this.lblNumberFound.Visible = false;
            // 
            // iconProgress1
            // 
            this.iconProgress1.Image = ((System.Drawing.Image)(resources.GetObject("iconProgress1.Image")));
            this.iconProgress1.Location = new System.Drawing.Point(422, 162);
            this.iconProgress1.Name = "iconProgress1";
            this.iconProgress1.Size = new System.Drawing.Size(50, 5);
            this.iconProgress1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.iconProgress1.TabIndex = 1035;
            this.iconProgress1.TabStop = false;
            this.iconProgress1.Visible = false;
            // 
            // iconProgress4
            // 
            this.iconProgress4.Image = ((System.Drawing.Image)(resources.GetObject("iconProgress4.Image")));
            this.iconProgress4.Location = new System.Drawing.Point(422, 218);
            this.iconProgress4.Name = "iconProgress4";
            this.iconProgress4.Size = new System.Drawing.Size(50, 5);
            this.iconProgress4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.iconProgress4.TabIndex = 1038;
            this.iconProgress4.TabStop = false;
            this.iconProgress4.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 10.17F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(52, 46);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(143, 17);
            this.label1.TabIndex = 1039;
            this.label1.Text = "Validating Connections";
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.pictureBox3.Location = new System.Drawing.Point(0, 384);
            this.pictureBox3.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(650, 42);
            this.pictureBox3.TabIndex = 1040;
            this.pictureBox3.TabStop = false;
            // 
            // StepValidation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.iconProgress4);
            this.Controls.Add(this.iconProgress1);
            this.Controls.Add(this.lblNumberFound);
            this.Controls.Add(this.iconSuccess4);
            this.Controls.Add(this.iconError4);
            this.Controls.Add(this.lblFetchComponents);
            this.Controls.Add(this.iconError1);
            this.Controls.Add(this.cmdNext);
            this.Controls.Add(this.cmdBack);
            this.Controls.Add(this.iconSuccess1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lblConnConfig);
            this.Controls.Add(this.pictureBox3);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "StepValidation";
            this.Size = new System.Drawing.Size(650, 426);
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconError1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconSuccess4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconError4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

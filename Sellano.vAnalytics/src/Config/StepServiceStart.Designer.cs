namespace Sellano.vAnalytics.Config
{
    partial class StepServiceStart
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button cmdBack;
        private System.Windows.Forms.Button cmdRetry;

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
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.cmdBack = new System.Windows.Forms.Button();
            this.cmdRetry = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(51, 36);
            this.lblTitle.Text = "Data collector service";
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TabIndex = 0;
            // 
            // lblIntro
            // 
            this.lblIntro.Size = new System.Drawing.Size(560, 40);
            this.lblIntro.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntro.Location = new System.Drawing.Point(51, 65);
            this.lblIntro.Text = "The data collector service is started, or restarted, so that it collects with the new configuration.";
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.TabIndex = 1;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(51, 120);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Size = new System.Drawing.Size(548, 20);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.Visible = false;
            this.progressBar.Name = "progressBar";
            this.progressBar.TabIndex = 2;
            // 
            // lblStatus
            // 
            this.lblStatus.Size = new System.Drawing.Size(548, 150);
            this.lblStatus.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(51, 155);
            this.lblStatus.Text = "";
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.TabIndex = 3;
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
            this.cmdBack.TabIndex = 4;
            // 
            // cmdRetry
            // 
            this.cmdRetry.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdRetry.FlatAppearance.BorderSize = 0;
            this.cmdRetry.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdRetry.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdRetry.ForeColor = System.Drawing.Color.White;
            this.cmdRetry.Location = new System.Drawing.Point(514, 391);
            this.cmdRetry.Size = new System.Drawing.Size(122, 28);
            this.cmdRetry.Text = "Retry";
            this.cmdRetry.UseVisualStyleBackColor = false;
            this.cmdRetry.Visible = false;
            this.cmdRetry.Click += new System.EventHandler(this.cmdRetry_Click);
            this.cmdRetry.Name = "cmdRetry";
            this.cmdRetry.TabIndex = 5;
            // 
            // StepServiceStart
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.cmdBack);
            this.Controls.Add(this.cmdRetry);
            this.Name = "StepServiceStart";
            this.Size = new System.Drawing.Size(650, 426);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

namespace Sellano.vAnalytics.Config
{
    partial class stepBanner
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlBand;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblInstance;
        private System.Windows.Forms.Label lblService;
        private System.Windows.Forms.Button cmdContinue;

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
            this.pnlBand = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblInstance = new System.Windows.Forms.Label();
            this.lblService = new System.Windows.Forms.Label();
            this.cmdContinue = new System.Windows.Forms.Button();
            this.pnlBand.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBand
            // 
            this.pnlBand.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.pnlBand.Controls.Add(this.lblTitle);
            this.pnlBand.Location = new System.Drawing.Point(0, 120);
            this.pnlBand.Name = "pnlBand";
            this.pnlBand.Size = new System.Drawing.Size(650, 110);
            this.pnlBand.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(51, 20);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(560, 70);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Sellano vAnalytics™ Data Collector\r\nConfiguration Wizard";
            // 
            // lblInstance
            // 
            this.lblInstance.AutoSize = true;
            this.lblInstance.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstance.Location = new System.Drawing.Point(51, 260);
            this.lblInstance.Name = "lblInstance";
            this.lblInstance.TabIndex = 1;
            // 
            // lblService
            // 
            this.lblService.AutoSize = true;
            this.lblService.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblService.Location = new System.Drawing.Point(51, 290);
            this.lblService.Name = "lblService";
            this.lblService.TabIndex = 2;
            // 
            // cmdContinue
            // 
            this.cmdContinue.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdContinue.FlatAppearance.BorderSize = 0;
            this.cmdContinue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdContinue.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdContinue.ForeColor = System.Drawing.Color.White;
            this.cmdContinue.Location = new System.Drawing.Point(514, 425);
            this.cmdContinue.Name = "cmdContinue";
            this.cmdContinue.Size = new System.Drawing.Size(122, 28);
            this.cmdContinue.TabIndex = 3;
            this.cmdContinue.Text = "Continue >";
            this.cmdContinue.UseVisualStyleBackColor = false;
            this.cmdContinue.Click += new System.EventHandler(this.cmdContinue_Click);
            // 
            // stepBanner
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlBand);
            this.Controls.Add(this.lblInstance);
            this.Controls.Add(this.lblService);
            this.Controls.Add(this.cmdContinue);
            this.Name = "stepBanner";
            this.Size = new System.Drawing.Size(650, 468);
            this.Load += new System.EventHandler(this.stepBanner_Load);
            this.pnlBand.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

namespace Sellano.vAnalytics.Config
{
    partial class ConfigWizard
    {
        private System.ComponentModel.IContainer components = null;
        private Progress progress1;
        private StepWelcome stepWelcome1;
        private StepServerAuth stepServerAuth1;
        private StepValidation stepValidation1;
        private StepComponents stepComponents1;
        private StepComponent stepComponent1;
        private StepNext stepNext1;
        private stepBanner stepBanner1;
        private StepServiceStart stepServiceStart1;
        private StepInfrastructureType stepInfrastructureType1;
        private StepDeviceComponent stepDeviceComponent1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigWizard));
            this.stepServiceStart1 = new StepServiceStart();
            this.stepBanner1 = new stepBanner();
            this.stepNext1 = new StepNext();
            this.stepComponent1 = new StepComponent();
            this.stepComponents1 = new StepComponents();
            this.stepValidation1 = new StepValidation();
            this.stepServerAuth1 = new StepServerAuth();
            this.stepWelcome1 = new StepWelcome();
            this.progress1 = new Progress();
            this.stepInfrastructureType1 = new StepInfrastructureType();
            this.stepDeviceComponent1 = new StepDeviceComponent();
            this.SuspendLayout();
            // 
            // stepServiceStart1
            // 
            this.stepServiceStart1.BackColor = System.Drawing.Color.White;
            this.stepServiceStart1.Location = new System.Drawing.Point(0, 42);
            this.stepServiceStart1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.stepServiceStart1.Name = "stepServiceStart1";
            this.stepServiceStart1.Size = new System.Drawing.Size(650, 426);
            this.stepServiceStart1.TabIndex = 8;
            // 
            // stepBanner1
            // 
            this.stepBanner1.BackColor = System.Drawing.Color.White;
            this.stepBanner1.Location = new System.Drawing.Point(0, 0);
            this.stepBanner1.Name = "stepBanner1";
            this.stepBanner1.Size = new System.Drawing.Size(650, 468);
            this.stepBanner1.TabIndex = 7;
            // 
            // stepNext1
            // 
            this.stepNext1.BackColor = System.Drawing.Color.White;
            this.stepNext1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.stepNext1.Location = new System.Drawing.Point(0, 42);
            this.stepNext1.Margin = new System.Windows.Forms.Padding(1);
            this.stepNext1.Name = "stepNext1";
            this.stepNext1.Size = new System.Drawing.Size(650, 426);
            this.stepNext1.TabIndex = 6;
            // 
            // stepComponent1
            // 
            this.stepComponent1.BackColor = System.Drawing.Color.White;
            this.stepComponent1.Location = new System.Drawing.Point(0, 42);
            this.stepComponent1.Margin = new System.Windows.Forms.Padding(1);
            this.stepComponent1.Name = "stepComponent1";
            this.stepComponent1.Size = new System.Drawing.Size(650, 426);
            this.stepComponent1.TabIndex = 5;
            // 
            // stepComponents1
            // 
            this.stepComponents1.BackColor = System.Drawing.Color.White;
            this.stepComponents1.Location = new System.Drawing.Point(0, 42);
            this.stepComponents1.Margin = new System.Windows.Forms.Padding(1);
            this.stepComponents1.Name = "stepComponents1";
            this.stepComponents1.Size = new System.Drawing.Size(650, 426);
            this.stepComponents1.TabIndex = 4;
            // 
            // stepValidation1
            // 
            this.stepValidation1.BackColor = System.Drawing.Color.White;
            this.stepValidation1.Location = new System.Drawing.Point(0, 42);
            this.stepValidation1.Margin = new System.Windows.Forms.Padding(1);
            this.stepValidation1.Name = "stepValidation1";
            this.stepValidation1.Size = new System.Drawing.Size(650, 426);
            this.stepValidation1.TabIndex = 3;
            // 
            // stepServerAuth1
            // 
            this.stepServerAuth1.BackColor = System.Drawing.Color.White;
            this.stepServerAuth1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.stepServerAuth1.Location = new System.Drawing.Point(0, 42);
            this.stepServerAuth1.Margin = new System.Windows.Forms.Padding(1);
            this.stepServerAuth1.Name = "stepServerAuth1";
            this.stepServerAuth1.Size = new System.Drawing.Size(650, 426);
            this.stepServerAuth1.TabIndex = 2;
            // 
            // stepWelcome1
            // 
            this.stepWelcome1.BackColor = System.Drawing.Color.White;
            this.stepWelcome1.Location = new System.Drawing.Point(0, 42);
            this.stepWelcome1.Margin = new System.Windows.Forms.Padding(1);
            this.stepWelcome1.Name = "stepWelcome1";
            this.stepWelcome1.Size = new System.Drawing.Size(650, 426);
            this.stepWelcome1.TabIndex = 1;
            // 
            // progress1
            // 
            this.progress1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(103)))), ((int)(((byte)(172)))));
            this.progress1.Location = new System.Drawing.Point(0, 0);
            this.progress1.Margin = new System.Windows.Forms.Padding(1);
            this.progress1.Name = "progress1";
            this.progress1.Size = new System.Drawing.Size(650, 42);
            this.progress1.Step = 0;
            this.progress1.TabIndex = 0;
            // 
            // stepInfrastructureType1
            // 
            this.stepInfrastructureType1.BackColor = System.Drawing.Color.White;
            this.stepInfrastructureType1.Location = new System.Drawing.Point(0, 42);
            this.stepInfrastructureType1.Margin = new System.Windows.Forms.Padding(2);
            this.stepInfrastructureType1.Name = "stepInfrastructureType1";
            this.stepInfrastructureType1.Size = new System.Drawing.Size(650, 426);
            this.stepInfrastructureType1.TabIndex = 9;
            // 
            // stepDeviceComponent1
            // 
            this.stepDeviceComponent1.BackColor = System.Drawing.Color.White;
            this.stepDeviceComponent1.Location = new System.Drawing.Point(0, 42);
            this.stepDeviceComponent1.Margin = new System.Windows.Forms.Padding(2);
            this.stepDeviceComponent1.Name = "stepDeviceComponent1";
            this.stepDeviceComponent1.Size = new System.Drawing.Size(650, 426);
            this.stepDeviceComponent1.TabIndex = 10;
            // 
            // ConfigWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(650, 468);
            this.Controls.Add(this.stepServiceStart1);
            this.Controls.Add(this.stepBanner1);
            this.Controls.Add(this.stepNext1);
            this.Controls.Add(this.stepComponent1);
            this.Controls.Add(this.stepComponents1);
            this.Controls.Add(this.stepValidation1);
            this.Controls.Add(this.stepServerAuth1);
            this.Controls.Add(this.stepWelcome1);
            this.Controls.Add(this.progress1);
            this.Controls.Add(this.stepInfrastructureType1);
            this.Controls.Add(this.stepDeviceComponent1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "ConfigWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sellano vAnalytics™ Data Collector Configuration Wizard";
            this.Load += new System.EventHandler(this.ConfigWizard_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

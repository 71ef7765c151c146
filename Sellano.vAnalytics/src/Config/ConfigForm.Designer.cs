namespace Sellano.vAnalytics.Config
{
    partial class ConfigForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabPage tabPageSystemList;
        private SystemListControl systemListControl;
        private System.Windows.Forms.TabPage tabPageSystemAction;
        private SystemActionControl systemActionControl;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigForm));
            this.tabPageSystemList = new System.Windows.Forms.TabPage();
            this.tabPageSystemAction = new System.Windows.Forms.TabPage();
            this.tabPageSystemList.SuspendLayout();
            this.tabPageSystemAction.SuspendLayout();
            this.SuspendLayout();

            // systemlist
            this.systemListControl = new SystemListControl();
            this.systemActionControl = new SystemActionControl();

            // tabPageSystemList
            this.tabPageSystemList.Controls.Add(this.systemListControl);
            this.tabPageSystemList.Location = new System.Drawing.Point(4, 22);
            this.tabPageSystemList.Name = "tabPageSystemList";
            this.tabPageSystemList.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSystemList.Size = new System.Drawing.Size(404, 324);
            this.tabPageSystemList.TabIndex = 999;
            this.tabPageSystemList.Text = "Infrastructure";
            this.tabPageSystemList.UseVisualStyleBackColor = true;
            // 
            // tabPageSystemAction
            // 
            this.tabPageSystemAction.Controls.Add(this.systemActionControl);
            this.tabPageSystemAction.Location = new System.Drawing.Point(4, 22);
            this.tabPageSystemAction.Name = "tabPageSystemAction";
            this.tabPageSystemAction.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSystemAction.Size = new System.Drawing.Size(404, 324);
            this.tabPageSystemAction.TabIndex = 999;
            this.tabPageSystemAction.Text = "Action";
            this.tabPageSystemAction.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "vAnalytics Worker Config Utility";

            this.Controls.SetChildIndex(this.TabControlMain, 0);
            this.tabPageSystemList.ResumeLayout(false);
            this.tabPageSystemAction.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

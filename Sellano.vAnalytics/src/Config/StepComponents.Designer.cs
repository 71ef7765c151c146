namespace Sellano.vAnalytics.Config
{
    partial class StepComponents
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.ListView lvComponents;
        private System.Windows.Forms.Button cmdAdd;
        private System.Windows.Forms.Button cmdEdit;
        private System.Windows.Forms.Label lblServiceStatus;
        private System.Windows.Forms.Button cmdBack;
        private System.Windows.Forms.Button cmdNext;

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
            this.lvComponents = new System.Windows.Forms.ListView();
            this.cmdAdd = new System.Windows.Forms.Button();
            this.cmdEdit = new System.Windows.Forms.Button();
            this.lblServiceStatus = new System.Windows.Forms.Label();
            this.cmdBack = new System.Windows.Forms.Button();
            this.cmdNext = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(51, 36);
            this.lblTitle.Text = "Infrastructure";
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TabIndex = 0;
            // 
            // lblIntro
            // 
            this.lblIntro.Size = new System.Drawing.Size(560, 40);
            this.lblIntro.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIntro.Location = new System.Drawing.Point(51, 65);
            this.lblIntro.Text = "The data collector collects from these systems. Add a system, or select one and edit it.";
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.TabIndex = 1;
            // 
            // lvComponents
            // 
            this.lvComponents.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvComponents.FullRowSelect = true;
            this.lvComponents.HideSelection = false;
            this.lvComponents.Location = new System.Drawing.Point(51, 105);
            this.lvComponents.MultiSelect = false;
            this.lvComponents.Size = new System.Drawing.Size(548, 215);
            this.lvComponents.View = System.Windows.Forms.View.Details;
            this.lvComponents.Columns.Add("Name", 130);
            this.lvComponents.Columns.Add("Type", 120);
            this.lvComponents.Columns.Add("Host", 110);
            this.lvComponents.Columns.Add("Description", 110);
            this.lvComponents.Columns.Add("Status", 70);
            this.lvComponents.SelectedIndexChanged += new System.EventHandler(this.lvComponents_SelectedIndexChanged);
            this.lvComponents.DoubleClick += new System.EventHandler(this.cmdEdit_Click);
            this.lvComponents.Name = "lvComponents";
            this.lvComponents.TabIndex = 2;
            // 
            // cmdAdd
            // 
            this.cmdAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdAdd.FlatAppearance.BorderSize = 0;
            this.cmdAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdAdd.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAdd.ForeColor = System.Drawing.Color.White;
            this.cmdAdd.Location = new System.Drawing.Point(51, 328);
            this.cmdAdd.Size = new System.Drawing.Size(122, 28);
            this.cmdAdd.Text = "Add";
            this.cmdAdd.UseVisualStyleBackColor = false;
            this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.TabIndex = 3;
            // 
            // cmdEdit
            // 
            this.cmdEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdEdit.FlatAppearance.BorderSize = 0;
            this.cmdEdit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdEdit.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdEdit.ForeColor = System.Drawing.Color.White;
            this.cmdEdit.Location = new System.Drawing.Point(183, 328);
            this.cmdEdit.Size = new System.Drawing.Size(122, 28);
            this.cmdEdit.Text = "Edit";
            this.cmdEdit.UseVisualStyleBackColor = false;
            this.cmdEdit.Enabled = false;
            this.cmdEdit.Click += new System.EventHandler(this.cmdEdit_Click);
            this.cmdEdit.Name = "cmdEdit";
            this.cmdEdit.TabIndex = 4;
            // 
            // lblServiceStatus
            // 
            this.lblServiceStatus.AutoSize = true;
            this.lblServiceStatus.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServiceStatus.Location = new System.Drawing.Point(51, 364);
            this.lblServiceStatus.Text = "Data collector service:";
            this.lblServiceStatus.Name = "lblServiceStatus";
            this.lblServiceStatus.TabIndex = 5;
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
            this.cmdBack.TabIndex = 6;
            // 
            // cmdNext
            // 
            this.cmdNext.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(179)))), ((int)(((byte)(209)))));
            this.cmdNext.FlatAppearance.BorderSize = 0;
            this.cmdNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdNext.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdNext.ForeColor = System.Drawing.Color.White;
            this.cmdNext.Location = new System.Drawing.Point(514, 391);
            this.cmdNext.Size = new System.Drawing.Size(122, 28);
            this.cmdNext.Text = "Next >";
            this.cmdNext.UseVisualStyleBackColor = false;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.TabIndex = 7;
            // 
            // StepComponents
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.lvComponents);
            this.Controls.Add(this.cmdAdd);
            this.Controls.Add(this.cmdEdit);
            this.Controls.Add(this.lblServiceStatus);
            this.Controls.Add(this.cmdBack);
            this.Controls.Add(this.cmdNext);
            this.Name = "StepComponents";
            this.Size = new System.Drawing.Size(650, 426);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

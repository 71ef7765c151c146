using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NLog;

namespace Sellano.Common.UI
{
    /// <summary>
    /// Base window of a worker's configuration tool: a tab control (TabControlMain) whose first tab
    /// holds the server connection panel. A subclass loads an R2Config into ServerConnectionControl,
    /// handles its OnTestConnection, adds its own tabs and calls OnSaveClick to store the R2Config
    /// and close.
    /// </summary>
    public class R2ConfigForm : Form
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected TabControl TabControlMain;
        protected ServerConnectionControl ServerConnectionControl;
        private TabPage tabPageServerConnection;

        public R2ConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes the control follow the size of the form (or of its container in the form) from
        /// now on, as the behaviour says.
        /// </summary>
        protected void RegisterControlForResize(Control control, ResizeBehaviorType behavior)
        {
            ResizableUserControl.ApplyResizeBehavior(control, behavior);
        }

        /// <summary>
        /// Widens the form so that the grid shows all its columns as they are now sized (row headers
        /// and a visible vertical scroll bar included). The grid must follow the form's width
        /// (e.g. registered for resize). The form is never made narrower.
        /// </summary>
        protected void ResizeFormBasedOnColumnData(DataGridView grid)
        {
            int needed = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Sum(c => c.Width)
                + (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0)
                + (grid.Controls.OfType<VScrollBar>().Any(s => s.Visible) ? SystemInformation.VerticalScrollBarWidth : 0)
                + (grid.Width - grid.ClientSize.Width);
            if (needed > grid.Width)
            {
                Width += needed - grid.Width;
            }
        }

        /// <summary>
        /// Saves the R2Config of the server connection panel, with the values last connected with,
        /// and closes the form.
        /// </summary>
        protected void OnSaveClick(object sender, EventArgs e)
        {
            try
            {
                ServerConnectionControl.Config.Save();
                Logger.Info("Configuration saved for server {0}", ServerConnectionControl.Config.ServerUrl);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving configuration");
                MessageBox.Show("Error saving configuration: " + ex.Message);
                return;
            }
            Close();
        }

        #region Layout

        private void InitializeComponent()
        {
            TabControlMain = new TabControl();
            tabPageServerConnection = new TabPage();
            ServerConnectionControl = new ServerConnectionControl();
            TabControlMain.SuspendLayout();
            tabPageServerConnection.SuspendLayout();
            SuspendLayout();

            ServerConnectionControl.Dock = DockStyle.Fill;
            ServerConnectionControl.Name = "ServerConnectionControl";

            tabPageServerConnection.Controls.Add(ServerConnectionControl);
            tabPageServerConnection.Name = "tabPageServerConnection";
            tabPageServerConnection.Padding = new Padding(3);
            tabPageServerConnection.Text = "Server Connection";
            tabPageServerConnection.UseVisualStyleBackColor = true;

            TabControlMain.Controls.Add(tabPageServerConnection);
            TabControlMain.Dock = DockStyle.Fill;
            TabControlMain.Name = "TabControlMain";
            TabControlMain.SelectedIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(412, 350);
            Controls.Add(TabControlMain);
            Name = "R2ConfigForm";
            StartPosition = FormStartPosition.CenterScreen;
            TabControlMain.ResumeLayout(false);
            tabPageServerConnection.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using NLog;

namespace Sellano.Common.UI
{
    /// <summary>
    /// The server connection panel of R2ConfigForm. It edits the server URL and credentials and the
    /// optional HTTP proxy of an R2Config. Test Connection writes the entered values into that
    /// R2Config and raises OnTestConnection; the form tests them and reports the outcome back
    /// (OnConnectionSuccessful / OnConnectionFailed), which the panel shows below the button.
    /// </summary>
    public class ServerConnectionControl : ResizableUserControl
    {
        private const string ConnectButtonText = "Test Connection";
        private const string ConnectingText = "Connecting...";
        private static readonly Color SuccessColor = Color.Green;
        private static readonly Color FailureColor = Color.Red;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private GroupBox groupBoxServer;
        private GroupBox groupBoxProxy;
        private TextBox textBoxServerUrl;
        private TextBox textBoxServerUsername;
        private TextBox textBoxServerPassword;
        private TextBox textBoxProxyServer;
        private TextBox textBoxProxyPort;
        private TextBox textBoxProxyUsername;
        private TextBox textBoxProxyPassword;
        private Button buttonConnect;
        private Label labelStatus;

        /// <summary>
        /// Raised by the Test Connection button with a ConfigEventArgs whose Config is the loaded
        /// R2Config, holding the values entered.
        /// </summary>
        public event EventHandler OnTestConnection;

        public ServerConnectionControl()
        {
            InitializeComponent();

            RegisterControlForResize(groupBoxServer, ResizeBehaviorType.Width);
            RegisterControlForResize(groupBoxProxy, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxServerUrl, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxServerUsername, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxServerPassword, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxProxyServer, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxProxyPort, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxProxyUsername, ResizeBehaviorType.Width);
            RegisterControlForResize(textBoxProxyPassword, ResizeBehaviorType.Width);
            RegisterControlForResize(labelStatus, ResizeBehaviorType.Width);
        }

        /// <summary>
        /// The configuration being edited (the one given to LoadConfig).
        /// </summary>
        public R2Config Config { get; private set; }

        /// <summary>
        /// Shows the settings of the configuration, which the panel edits from now on.
        /// </summary>
        public void LoadConfig(R2Config config)
        {
            Config = config;
            textBoxServerUrl.Text = config.ServerUrl;
            textBoxServerUsername.Text = config.ServerUsername;
            textBoxServerPassword.Text = config.ServerPassword;
            textBoxProxyServer.Text = config.ProxyServer;
            textBoxProxyPort.Text = config.ProxyPort;
            textBoxProxyUsername.Text = config.ProxyUsername;
            textBoxProxyPassword.Text = config.ProxyPassword;
            labelStatus.Text = string.Empty;
        }

        /// <summary>
        /// Shows that the connection with the entered settings worked, also in a message box when
        /// showMessage is set.
        /// </summary>
        public void OnConnectionSuccessful(bool showMessage)
        {
            labelStatus.ForeColor = SuccessColor;
            labelStatus.Text = "Connected to " + Config.ServerUrl;
            if (showMessage)
            {
                MessageBox.Show(labelStatus.Text);
            }
        }

        /// <summary>
        /// Shows why the connection with the entered settings failed.
        /// </summary>
        public void OnConnectionFailed(string message)
        {
            labelStatus.ForeColor = FailureColor;
            labelStatus.Text = message;
        }

        /// <summary>
        /// Writes the entered values into Config. An empty proxy server unsets the proxy, an empty
        /// proxy username the proxy credentials.
        /// </summary>
        private void ApplyEnteredValues()
        {
            Config.ServerUrl = textBoxServerUrl.Text;
            Config.ServerUsername = textBoxServerUsername.Text;
            Config.ServerPassword = textBoxServerPassword.Text;
            if (textBoxProxyServer.Text.Length == 0)
            {
                Config.UnsetProxy();
            }
            else
            {
                Config.ProxyServer = textBoxProxyServer.Text;
                Config.ProxyPort = textBoxProxyPort.Text.Length == 0 ? null : textBoxProxyPort.Text;
            }
            if (textBoxProxyUsername.Text.Length == 0)
            {
                Config.UnsetProxyAuthentication();
            }
            else
            {
                Config.ProxyUsername = textBoxProxyUsername.Text;
                Config.ProxyPassword = textBoxProxyPassword.Text;
            }
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            ApplyEnteredValues();
            if (OnTestConnection == null)
            {
                Logger.Error("Event handler ServerConnectionControl.OnTestConnection not assigned");
                return;
            }

            // The handler runs on the UI thread, so the status is painted before it starts.
            labelStatus.ForeColor = SystemColors.ControlText;
            labelStatus.Text = ConnectingText;
            labelStatus.Update();
            buttonConnect.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                OnTestConnection(this, new ConfigEventArgs(Config));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                buttonConnect.Enabled = true;
            }
        }

        #region Layout

        private void InitializeComponent()
        {
            groupBoxServer = new GroupBox();
            groupBoxProxy = new GroupBox();
            buttonConnect = new Button();
            labelStatus = new Label();
            groupBoxServer.SuspendLayout();
            groupBoxProxy.SuspendLayout();
            SuspendLayout();

            groupBoxServer.Location = new Point(5, 6);
            groupBoxServer.Name = "groupBoxServer";
            groupBoxServer.Size = new Size(390, 98);
            groupBoxServer.Text = "Server";
            textBoxServerUrl = AddField(groupBoxServer, "Server URL", 20, false);
            textBoxServerUsername = AddField(groupBoxServer, "Username", 44, false);
            textBoxServerPassword = AddField(groupBoxServer, "Password", 68, true);

            groupBoxProxy.Location = new Point(5, 110);
            groupBoxProxy.Name = "groupBoxProxy";
            groupBoxProxy.Size = new Size(390, 122);
            groupBoxProxy.Text = "Proxy (optional)";
            textBoxProxyServer = AddField(groupBoxProxy, "Proxy Server", 20, false);
            textBoxProxyPort = AddField(groupBoxProxy, "Proxy Port", 44, false);
            textBoxProxyUsername = AddField(groupBoxProxy, "Proxy Username", 68, false);
            textBoxProxyPassword = AddField(groupBoxProxy, "Proxy Password", 92, true);

            buttonConnect.Location = new Point(5, 240);
            buttonConnect.Name = "buttonConnect";
            buttonConnect.Size = new Size(120, 23);
            buttonConnect.Text = ConnectButtonText;
            buttonConnect.UseVisualStyleBackColor = true;
            buttonConnect.Click += buttonConnect_Click;

            labelStatus.Location = new Point(5, 270);
            labelStatus.Name = "labelStatus";
            labelStatus.Size = new Size(390, 40);

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBoxServer);
            Controls.Add(groupBoxProxy);
            Controls.Add(buttonConnect);
            Controls.Add(labelStatus);
            Name = "ServerConnectionControl";
            Size = new Size(400, 320);
            groupBoxServer.ResumeLayout(false);
            groupBoxServer.PerformLayout();
            groupBoxProxy.ResumeLayout(false);
            groupBoxProxy.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Adds a caption and a text box on one row of the group box.
        /// </summary>
        private static TextBox AddField(GroupBox groupBox, string caption, int top, bool password)
        {
            var label = new Label { Location = new Point(6, top + 3), Size = new Size(108, 13), Text = caption, TextAlign = ContentAlignment.TopRight };
            var textBox = new TextBox { Location = new Point(120, top), Size = new Size(262, 20), UseSystemPasswordChar = password };
            groupBox.Controls.Add(label);
            groupBox.Controls.Add(textBox);
            return textBox;
        }

        #endregion
    }
}

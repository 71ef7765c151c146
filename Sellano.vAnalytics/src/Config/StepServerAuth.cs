using System;
using System.Windows.Forms;
using Sellano.Common;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Server page: the address of the vAnalytics server, the account the data collector signs in
    /// with, and an optional proxy server with optional credentials. The values are handed to the
    /// configuration manager on Next, and stored in the connection file once the validation page
    /// has signed in with them.
    /// </summary>
    public partial class StepServerAuth : UserControl, IInitialize
    {
        public event EventHandler BackClicked;
        public event EventHandler NextClicked;

        private IManageConfigurations _configManager;

        public StepServerAuth()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the fields from the connection settings, so a configured collector shows what it
        /// uses now. The proxy boxes are ticked when a proxy server or proxy user is set.
        /// </summary>
        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
            R2Config settings = _configManager.AppConnectionSettings;
            txtServerUrl.Text = settings.ServerUrl;
            txtUsername.Text = settings.ServerUsername;
            txtPassword.Text = settings.ServerPassword;
            txtProxyServer.Text = settings.ProxyServer;
            txtProxyPort.Text = settings.ProxyPort;
            txtProxyUsername.Text = settings.ProxyUsername;
            txtProxyPassword.Text = settings.ProxyPassword;
            chkUseProxy.Checked = !string.IsNullOrWhiteSpace(settings.ProxyServer);
            chkProxyAuth.Checked = !string.IsNullOrWhiteSpace(settings.ProxyUsername);
            EnableProxyFields();
        }

        private void EnableProxyFields()
        {
            txtProxyServer.Enabled = txtProxyPort.Enabled = chkProxyAuth.Enabled = chkUseProxy.Checked;
            txtProxyUsername.Enabled = txtProxyPassword.Enabled = chkUseProxy.Checked && chkProxyAuth.Checked;
        }

        private void chkProxy_CheckedChanged(object sender, EventArgs e)
        {
            EnableProxyFields();
        }

        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// An unticked box clears what it stands for: no proxy clears the proxy and its
        /// credentials, no proxy authentication clears the credentials only.
        /// </summary>
        private void cmdNext_Click(object sender, EventArgs e)
        {
            _configManager.SetAppsConnectionProperties(txtServerUrl.Text.Trim(), txtUsername.Text.Trim(), txtPassword.Text);
            if (chkUseProxy.Checked)
            {
                _configManager.SetProxyProperties(txtProxyServer.Text.Trim(), txtProxyPort.Text.Trim());
            }
            else
            {
                _configManager.UnSetProxyProperties();
            }

            if (chkUseProxy.Checked && chkProxyAuth.Checked)
            {
                _configManager.SetProxyAuthProperties(txtProxyUsername.Text.Trim(), txtProxyPassword.Text);
            }
            else
            {
                _configManager.UnSetProxyAuthProperties();
            }
            NextClicked?.Invoke(sender, e);
        }
    }
}

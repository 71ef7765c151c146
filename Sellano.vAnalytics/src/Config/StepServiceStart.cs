using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Service page: starts the data collector service, or restarts it when it runs, so that it
    /// picks up the new configuration. ServicesStarted is raised once the service runs.
    /// </summary>
    public partial class StepServiceStart : UserControl, IInitialize
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public event EventHandler BackClicked;
        public event EventHandler ServicesStarted;

        private IManageConfigurations _configManager;

        public StepServiceStart()
        {
            InitializeComponent();
        }

        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
            lblStatus.Text = string.Empty;
            cmdRetry.Visible = false;
        }

        /// <summary>
        /// Runs ConfigManager.StartServices on a pool thread, which can take a minute: up to 30
        /// seconds to stop, 30 to start and 10 more to see the service still running. Back and
        /// Retry are off meanwhile. A failure is shown on the page with Retry, which calls this
        /// again with isRetry true.
        /// </summary>
        public async void StartServices(bool isRetry)
        {
            cmdBack.Enabled = false;
            cmdRetry.Visible = false;
            progressBar.Visible = true;
            string action = _configManager.GetServiceStatus() == ServiceControllerStatus.Running ? "Restarting" : "Starting";
            lblStatus.Text = string.Format("{0} the data collector service{1}...", action, isRetry ? " again" : string.Empty);
            try
            {
                await Task.Run(() => _configManager.StartServices());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Starting the data collector service failed: {0}", ex.Message);
                progressBar.Visible = false;
                lblStatus.Text = "The data collector service could not be started:" + Environment.NewLine + ex.Message;
                cmdRetry.Visible = true;
                cmdBack.Enabled = true;
                return;
            }
            progressBar.Visible = false;
            cmdBack.Enabled = true;
            lblStatus.Text = "The data collector service is running.";
            ServicesStarted?.Invoke(this, EventArgs.Empty);
        }

        private void cmdRetry_Click(object sender, EventArgs e)
        {
            StartServices(true);
        }

        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked?.Invoke(sender, e);
        }
    }
}

using System;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// The first screen of the wizard (the instance page): it fills the whole window and names
    /// the data collector instance being configured. It is shown without Initialize.
    /// </summary>
    public partial class stepBanner : UserControl
    {
        public event EventHandler ContinueClicked;

        public stepBanner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load runs when the wizard is first shown, after its constructor has applied the
        /// -instance and appdatahome arguments, so the instance is read here and not in the
        /// constructor.
        /// </summary>
        private void stepBanner_Load(object sender, EventArgs e)
        {
            lblInstance.Text = string.IsNullOrWhiteSpace(AppConstant.InstanceName)
                ? "Instance: default"
                : "Instance: " + AppConstant.InstanceName;
            lblService.Text = "Service: " + AppConstant.AnalyticsDataCollectorServiceName;
        }

        private void cmdContinue_Click(object sender, EventArgs e)
        {
            ContinueClicked?.Invoke(sender, e);
        }
    }
}

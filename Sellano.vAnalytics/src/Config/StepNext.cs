using System;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Finish page, reached once the data collector service runs. Close ends the wizard.
    /// </summary>
    public partial class StepNext : UserControl, IInitialize
    {
        public event EventHandler BackClicked;
        public event EventHandler CloseClicked;

        public StepNext()
        {
            InitializeComponent();
        }

        public void Initialize(IManageConfigurations configManager)
        {
        }

        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked?.Invoke(sender, e);
        }

        private void cmdClose_Click(object sender, EventArgs e)
        {
            CloseClicked?.Invoke(sender, e);
        }
    }
}

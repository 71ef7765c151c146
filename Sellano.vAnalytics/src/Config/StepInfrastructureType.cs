using System;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Infrastructure type page: the type, name and description of the component being added or
    /// edited, set on the configuration manager's current component on Next. The later pages
    /// are chosen by that type, so it cannot be changed while editing.
    /// </summary>
    public partial class StepInfrastructureType : UserControl, IInitialize
    {
        public event EventHandler BackClicked;
        public event EventHandler NextClicked;

        private IManageConfigurations _configManager;

        public StepInfrastructureType()
        {
            InitializeComponent();
        }

        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
            // The types the server allows are loaded once.
            if (cmbType.Items.Count == 0)
            {
                _configManager.GetAllowedComponentTypes().ForEach(type => cmbType.Items.Add(type));
            }

            Component component = _configManager.CurrentComponent;
            cmbType.SelectedIndex = cmbType.Items.IndexOf(component.ComponentType ?? string.Empty);
            txtName.Text = component.ComponentName;
            txtDescription.Text = component.ComponentDescription;
            cmbType.Enabled = !_configManager.IsCurrentComponentInEdit;
            RefreshNextButtonState();
        }

        /// <summary>
        /// Next needs a type and a name.
        /// </summary>
        private void RefreshNextButtonState()
        {
            cmdNext.Enabled = cmbType.SelectedIndex >= 0 && !string.IsNullOrWhiteSpace(txtName.Text);
        }

        private void Input_Changed(object sender, EventArgs e)
        {
            RefreshNextButtonState();
        }

        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked?.Invoke(sender, e);
        }

        private void cmdNext_Click(object sender, EventArgs e)
        {
            _configManager.SaveCurrentComponentGeneralInfo((string)cmbType.SelectedItem, txtName.Text.Trim(), txtDescription.Text.Trim());
            NextClicked?.Invoke(sender, e);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sellano.vAnalytics.Config.Validation;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Infrastructure page: the systems configured on the server, with Add and Edit, and the
    /// state of the data collector service. Add and Edit set the configuration manager's current
    /// component before they are raised. Next goes on to starting the service.
    /// </summary>
    public partial class StepComponents : UserControl, IInitialize
    {
        public event EventHandler BackClicked;
        public event EventHandler NextClicked;
        public event EventHandler AddComponentClicked;
        public event EventHandler EditComponentClicked;

        private IManageConfigurations _configManager;
        private StepComponent _stepComponent;

        public StepComponents()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The single component page. The wizard comes back here from its Save without
        /// Initialize, so the list is reloaded when that page saves.
        /// </summary>
        public StepComponent StepComponent
        {
            get { return _stepComponent; }
            set
            {
                _stepComponent = value;
                if (_stepComponent != null)
                {
                    _stepComponent.SaveClicked += stepComponent_SaveClicked;
                }
            }
        }

        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
            LoadComponents();
        }

        /// <summary>
        /// Reloads the systems from the server, so a component saved since the last load is
        /// listed, and reads the service state.
        /// </summary>
        private void LoadComponents()
        {
            lvComponents.Items.Clear();
            cmdEdit.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                List<Component> components = _configManager.GetComponents(true);
                if (components != null)
                {
                    foreach (Component component in components.OrderBy(comp => comp.ComponentName))
                    {
                        lvComponents.Items.Add(new ListViewItem(new[]
                            {
                                component.ComponentName,
                                component.ComponentType,
                                component.AppOrDBServer,
                                component.ComponentDescription,
                                component.Enabled ? "Enabled" : "Disabled"
                            }) { Tag = component.Id });
                    }
                }
            }
            catch (Exception ex)
            {
                ControlValidation.ShowError(ex, "Component retrieval was unsuccessful with the following message:");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            lblServiceStatus.Text = "Data collector service: " + _configManager.GetServiceStatus();
        }

        private void stepComponent_SaveClicked(object sender, EventArgs e)
        {
            LoadComponents();
        }

        private void lvComponents_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmdEdit.Enabled = lvComponents.SelectedItems.Count == 1;
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            _configManager.SetCurrentComponentForAdd();
            AddComponentClicked?.Invoke(sender, e);
        }

        private void cmdEdit_Click(object sender, EventArgs e)
        {
            if (lvComponents.SelectedItems.Count != 1)
            {
                return;
            }
            _configManager.SetCurrentComponentForEdit((long)lvComponents.SelectedItems[0].Tag);
            EditComponentClicked?.Invoke(sender, e);
        }

        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked?.Invoke(sender, e);
        }

        private void cmdNext_Click(object sender, EventArgs e)
        {
            NextClicked?.Invoke(sender, e);
        }
    }
}

/*
 * Runs a two-step validation page: it first checks the connection to configuration services, then
 * counts existing components, and shows a progress, success or error icon beside each step.
 * Initialize must be called before ValidateSettings, because both checks go through the stored
 * configuration manager. Each check runs on a pool thread via Task.Factory.StartNew, and a failure
 * is reported through Invoke on the UI thread. Next is enabled only after both steps succeed, and
 * Back and Next clicks are passed on to subscribers as events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    public partial class StepValidation : UserControl, IInitialize
    {
        public event EventHandler BackClicked;
        public event EventHandler NextClicked;

        private IManageConfigurations _configManager;

        public StepValidation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the manager that both background checks call, so it has to be set before
        /// ValidateSettings runs.
        /// </summary>
        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
        }

        /// <summary>
        /// Resets the page to its starting state, Next disabled included, so a repeated validation
        /// begins from a clean display.
        /// </summary>
        private void HideAll()
        {
            iconProgress1.Visible = false;
            iconProgress4.Visible = false;
            iconSuccess1.Visible = false;
            iconSuccess4.Visible = false;
            iconError1.Visible = false;
            iconError4.Visible = false;
            cmdNext.Enabled = false;
            lblFetchComponents.Visible = false;
            lblNumberFound.Visible = false;
        }

        public async void ValidateSettings()
        {
            HideAll();
            iconProgress1.Visible = true;
            Application.DoEvents();
            // StartNew with an async lambda yields a task of a task: await unwraps the outer one
            // and Result takes the inner bool. The check contains no await, so it has already
            // finished on the pool thread by then.
            var connToConfigSvcResult = (await Task.Factory.StartNew(() => ValidateConnectionToConfigurationServices(this))).Result;
            if (connToConfigSvcResult)
            {
                iconProgress1.Visible = false;
                iconSuccess1.Visible = true;
                Application.DoEvents();

                lblFetchComponents.Visible = true;
                iconProgress4.Visible = true;
                Application.DoEvents();

                var componentCount = (await Task.Factory.StartNew(() => FetchExistingComponents(this))).Result;
                // -1 means the fetch failed and its error was already shown; zero components still
                // counts as success.
                if (componentCount != -1)
                {
                    Application.DoEvents();
                    iconProgress4.Visible = false;
                    iconSuccess4.Visible = true;
                    Application.DoEvents();
                    lblNumberFound.Visible = true;
                    // For example, a count of 3 is shown as "(3 found)".
                    lblNumberFound.Text = "(" + componentCount + " found)";
                    Application.DoEvents();
                    cmdNext.Enabled = true;
                }
            }
        }

        private async Task<bool> ValidateConnectionToConfigurationServices(StepValidation parent)
        {


            try
            {
                _configManager.ValidateConnectionToConfigServices();
            }
            catch (Exception ex)
            {
                // This code runs on a pool thread, so the icon changes and the modal error dialog
                // are marshalled to the UI thread with Invoke, which waits until the dialog
                // closes.
                parent.Invoke(new MethodInvoker(() =>
                {
                    iconError1.Visible = true;
                    iconProgress1.Visible = false;
                    ShowError(ex, "Connection was unsuccessful with the following message:");
                }));
                return false;
            }
           
            return true;
        }

           private async Task<int> FetchExistingComponents(StepValidation parent)
            {      
                    List<Component> existingComponents;

                    try
                    {
                        existingComponents = _configManager.GetComponents(true);
                        // A null list is reported as zero found rather than as a failure.
                        return (existingComponents == null) ? 0 : existingComponents.Count;
                    }
                    
                    catch (Exception ex)
                    {
                        parent.Invoke(new MethodInvoker(() =>
                        {
                            iconError4.Visible = true;
                            iconProgress4.Visible = false;
                            ShowError(ex, "Component retrieval was unsuccessful with the following message:");
                        }));
                    }
                // Reached only when GetComponents threw, after the error was shown.
                return -1;
            }

        private void ShowError(Exception ex, string messageHeader)
        {
            var messageBox = new ErrorMessageBox
                {
                    Exception = ex,
                    MessageHeaderLabelText = messageHeader
                };
            messageBox.ShowDialog();
        }

        /// <summary>
        /// Passes the click to the subscribers of this event, which decide what navigation follows.
        /// </summary>
        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked(sender, e);
        }

        private void cmdNext_Click(object sender, EventArgs e)
        {
            NextClicked(sender, e);
        }

        private bool _simError;
        private void linkSimError_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _simError = true;
            ValidateSettings();
            _simError = false;
        }
    }
}

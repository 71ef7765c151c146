/*
 * Collects a front-end server hostname, username and password for the current component on a
 * single stage panel. During Initialize, for a component of type "SKYPE" that is not in edit, it
 * tries to prefill the hostname by resolving a fixed DNS name and reverse-looking-up the first
 * address it returns. LoadValuesFromObject copies the three stored values into the boxes, and
 * PreserveCurrentStageData writes them back through the config manager. Each box's Validating
 * handler shows or hides its red asterisk depending on whether the text is empty. Any text change
 * calls ResetStageValidationStatus with resetCurrentStageStatusOnly set to false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using NLog;
using Sellano.vAnalytics.Config.Controls;
using Sellano.vAnalytics.Config.Interfaces;
using Sellano.vAnalytics.Config.Validation;
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    public partial class FrontEndConnectivitySettings : BaseDeviceSettingsControl
    {
        /// <summary>
        /// The new modifier hides an inherited Logger, so entries from this control are logged
        /// under this class's name.
        /// </summary>
        private static new readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string LyncAutodiscoveryServer = "lyncdiscoverinternal";

        public FrontEndConnectivitySettings()
        {
            InitializeComponent();
        }

        public override void Initialize(IManageConfigurations configManager, ICancellationManager cancellationManager)
        {
            base.Initialize(configManager, cancellationManager);
            // Autodiscovery is skipped while the component is in edit, so it never overwrites a
            // hostname being edited.
            if (_configManager.CurrentComponent != null && _configManager.CurrentComponent.ComponentSysDefType == "SKYPE" && !_configManager.IsCurrentComponentInEdit)
            {
                AutodiscoverLyncFrontEndServer();
            }
        }

        protected override void LoadValuesFromObject(Component component)
        {
            txtHostname.Text = component.SkypeFEServer;
            txtUsername.Text = component.SkypeFEServerUsername;
            txtPassword.Text = component.SkypeFEServerPassword;
        }

        private void AutodiscoverLyncFrontEndServer()
        {
            try
            {
                // If the name cannot be resolved, a SocketException reaches the outer catch, is
                // logged at debug level, and the hostname box keeps its current text.
                IPAddress[] hostAddresses = Dns.GetHostAddresses(LyncAutodiscoveryServer);

                if (hostAddresses.Any())
                {
                    IPAddress ipAddress = hostAddresses.First();

                    if (!string.IsNullOrEmpty(ipAddress.ToString()))
                    {
                        try
                        {
                            IPHostEntry autodiscoveredHostEntry = Dns.GetHostEntry(ipAddress);

                            txtHostname.Text = string.IsNullOrEmpty(autodiscoveredHostEntry.HostName) ? ipAddress.ToString() : autodiscoveredHostEntry.HostName;
                        }
                        catch (SocketException ex)
                        {
                            Logger.Debug(ex, "Autodiscovered Lync server doesn't have host name assigned to it or DNS server is not available.");
                            txtHostname.Text = ipAddress.ToString();
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                Logger.Debug(ex, string.Format("Lync server autodiscovery failed. \"{0}\" autodiscovery server is not available.", LyncAutodiscoveryServer));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception occurred during Lync server autodiscovery process.");
            }
        }

        protected override void InitStages()
        {
            // The panel is the only stage, so it has index 0.
            _stages.AddRange(new[] { panelFrontEndSettings });
        }

        public override void PreserveCurrentStageData()
        {
            switch (CurrentStage)
            {
                // Stage 0 is the only stage, and its values are stored before the base
                // implementation runs.
                case 0:
                    _configManager.SetCurrentComponentSkypeFrontEndSettings(txtHostname.Text, txtUsername.Text, txtPassword.Text);
                    break;
            }

            base.PreserveCurrentStageData();
        }

        private void txtHostname_Validating(object sender, CancelEventArgs e)
        {
            // A null or empty hostname shows the asterisk, marks the event through ErrorOccured
            // and logs it. Any other text hides the asterisk.
            Validator.IsNotNullOrEmpty(txtHostname.Text, () => this.RunInUIThread(() => lblHostError.Visible = false, false),
                () =>
                {
                    this.RunInUIThread(() => lblHostError.Visible = true, false);
                    e.ErrorOccured();
                    Logger.Debug("Textbox txtHostname was empty");
                });
        }

        private void txtUsername_Validating(object sender, CancelEventArgs e)
      {
         Validator.IsNotNullOrEmpty(txtUsername.Text, () => this.RunInUIThread(() => lblUsernameError.Visible = false, false),
             () =>
             {
                 this.RunInUIThread(() => lblUsernameError.Visible = true, false);
                 e.ErrorOccured();
                 Logger.Debug("Textbox txtUsername was empty");
             });
      }

        private void txtPassword_Validating(object sender, CancelEventArgs e)
      {
         Validator.IsNotNullOrEmpty(txtPassword.Text, () => this.RunInUIThread(() => lblPasswordError.Visible = false, false),
             () =>
             {
                 this.RunInUIThread(() => lblPasswordError.Visible = true, false);
                 e.ErrorOccured();
                 Logger.Debug("Textbox txtPassword was empty");
             });
      }

        /// <summary>
        /// All three text boxes share this TextChanged handler, so editing any field clears earlier
        /// validation results.
        /// </summary>
        private void ResetValidationStatus(object sender, EventArgs eventArgs)
        {
            ResetStageValidationStatus(resetCurrentStageStatusOnly: false);
        }
    }
}

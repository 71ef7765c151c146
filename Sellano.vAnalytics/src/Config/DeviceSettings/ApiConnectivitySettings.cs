/*
 * Lets the user edit a component's API connection in two steps: first the host with its SSL flag,
 * then the username and password, shown one panel at a time from the stage list. Each panel's
 * Validating handler runs the server-side checks for its step and cancels with ErrorOccured on
 * failure, while the text boxes' own handlers only flag empty fields. PreserveCurrentStageData
 * writes the active panel's values into the config manager. For the EXCHG infrastructure type, an
 * added "Use Office 365" checkbox takes the place of the SSL checkbox, and while it is checked it
 * locks the host to a default value.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NLog;
using Sellano.vAnalytics.Config.Attributes;
using Sellano.vAnalytics.Config.Controls;
using Sellano.vAnalytics.Config.Interfaces;
using Sellano.vAnalytics.Config.Validation;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    [DeviceConfigView("VCS,PEXIP,MCU,CUCM,ZOOM,EXCHG,BJN", 1)]
    public partial class ApiConnectivitySettings : BaseDeviceSettingsControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Control name given to the dynamically added Office 365 checkbox, and the key used later
        /// to find it in panelConnectionSettings.Controls; if the checkbox was never added, those
        /// lookups fall back instead of failing.
        /// </summary>
        private const string UseExchangeOffice365 = "checkboxUseOffice365";
        /// <summary>
        /// Label texts and default host for the current infrastructure type; read by the Load
        /// handler and ExchangeTypeReset without a null check, so it must be set in Initialize
        /// first.
        /// </summary>
        private ApiSettingsMap CurrentInfrastructureApiSettings;
           
        public ApiConnectivitySettings()
        {
            InitializeComponent();
        }

        public override void Initialize(IManageConfigurations configManager, ICancellationManager cancellationManager)
        {
            // Assigned before base.Initialize runs, so the defaults already exist when the base
            // initialization and any later Load event use them.
            CurrentInfrastructureApiSettings = InfrastructureConfigManager.GetDefaultApiSettings(configManager.ShortInfrastructureType);

            base.Initialize(configManager, cancellationManager);
        }

        protected override void LoadValuesFromObject(Component component)
        {
            base.LoadValuesFromObject(component);
            txtAppServerUsername.Text = component.AppUsername;
            txtAppServerPassword.Text = component.AppPassword;
            txtAppServerHostIPURL.Text = component.AppServer;
            // SSL counts as on when no protocol is stored or when it matches "https" in any case:
            // null gives checked, "HTTPS" gives checked, "http" gives unchecked.
            checkboxUseSsl.Checked = string.IsNullOrEmpty(component.AppProtocol) || component.AppProtocol.ToLower().Equals("https");

            if (_configManager.ShortInfrastructureType == "EXCHG")
            {
                // Runs after the generic fields are filled, so the Office 365 checkbox state can
                // override the host's read-only lock through its CheckedChanged handler.
                LoadExchangeControls(component);
            }
        }

        protected override void AttachCustomControls()
        {
            if (_configManager.ShortInfrastructureType == "EXCHG") 
            {
                // The Exchange controls are added to the connection panel before the base attaches
                // its own custom controls.
                InitExchangeControls(panelConnectionSettings);
            }
            base.AttachCustomControls();
        }

        protected override void InitStages()
        {
            // The order here sets the stage order: connection settings first, credentials second.
            _stages.AddRange(new Panel[] { panelConnectionSettings, panelCredentialSettings });
        }

        /// <summary>
        /// Member names mirror the panel names so ActiveStage.Name can be mapped onto them; a name
        /// that does not map gives UnknownPanel.
        /// </summary>
        private enum ApiPanels
        {
            UnknownPanel,
            PanelConnectionSettings,
            PanelCredentialSettings
        };

        public override void PreserveCurrentStageData()
        {
            // Any stage name that maps to no member falls back to UnknownPanel, which reaches the
            // default case and throws.
            ApiPanels   activePanel =   EnumUtil.GetEnumValue(ActiveStage.Name, ApiPanels.UnknownPanel);
            switch (activePanel)
            {
                case ApiPanels.PanelConnectionSettings:
                    if (_configManager.ShortInfrastructureType == "EXCHG")
                    {
                        // For Exchange the SSL checkbox is hidden, so SSL is always passed as true
                        // instead of reading it, and the Office 365 choice is stored next.
                        _configManager.SetCurrentComponentAppServer(txtAppServerHostIPURL.Text, true);
                        SetExchangeControlsComponent();
                    }
                    else
                    {
                        _configManager.SetCurrentComponentAppServer(txtAppServerHostIPURL.Text, checkboxUseSsl.Checked);
                    }
                    break;

                case ApiPanels.PanelCredentialSettings:
                    _configManager.SetCurrentComponentAppServerCredentials(txtAppServerUsername.Text, txtAppServerPassword.Text);
                    break;

                default:
                    throw new NotSupportedException("The specified view is not supported yet");

            }

        }

        private void panelConnectionSettings_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Debug("panelConnectionSettings_Validating Validation started");
            // The token is taken before the slow checks so that, after each one, a cancelled
            // wizard throws instead of showing dialogs.
            var  cancellationToken    = _cancellationManager.GetCancellationTokenForCurrentThread();
            Logger.Debug("IsServerComponentDuplicate Validation started with txtDBServerHostIP: {0}, _configManager.CurrentComponent.Id: {1}, _configManager.CurrentComponent.ComponentType: {2}", 
                txtAppServerHostIPURL.Text, _configManager.CurrentComponent.Id, _configManager.CurrentComponent.ComponentType);
            var duplicateResult = Validator.IsServerComponentDuplicate(txtAppServerHostIPURL.Text, _configManager.CurrentComponent.Id, _configManager.CurrentComponent.ComponentType);
            Logger.Debug("IsServerComponentDuplicate Validation finished with {0} result", duplicateResult.IsValid);
            cancellationToken.ThrowIfCancellationRequested();
            // Case one: the host is flagged as a duplicate but no error text came back. This is
            // only a warning, so the user decides, and answering No cancels validation.
            if (!duplicateResult.ValidationErrorMessages.Any() && !duplicateResult.IsValid)
            {
                var warningMessageBox = new InfrastructureMessageBox
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_AppDuplicates_withParam,
                        _configManager.ShortInfrastructureType),
                    Title   = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_DuplicatesTitle,
                        _configManager.ShortInfrastructureType)
                };
                DialogResult userResponse = ShowMessage(string.Format(warningMessageBox.Message, txtAppServerHostIPURL.Text),
                    warningMessageBox.Title, MessageBoxButtons.YesNo);
                Logger.Debug("Error message box shown with following message : {0}. User response was {1}",
                    string.Format(warningMessageBox.Message, txtAppServerHostIPURL.Text), userResponse.ToString());
                if (userResponse == DialogResult.No)
                {
                    e.ErrorOccured();
                }
            }
            // Case two: any error messages stop validation. The error box is shown only when the
            // result is also invalid; otherwise validation is cancelled silently.
            if (duplicateResult.ValidationErrorMessages.Any())
            {
               
                if (!duplicateResult.IsValid)
                {
                    var messageBoxTitle = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle, _configManager.ShortInfrastructureType);
                    var messageText = string.Join("\n",  duplicateResult.ValidationErrorMessages);
                    Logger.Debug("Error message box shown with following message : {0}", messageText );
                    ShowError(messageText, messageBoxTitle);
                }
                e.ErrorOccured();
                return;
            }
          
            string hostname = txtAppServerHostIPURL.Text;
            string protocol =checkboxUseSsl.Checked ? "https" : "http";
            
            // The port comes from the "https_port" or "http_port" setting, chosen by the SSL
            // checkbox, with "80" as the default; if the value does not parse, TryParse leaves
            // portInt at 0.
            var port = InfrastructureConfigManager.GetSetting(string.Format("{0}_port", protocol), _configManager.ShortInfrastructureType, "80");
            int portInt;
            int.TryParse(port, out portInt);

            hostname = Regex.Replace(hostname, @"^.*://", string.Empty);  
            hostname = Regex.Replace(hostname, @":.*", string.Empty);
            // Writes the normalized host back on the UI thread, since this handler may run
            // elsewhere; the change raises TextChanged, which is wired to ResetValidationStatus.
            this.RunInUIThread(delegate { txtAppServerHostIPURL.Text = hostname; });

            Logger.Debug("Starting Validation IsAbleToConnect with host: {0} and port: {1}",hostname, portInt);
            var result = Validator.IsAbleToConnect(hostname, portInt);
            Logger.Debug("Validation IsAbleToConnect finished with {0} result.", result);
            cancellationToken.ThrowIfCancellationRequested();
            if (!result)
            {
                var validationErrorMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_ServerIsNotReachable_withParams3,
                        _configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,
                        _configManager.ShortInfrastructureType)
                };
                Logger.Debug("Validation IsAbleToConnect failed. Error message box shown");
                // The message template takes three values in order: component name, hostname and
                // port.
                ShowError(string.Format(validationErrorMessage.Message, _configManager.CurrentComponent.ComponentName, hostname, portInt), validationErrorMessage.Title);
                e.ErrorOccured();
            }
        }

        private void panelCredentialSettings_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Debug("panelCredentialSettings Validation started");
             var cancellationToken = _cancellationManager.GetCancellationTokenForCurrentThread();

            // The host and credentials are pushed into the current component first, because the
            // connection test builds its system object from that component, not from the text
            // boxes.
            _configManager.SetCurrentComponentAppServer(txtAppServerHostIPURL.Text);
            _configManager.SetCurrentComponentAppServerCredentials(txtAppServerUsername.Text, txtAppServerPassword.Text);
            Logger.Debug("PerformDoTestConnection Validation started with ComponentType: {0}", _configManager.ShortInfrastructureType);
            var performDoTestConnectionResult = Validator.PerformDoTestConnection(_configManager.CurrentComponent.GetViSystem(null, true));
            Logger.Debug("PerformDoTestConnection Validation finished. Result: {0}", performDoTestConnectionResult);
            cancellationToken.ThrowIfCancellationRequested();
            if (!performDoTestConnectionResult.Status)
            {
                Logger.Debug("Validation PerformDoTestConnection failed. Error message box shown");
                var validationErrorMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.Default),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,
                        _configManager.ShortInfrastructureType)
                };
                            
                if (performDoTestConnectionResult.HasErrors)
                {
                    // Error codes are checked in a fixed order: Unauthorized first, then
                    // DataPollError, then ApiCallError, and anything else last. The first code
                    // found picks the message, even if other codes are present.
                    if (performDoTestConnectionResult.ErrorMessages.Any(err => err.Code == TestConnectionStatus.ErrorCode.Unauthorized))
                    {
                        validationErrorMessage.Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_InvalidAPICredentials,
                            _configManager.ShortInfrastructureType);
                    }
                    else if (performDoTestConnectionResult.ErrorMessages.Any(err => err.Code == TestConnectionStatus.ErrorCode.DataPollError))
                    {
                        // For data poll failures the server's own message text is shown as it is,
                        // taken from the first error with that code.
                        validationErrorMessage.Message = performDoTestConnectionResult.ErrorMessages.First(error => error.Code == TestConnectionStatus.ErrorCode.DataPollError).Message;
                    }
                    else if (performDoTestConnectionResult.ErrorMessages.Any(err=>err.Code == TestConnectionStatus.ErrorCode.ApiCallError))
                    {
                        validationErrorMessage.Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnableToConnectNecessaryAPI, 
                            _configManager.ShortInfrastructureType);
                    }
                    else 
                    {
                        var errorMessage = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_Unknown_withParam,
                        _configManager.ShortInfrastructureType);
                        // For unknown codes, the text of the first error of any kind is put into
                        // the generic unknown-error template.
                        validationErrorMessage.Message = string.Format(errorMessage,
                         performDoTestConnectionResult.ErrorMessages.First().Message);
                    }
                }
                ShowError(validationErrorMessage.Message, validationErrorMessage.Title);
                e.ErrorOccured();
            }
        }

        private void txtAppServerHostIPURL_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty host shows the red asterisk and cancels; a non-empty one hides the
            // asterisk. The label is changed on the UI thread because validation may run off it.
            Validator.IsNotNullOrEmpty(txtAppServerHostIPURL.Text,
            () => { this.RunInUIThread(delegate { lblHostnameError.Visible = false; }); },
            () => { this.RunInUIThread(delegate { lblHostnameError.Visible = true; }); e.ErrorOccured(); Logger.Debug("Textbox txtAppServerHostIPURL was empty"); }
                );
        }

        /// <summary>
        /// Same empty-field rule as the host check, applied to the username asterisk.
        /// </summary>
        private void txtAppServerUsername_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Validator.IsNotNullOrEmpty(txtAppServerUsername.Text,
                () => { this.RunInUIThread(delegate { lblUsernameError.Visible = false; }); },
                () => { this.RunInUIThread(delegate { lblUsernameError.Visible = true; }); e.ErrorOccured(); Logger.Debug("Textbox txtAppServerUsername was empty"); }
             );
        }

        /// <summary>
        /// Same empty-field rule as the host check, applied to the password asterisk.
        /// </summary>
        private void txtAppServerPassword_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Validator.IsNotNullOrEmpty(txtAppServerPassword.Text,
                () => { this.RunInUIThread(delegate { lblPasswordError.Visible = false; }); },
                () => { this.RunInUIThread(delegate { lblPasswordError.Visible = true; }); e.ErrorOccured(); Logger.Debug("Textbox txtAppServerPassword was empty"); }
            );
        }

        /// <summary>
        /// Wired to text and checkbox changes so that any edit drops the earlier validation result
        /// for the stage.
        /// </summary>
        private void ResetValidationStatus(object sender, EventArgs e)
        {
            ResetStageValidationStatus();
        }

       private void APIConnectivitySettings_Load(object sender, EventArgs e)
        {
            // Each label is replaced only when the infrastructure gives a non-empty text, and a
            // colon is added; otherwise the designer text stays.
            if (!string.IsNullOrEmpty(CurrentInfrastructureApiSettings.DefaultApiHostnameLabel))
            {
                labelSystemHost.Text = string.Format("{0}:",CurrentInfrastructureApiSettings.DefaultApiHostnameLabel);
            }
            if (!string.IsNullOrEmpty(CurrentInfrastructureApiSettings.DefaultApiUsernameLabel))
            {
                labelSystemUsername.Text = string.Format("{0}:", CurrentInfrastructureApiSettings.DefaultApiUsernameLabel);
            }
            if (!string.IsNullOrEmpty(CurrentInfrastructureApiSettings.DefaultApiPasswordLabel))
            {
                labelSystemPassword.Text = string.Format("{0}:", CurrentInfrastructureApiSettings.DefaultApiPasswordLabel);
            }

            // The default host fills the box only when nothing was loaded, so a stored AppServer
            // value is kept.
            if (string.IsNullOrEmpty(txtAppServerHostIPURL.Text))
            {
                txtAppServerHostIPURL.Text = CurrentInfrastructureApiSettings.DefaultApiHostnameValue;
            }
        }

        /// <summary>
        /// CheckedChanged handler for the Office 365 checkbox. Once the control is created,
        /// checking it saves the typed host in Tag and puts the default host, or a hard-coded
        /// fallback, into the box, read-only. Unchecking puts the saved host back, or an empty
        /// string if none was saved.
        /// </summary>
        private void ExchangeTypeReset(object sender, EventArgs e)
        {
            var checkBox  = sender as CheckBox;
            if (Created)
            {
                if (checkBox != null && checkBox.Checked)
                {
                    txtAppServerHostIPURL.Tag = txtAppServerHostIPURL.Text;
                    txtAppServerHostIPURL.Text = !string.IsNullOrEmpty(CurrentInfrastructureApiSettings.DefaultApiHostnameValue) ? CurrentInfrastructureApiSettings.DefaultApiHostnameValue : "portal.office.com";
                    txtAppServerHostIPURL.ReadOnly = true;
                }
                else
                {
                    txtAppServerHostIPURL.Text = txtAppServerHostIPURL.Tag != null ? txtAppServerHostIPURL.Tag.ToString() : string.Empty;
                    txtAppServerHostIPURL.ReadOnly = false;
                }
            }
            else
            {
                // Before the control is created, as while values load, only the read-only lock
                // follows the checkbox, so the loaded host text is not overwritten or saved.
                txtAppServerHostIPURL.ReadOnly = checkBox != null && checkBox.Checked;
            }
        }

        private void LoadExchangeControls(Component component)
        {
            // The stored Exchange type is applied only when a host already exists; a new component
            // keeps the checkbox's default of checked.
            if (panelConnectionSettings.Controls.ContainsKey(UseExchangeOffice365) && !string.IsNullOrEmpty(component.AppServer))
            {
                ((CheckBox)(panelConnectionSettings.Controls[UseExchangeOffice365])).Checked = component.IsExchangeOffice365;
            }
        }

        private void SetExchangeControlsComponent()
        {
            // Reports false when the Office 365 checkbox was never added to the panel.
            var  useExchange365Checked = panelConnectionSettings.Controls.ContainsKey(UseExchangeOffice365) ? ((CheckBox)(panelConnectionSettings.Controls[UseExchangeOffice365])).Checked : false;
            _configManager.SetCurrentComponentExchangeType(useExchange365Checked);
        }

        private void InitExchangeControls(Panel panel)
        {
            if (panel == null)
            {
                return;
            }

            // The SSL controls are looked up by their designer names and hidden, and their
            // positions are reused for the Office 365 controls.
            var  sslControls     = new  { checkbox = panel.Controls["checkboxUseSsl"], label = panel.Controls["labelUseSsl"] };
            sslControls.checkbox.Visible = false;
            sslControls.label.Visible    = false;
           
            var exchangeLabel = new Label
            {
                CausesValidation = false,
                Font = new Font("Calibri", 10.17801F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))),
                Size = new System.Drawing.Size(193, 17),
                Location = new Point(sslControls.label.Location.X,sslControls.label.Location.Y),
                TabIndex = panel.TabIndex + 1,
                TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                Visible = true,
                Name = "lblUseOffice365",
                Text = "Use Office 365:"
            };

            // Checked is set in the initializer before any handler is attached, so setting it
            // raises no ResetValidationStatus or ExchangeTypeReset.
            var office365CheckBox = new CheckBox
            {
                CausesValidation = false,
                Location = new Point(sslControls.checkbox.Location.X, sslControls.checkbox.Location.Y),
                Size = new Size(15, 14),
                TabIndex = panel.TabIndex + 1,
                UseVisualStyleBackColor = true,
                Visible = true,
                Name = UseExchangeOffice365,
                Checked = true
            };

            // The host box is locked here to match the checkbox's starting state, since no
            // CheckedChanged event fires for it.
            if (office365CheckBox.Checked)
            {
                txtAppServerHostIPURL.ReadOnly = true;
            }

            var validationIcons = GetValidationIcons(panel);

            foreach (var icon in validationIcons)
            {
                var point = icon.Location;
                // Icons at or above the checkbox's top edge move below it. With the checkbox at Y
                // 77 and height 14, an icon at Y 60 moves to 77 + 14 + 12 = 103, while one at Y 93
                // stays.
                if (point.Y <= office365CheckBox.Location.Y)
                {
                    icon.Location = new Point(icon.Location.X, office365CheckBox.Location.Y + office365CheckBox.Size.Height + 12);
                }
            }
            
            // ResetValidationStatus is attached before ExchangeTypeReset, so it runs first on
            // every toggle.
            office365CheckBox.CheckedChanged += ResetValidationStatus;
            office365CheckBox.CheckedChanged += ExchangeTypeReset;
            panel.Controls.Add(exchangeLabel);
            panel.Controls.Add(office365CheckBox);
        }
    }
}

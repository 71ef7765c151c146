using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    public partial class StepComponent : UserControl, IInitialize
    {
        /// <summary>
        /// Raised at the end of PostDuplicationValidationSaveSteps, after the component has been
        /// saved on the server and the buttons are re-enabled.
        /// </summary>
        public event EventHandler SaveClicked;

        /// <summary>
        /// Raised by cmdCancel_Click only when no validation is running; a click during validation
        /// cancels the validation instead.
        /// </summary>
        public event EventHandler CancelClicked;

        private IManageConfigurations _configManager;
        /// <summary>
        /// Collects the tasks started for app validation by btnValidate_Click; database validation
        /// tasks are started without being added here.
        /// </summary>
        private readonly List<Task> _validationTasks = new List<Task>();
        /// <summary>
        /// The next five fields hold credentials remembered from the last successful save;
        /// LoadValuesFromObject uses them to fill blank fields of the next component loaded.
        /// </summary>
        private string _appsuserName;
        private string _appsPassword;
        private string _dbHost;
        private string _dbUserName;
        private string _dbPassword;
        /// <summary>
        /// True only when every visible settings group has passed validation; CheckValidations
        /// recomputes it just before saving, and the value is passed to
        /// SaveCurrentComponentOnServer.
        /// </summary>
        private bool _validated;
        private bool _appSettingsValidated;
        private bool _dbSettingsValidated;
        /// <summary>
        /// Set while an app or database validation is in flight, so Cancel knows to stop that
        /// validation rather than leave the page.
        /// </summary>
        private bool _validationRunning;
        /// <summary>
        /// Checked by the completion callbacks so that a result arriving after Cancel leaves no
        /// success or error icon and sets no validated flag.
        /// </summary>
        private bool _cancelValidation;
        /// <summary>
        /// Id of the loaded component, passed to the duplicate check so that the component's own
        /// stored entry is excluded when the code compares server names.
        /// </summary>
        private long _currentCompId;
        /// <summary>
        /// A format string with one placeholder for the host, filled in by SetLinkStyle; while it
        /// is blank the host box neither shows a tooltip link nor navigates.
        /// </summary>
        private string _currentCompAdminURLFormat;
        private Component _currentComponent;
        /// <summary>
        /// A fresh source and token are made on every Validate click, so cancelling one run cannot
        /// affect the next.
        /// </summary>
        private CancellationToken _cancellationToken;
        private CancellationTokenSource _cancellationTokenSource;

        public StepComponent()
        {
            InitializeComponent();
            // These handlers are wired here rather than in the designer code; the port and calls
            // boxes accept digits only, and the app host and credential boxes feed the mirrored
            // database fields.
            txtDBServerPort.KeyPress += txtDBServerPort_KeyPress;
            txtAppServerHostIPURL.TextChanged += txtAppServerHostIPURL_TextChanged;
            txtAcanoMax720pCalls.KeyPress += txtAcanoMax720pCalls_KeyPress;
            txtAppServerUsername.TextChanged += txtAppServerUsername_TextChanged;
            txtAppServerPassword.TextChanged += txtAppServerPassword_TextChanged;
        }

        /// <summary>
        /// Mirrors the app password into the database password only while both groups are shown and
        /// the user has not chosen separate database credentials.
        /// </summary>
        private void txtAppServerPassword_TextChanged(object sender, EventArgs e)
        {
            if (grpAppSettings.Visible && grpDBSettings.Visible && !chkSpecifyDBCredentials.Checked)
            {
                txtDBServerPassword.Text = txtAppServerPassword.Text;
            }
        }

        private void txtAppServerUsername_TextChanged(object sender, EventArgs e)
        {
            if (grpAppSettings.Visible && grpDBSettings.Visible && !chkSpecifyDBCredentials.Checked)
            {
                txtDBServerUsername.Text = txtAppServerUsername.Text;
            }
        }

        private void txtAcanoMax720pCalls_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass through so the field can still be edited;
            // any other non-digit key is swallowed by setting Handled.
            if (!Char.IsControl(e.KeyChar)
                && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called each time the page is shown: it fills the type list once, resets every field and
        /// group, and then loads either a stored component (Id not 0) or only the type, name and
        /// description of a new one.
        /// </summary>
        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
            LoadComponentTypes();
            CleanUpControls();

            // Runs after CleanUpControls because loading values can show groups; this hides them
            // all again before the real component decides what is visible.
            ResetUIAndResize();

            // With no current component the page stays blank, showing only the type selector and
            // the name fields.
            if (_configManager.CurrentComponent == null)
                return;
            //load details for edit
            if (_configManager.CurrentComponent.Id != 0)
                LoadValuesFromObject(_configManager.CurrentComponent);
            else
                LoadGeneralComponentInfo(_configManager.CurrentComponent.ComponentType,
                                         _configManager.CurrentComponent.ComponentName,
                                         _configManager.CurrentComponent.ComponentDescription);
        }

        /// <summary>
        /// Used for an unsaved component, which has Id 0; setting the type text to a matching item
        /// selects it, and the selection handler then shows the groups for that type.
        /// </summary>
        private void LoadGeneralComponentInfo(string componentType, string componentName, string componentDescription)
        {
            //for template
            cmbComponentType.Text = componentType;
            txtComponentName.Text = componentName;
            txtComponentDescription.Text = componentDescription;
        }

        private void LoadComponentTypes()
        {
            // The list is filled only on the first Initialize, so types are not added twice when
            // the page is revisited.
            if (cmbComponentType.Items.Count > 0)
                return;
            var allowedTypes = _configManager.GetAllowedComponentTypes();
            allowedTypes.ForEach(x => { cmbComponentType.Items.Add(x); });
        }

        private void CleanUpControls()
        {
            // Loading an empty Component clears the fields and flags; blank credential fields fall
            // back to any remembered credentials.
            LoadValuesFromObject(new Component());
        }

        /// <summary>
        /// Copies a component into the controls, clears all three validated flags, and shows the
        /// database, TMS and Acano groups that the component's type calls for.
        /// </summary>
        private void LoadValuesFromObject(Component component)
        {
            _currentComponent = component;
            _currentCompId = component.Id;
            _validated = false;
            _appSettingsValidated = false;
            _dbSettingsValidated = false;

            txtAppServerHostIPURL.Text = component.AppServer;
            // A blank stored value falls back to the remembered credential from the last save;
            // with nothing remembered the box receives null and shows empty.
            txtAppServerPassword.Text = string.IsNullOrWhiteSpace(component.AppPassword)
                                            ? _appsPassword
                                            : component.AppPassword;
            txtAppServerUsername.Text = string.IsNullOrWhiteSpace(component.AppUsername)
                                            ? _appsuserName
                                            : component.AppUsername;
            txtComponentName.Text = component.ComponentName;
            txtComponentDescription.Text = component.ComponentDescription;
            txtDatabaseName.Text = component.DatabaseName;
            txtDBServerHostIP.Text = string.IsNullOrWhiteSpace(component.DatabaseServer)
                                         ? _dbHost
                                         : component.DatabaseServer;
            txtDBServerInstance.Text = component.DatabaseInstance;
            txtDBServerPassword.Text = string.IsNullOrWhiteSpace(component.DBPassword)
                                           ? _dbPassword
                                           : component.DBPassword;
            txtDBServerPort.Text = component.DatabasePort;
            txtDBServerUsername.Text = string.IsNullOrWhiteSpace(component.DBUserName)
                                           ? _dbUserName
                                           : component.DBUserName;
            cmbComponentType.Text = component.ComponentType;
            // With no stored protocol the box shows the default label HTTP/S; a successful app
            // validation replaces it with the protocol the manager reports.
            txtConnectionType.Text = component.AppProtocol ?? "HTTP/S";
            chkTmsEndpointSync.Checked = component.TMSEndpointSync;

            // A null AcanoIsEdgeOnly counts as false.
            chkAcanoIsEdgeOnly.Checked = component.AcanoIsEdgeOnly.HasValue && component.AcanoIsEdgeOnly.Value;
            txtAcanoURL.Text = component.Token;
            txtCDRForwardURL.Text = component.CDRForwardUrl;
            // CDR forwarding starts checked only for a non-edge component that already has a
            // forward URL, matching the rule in chkAcanoIsEdgeOnly_CheckedChanged.
            chkCDRForwardURL.Checked = !chkAcanoIsEdgeOnly.Checked && !String.IsNullOrWhiteSpace(component.CDRForwardUrl);

            cmbAcanoServerTypes.Text = component.AcanoServerType;
            // A null limit leaves the box empty, which SetAcano720pCalls then turns into a call
            // count of 0.
            txtAcanoMediaTokenLimit.Text = component.AcanoMediaTokenLimit.HasValue ? component.AcanoMediaTokenLimit.Value.ToString() : "";
            // Derives the 720p call count from the token limit just loaded, for example 3000
            // tokens / 24 = 125 calls.
            SetAcano720pCalls();

            // ShowDBServerSettings uses the current visibility of grpAppSettings to choose between
            // the stacked and stand-alone layouts.
            if (_configManager.ShowDatabaseFields(cmbComponentType.Text))
            {
                ShowDBServerSettings();
            }
            else
            {
                // For types without database fields, the separate-credentials box is cleared so
                // that ValidateAllUserInputs does not demand database inputs.
                chkSpecifyDBCredentials.Checked = false;
            }

            if (_configManager.ShowTMSSyncOptions(cmbComponentType.Text))
            {
                ShowTMSSyncOptions();
            }

            ShowAcanoCapacityOptions();
        }

        /// <summary>
        /// Hides every group, status icon and error marker; the caller decides afterwards which
        /// groups to show again.
        /// </summary>
        private void ResetUIAndResize()
        {
            iconError1.Visible = false;
            iconError2.Visible = false;
            iconSuccess1.Visible = false;
            iconSuccess2.Visible = false;

            grpAppSettings.Visible = false;
            grpDBSettings.Visible = false;
            grpTMSSyncOptions.Visible = false;
            grpAcanoOptions.Visible = false;
            grpAcanoCapacity.Visible = false;

            ClearValidationErrorMessages();
        }

        private void ShowAppServerSettings()
        {
            grpAppSettings.Visible = true;
        }

        /// <summary>
        /// Shows the database group either stacked below the app group with fields mirrored from
        /// it, or in the app group's place as a stand-alone form with every field editable.
        /// </summary>
        private void ShowDBServerSettings()
        {
            grpDBSettings.Visible = true;

            if (grpAppSettings.Visible)
            {
                //if AppSettings is also visible, then autopopulate username/pwd and give option to change if different
                grpDBSettings.Top = grpAppSettings.Bottom + 1;
                // Fills the mirror only when the database username is blank, so values the user
                // typed or that were loaded are kept.
                if (String.IsNullOrWhiteSpace(txtDBServerUsername.Text))
                {
                    txtDBServerUsername.Text = txtAppServerUsername.Text;
                    txtDBServerPassword.Text = txtAppServerPassword.Text;
                    txtDBServerHostIP.Text = txtAppServerHostIPURL.Text;
                }

                chkSpecifyDBCredentials.Visible = true;
                // The separate-credentials box starts checked if the host, username or password
                // already differ from the app values; for example, a stored database host
                // differing from the app host leaves all three fields editable.
                chkSpecifyDBCredentials.Checked = txtDBServerUsername.Text != txtAppServerUsername.Text
                                                  || txtDBServerPassword.Text != txtAppServerPassword.Text
                                                  || txtDBServerHostIP.Text != txtAppServerHostIPURL.Text;

                //enable only if we are explicitly specifying diff. credentials
                txtDBServerUsername.Enabled = chkSpecifyDBCredentials.Checked;
                txtDBServerHostIP.Enabled = chkSpecifyDBCredentials.Checked;
                txtDBServerPassword.Enabled = chkSpecifyDBCredentials.Checked;
                // In the stacked layout the instance name cannot be edited, whatever the checkbox
                // state.
                txtDBServerInstance.Enabled = false;
            }
            else
            {
                //if DBSettings is stand alone, then show Host/Port/Instance and user/pwd
                grpDBSettings.Top = grpAppSettings.Top;
                chkSpecifyDBCredentials.Visible = false;
                txtDBServerUsername.Enabled = true;
                txtDBServerHostIP.Enabled = true;
                txtDBServerPassword.Enabled = true;
                txtDBServerInstance.Enabled = true;
            }

            //for DB name, if type is Vbrick/Lync, then show as blank, default it for other types
            txtDatabaseName.ReadOnly = false;
            // The database name is reloaded from the current component each time, overriding
            // anything typed before the type changed.
            txtDatabaseName.Text = _currentComponent.DatabaseName;
            // SysDef.DescToType maps the displayed type text to a type code; VBRICK has no cue
            // text because ValidateDBServerUserInput requires a database name for it.
            if (SysDef.DescToType(cmbComponentType.Text) == "VBRICK")
            {
                txtDatabaseName.Cue = "";
            }
            else if (SysDef.DescToType(cmbComponentType.Text) == "LYNC")
            {
                // LYNC uses no database name, so the box is cleared and locked.
                txtDatabaseName.Text = String.Empty;
                txtDatabaseName.ReadOnly = true;
            }
            else
            {
                txtDatabaseName.Cue = "leave blank if default";
            }
        }

        private void ShowTMSSyncOptions()
        {
        }

        /// <summary>
        /// Called only after a successful app validation, because the URL shown comes from the
        /// manager for the validated component; the group is placed just under the capacity group.
        /// </summary>
        private void ShowAcanoOptions()
        {
            if (SysDef.DescToType(cmbComponentType.Text) == "ACANO")
            {
                grpAcanoOptions.Visible = true;
                txtAcanoURL.Text = _configManager.GetAcanoURL(chkAcanoIsEdgeOnly.Checked);
                grpAcanoOptions.Top = grpAcanoCapacity.Bottom + 2;
            }
        }

        private void ShowAcanoCapacityOptions()
        {
            // The capacity group shares its slot with the database group's stacked position, 2
            // pixels below the app group.
            if (SysDef.DescToType(cmbComponentType.Text) == "ACANO")
            {
                grpAcanoCapacity.Visible = true;
                grpAcanoCapacity.Top = grpAppSettings.Bottom + 2;
            }
        }

        private void txtAppServerHostIPURL_TextChanged(object sender, EventArgs e)
        {
            // Trims spaces as the user types, so a host such as " host " is stored as "host".
            txtAppServerHostIPURL.Text = txtAppServerHostIPURL.Text.Trim();
            // A disabled database host means the mirroring mode of ShowDBServerSettings, so the
            // app host is copied across.
            if (grpDBSettings.Visible && !txtDBServerHostIP.Enabled) //then, this isn't editable by user
            {
                txtDBServerHostIP.Text = txtAppServerHostIPURL.Text;
            }
        }

        private void txtAppServerHostIPURL_MouseEnter(object sender, EventArgs e)
        {
            // Without a host or an admin URL format there is no link, so the tooltip is cleared
            // instead of showing a stale one.
            if (string.IsNullOrWhiteSpace(txtAppServerHostIPURL.Text)
                || string.IsNullOrWhiteSpace(_currentCompAdminURLFormat))
            {
                toolTip1.SetToolTip(txtAppServerHostIPURL, "");
                return;
            }
            var toolTip = "Click to navigate to infrastructure administration portal: "
                          + string.Format(_currentCompAdminURLFormat, txtAppServerHostIPURL.Text.Trim(new char[] { '/' }));
            toolTip1.SetToolTip(txtAppServerHostIPURL, toolTip);
        }

        private void txtAppServerHostIPURL_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtAppServerHostIPURL.Text)
                || string.IsNullOrWhiteSpace(_currentCompAdminURLFormat))
                return;
            try
            {
                var urlToLaunch = string.Format(_currentCompAdminURLFormat,
                                                txtAppServerHostIPURL.Text.Trim(new char[] { '/' }));
                // The URL is handed to the shell, which opens it with the default handler; a
                // failure is reported in the error dialog rather than thrown.
                var psi = new ProcessStartInfo(urlToLaunch);
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                ShowError(ex, "Navigation was unsuccessful with the following message:");
            }
        }

        private void txtAppServerHostIPURL_MouseHover(object sender, EventArgs e)
        {
        }

        private void txtDBServerPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsControl(e.KeyChar)
                && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
            return;
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // During a validation Cancel only stops that run and restores the buttons; the page is
            // left only by a click made while nothing is running.
            if (_validationRunning)
            {
                // The token is cancelled before the flag is set; a pool thread already inside a
                // blocking manager call still finishes it, but its callback is then skipped.
                _cancellationTokenSource.Cancel();
                _cancelValidation = true;
                lblValidWait.Visible = false;
                iconProgress.Visible = false;
                btnValidate.Enabled = true;
                cmdSave.Enabled = true;
                cmdSyncNow.Enabled = true;
                _validationRunning = false;
                return;
            }

            CancelClicked(sender, e);
        }

        /// <summary>
        /// Asks the manager for the admin URL format of the selected type and styles the host box
        /// as a link (blue, underlined) only when a format exists.
        /// </summary>
        private void SetLinkStyle()
        {
            _currentCompAdminURLFormat = _configManager.GetComponentAdminURLFormat(cmbComponentType.Text);
            if (string.IsNullOrWhiteSpace(_currentCompAdminURLFormat))
            {
                txtAppServerHostIPURL.ForeColor = Color.FromArgb(0, 0, 0);
                txtAppServerHostIPURL.Font = new Font(txtAppServerHostIPURL.Font,
                                                      FontStyle.Regular);
            }
            else
            {
                txtAppServerHostIPURL.ForeColor = Color.FromArgb(0, 0, 255);
                txtAppServerHostIPURL.Font = new Font(txtAppServerHostIPURL.Font,
                                                      FontStyle.Underline);
            }
        }

        /// <summary>
        /// A type change hides everything first, then shows only the groups the manager allows for
        /// the new type; clearing the selection (index -1) leaves all groups hidden.
        /// </summary>
        private void comboBoxSystemType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetUIAndResize();
            if (cmbComponentType.SelectedIndex == -1)
                return;
            if (_configManager.ShowAppServerFields(cmbComponentType.Text))
                ShowAppServerSettings();

            if (_configManager.ShowDatabaseFields(cmbComponentType.Text))
                ShowDBServerSettings();

            if (_configManager.ShowTMSSyncOptions(cmbComponentType.Text))
                ShowTMSSyncOptions();

            // Always called; the method itself shows the capacity group for ACANO only.
            ShowAcanoCapacityOptions();
        }

        private void chkTmsEndpointSync_CheckedChanged(object sender, EventArgs e)
        {
            // The TMS sync choice goes straight to the manager as soon as it is toggled, not at
            // save time.
            _configManager.SetCurrentComponentTMSSyncSetting(chkTmsEndpointSync.Checked);
        }

        private void cmdSyncNow_Click(object sender, EventArgs e)
        {
            try
            {
                // The sync result string is shown to the user; any exception is reported in the
                // error dialog.
                var result = _configManager.SyncTMS();
                MessageBox.Show(result);
            }
            catch (Exception ex)
            {
                ShowError(ex, "Sync was unsuccessful with the following message:");
            }
        }

        private void ClearValidationErrorMessages()
        {
            lblNavError.Visible = false;
            lblError1.Visible = false;
            lblError2.Visible = false;
            lblError3.Visible = false;
            lblError4.Visible = false;
            lblError5.Visible = false;
            lblError6.Visible = false;
            lblError7.Visible = false;
            lblError8.Visible = false;
            lblError9.Visible = false;
            lblError10.Visible = false;
            lblError11.Visible = false;
            lblErrorMessage.Visible = false;
        }

        /// <summary>
        /// Shows the marker and fails for blank or whitespace text, or for text that exactly
        /// matches one of invalidValues; a null list skips that second test.
        /// </summary>
        private bool ValidateTextInput(TextBox txtBox, Label lblError, IEnumerable<string> invalidValues = null)
        {
            if (string.IsNullOrWhiteSpace(txtBox.Text))
            {
                lblError.Visible = true;
                return false;
            }

            if (invalidValues != null && invalidValues.Contains(txtBox.Text))
            {
                lblError.Visible = true;
                return false;
            }

            return true;
        }

        private bool ValidateDropdownInput(ComboBox cmbBox, Label lblError)
        {
            if (cmbBox.SelectedIndex == -1)
            {
                lblError.Visible = true;
                return false;
            }

            return true;
        }

        private bool ValidateComponentUserInput()
        {
            bool valid = true;
            // Each check is evaluated before "&& valid", so every failing field shows its marker
            // at once instead of stopping at the first failure.
            valid = ValidateTextInput(txtComponentName, lblError2, null) && valid;
            valid = ValidateDropdownInput(cmbComponentType, lblError1) && valid;

            return valid;
        }

        private bool ValidateAppServerUserInput()
        {
            bool valid = true;

            valid = ValidateTextInput(txtAppServerHostIPURL, lblError3, null) && valid;
            valid = ValidateTextInput(txtAppServerUsername, lblError4, null) && valid;
            valid = ValidateTextInput(txtAppServerPassword, lblError5, null) && valid;
            if ( grpAcanoCapacity.Visible )
            {
                valid = ValidateDropdownInput(cmbAcanoServerTypes, lblError10) && valid;
                // "0" is rejected so that a component cannot be saved with no call capacity; "00"
                // is not in the list and passes this test.
                valid = ValidateTextInput(txtAcanoMax720pCalls, lblError11, new string[] { "0" }) && valid;
            }

            return valid;
        }

        private bool ValidateDBServerUserInput()
        {
            bool valid = true;

            valid = ValidateTextInput(txtDBServerHostIP, lblError6, null) && valid;
            valid = ValidateTextInput(txtDBServerUsername, lblError7, null) && valid;
            valid = ValidateTextInput(txtDBServerPassword, lblError8, null) && valid;
            if (SysDef.DescToType(cmbComponentType.Text) == "VBRICK")
            {
                valid = ValidateTextInput(txtDatabaseName, lblError9, null) && valid;
            }

            return valid;
        }

        /// <summary>
        /// Checks run in order (general, then app, then database) and stop at the first failing
        /// group, so markers appear only for that group.
        /// </summary>
        private bool ValidateAllUserInputs()
        {
            if (!ValidateComponentUserInput())
                return false;
            if (grpAppSettings.Visible && !ValidateAppServerUserInput())
                return false;
            // Database fields are checked when they are shown stand-alone or when the user chose
            // separate credentials; otherwise they copy the app values, which were already
            // checked.
            if (!grpAppSettings.Visible || chkSpecifyDBCredentials.Checked)
            {
                if (!ValidateDBServerUserInput())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A hidden group counts as validated; for example, with only the app group visible,
        /// _validated equals _appSettingsValidated.
        /// </summary>
        private void CheckValidations()
        {
            _validated = true;
            if (grpAppSettings.Visible && !_appSettingsValidated)
            {
                _validated = false;
                return;
            }
            if (grpDBSettings.Visible && !_dbSettingsValidated)
            {
                _validated = false;
                return;
            }
        }

        /// <summary>
        /// Callback type for the duplicate check: an exception if the check failed, warning true
        /// when a duplicate was found, and the server name for the prompt.
        /// </summary>
        private delegate void DuplicationCheckCompleted(Exception ex, bool warning, string serverName);

        private delegate void ValidationCompleted(Exception ex);

        /// <summary>
        /// Runs on a pool thread; the blocking manager call happens there and the callback is
        /// always invoked on the UI thread through parent.Invoke.
        /// </summary>
        private async Task RunServerDuplicationCheck(string serverName,
                                                     string compType,
                                                     long compId,
                                                     DuplicationCheckCompleted callback,
                                                     StepComponent parent)
        {
            try
            {
                var success = _configManager.CheckDuplicateServerSettings(serverName, compId, compType);
                // The manager reports success when no duplicate was found, so the callback's
                // warning is its negation.
                parent.Invoke(new MethodInvoker(() => { callback.Invoke(null, !success, serverName); }));
            }
            catch (Exception ex)
            {
                parent.Invoke(new MethodInvoker(
                                  () =>
                                      {
                                          callback.Invoke(ex, false, serverName);
                                      }
                                  ));
            }
        }

        /// <summary>
        /// A duplicate prompts the user; answering Yes clears the warning so saving continues,
        /// answering No ends the save without an error dialog.
        /// </summary>
        private void AppServerDuplicationCheckCompletedCallBack(Exception ex, bool warning, string serverName)
        {
            if (ex == null)
            {
                if (warning)
                {
                    var res = MessageBox.Show(this, ("App Server (" + serverName + ") is already in use for another infrastructure. Do you wish to continue saving?"), "Duplicate found", MessageBoxButtons.YesNo);
                    warning = res == DialogResult.No;
                }
            }

            // With no exception and no remaining warning, the database server is checked next if
            // its group is shown; otherwise the save proceeds directly.
            if (ex == null && !warning)
            {
                if (grpDBSettings.Visible)
                {
                    var server = txtDBServerHostIP.Text;
                    var compType = cmbComponentType.Text;
                    Task.Factory.StartNew(() => RunServerDuplicationCheck(server,
                                                           compType,
                                                           _currentCompId,
                                                           DBServerDuplicationCheckCompletedCallBack,
                                                           this));
                }
                else
                {
                    PostDuplicationValidationSaveSteps();
                }
                return;
            }

            // Reached after an exception or a No answer: the progress indicators are hidden and
            // all buttons are re-enabled so the user can edit and retry.
            lblCheckingDuplicates.Visible = false;
            iconProgress.Visible = false;
            cmdSave.Enabled = true;
            btnValidate.Enabled = true;
            cmdCancel.Enabled = true;
            cmdSyncNow.Enabled = true;
            // The error dialog is shown only for an exception; a No answer to the duplicate prompt
            // has already informed the user.
            if (!warning)
                ShowError(ex, "Validation was unsuccessful with the following message:");
        }

        /// <summary>
        /// The last link of the duplicate chain; it continues to the save or stops, following the
        /// same Yes/No and exception rules as the app-server callback.
        /// </summary>
        private void DBServerDuplicationCheckCompletedCallBack(Exception ex, bool warning, string serverName)
        {
            if (ex == null)
            {
                if (warning)
                {
                    var res = MessageBox.Show(this, ("DB Server (" + serverName + ") is already in use for another infrastructure. Do you wish to continue saving?"), "Duplicate found", MessageBoxButtons.YesNo);
                    warning = res == DialogResult.No;
                }
            }

            if (ex == null && !warning)
            {
                PostDuplicationValidationSaveSteps();
                return;
            }

            lblCheckingDuplicates.Visible = false;
            iconProgress.Visible = false;
            cmdSave.Enabled = true;
            btnValidate.Enabled = true;
            cmdCancel.Enabled = true;
            cmdSyncNow.Enabled = true;
            if (!warning)
                ShowError(ex, "Validation was unsuccessful with the following message:");
        }

        /// <summary>
        /// Starts the duplicate chain with the app server when its group is shown, since that
        /// callback chains on to the database check; otherwise it checks only the database server.
        /// </summary>
        private void ValidateServerDuplications()
        {
            if (grpAppSettings.Visible)
            {
                var server = txtAppServerHostIPURL.Text;
                var compType = cmbComponentType.Text;
                Task.Factory.StartNew(() => RunServerDuplicationCheck(server,
                                                       compType,
                                                       _currentCompId,
                                                       AppServerDuplicationCheckCompletedCallBack,
                                                       this));
            }

            else if (grpDBSettings.Visible)
            {
                var server = txtDBServerHostIP.Text;
                var compType = cmbComponentType.Text;
                Task.Factory.StartNew(() => RunServerDuplicationCheck(server,
                                                       compType,
                                                       _currentCompId,
                                                       DBServerDuplicationCheckCompletedCallBack,
                                                       this));
            }
        }

        /// <summary>
        /// Runs on the UI thread at the end of the duplicate chain and performs the real save, then
        /// restores the buttons and raises SaveClicked.
        /// </summary>
        private void PostDuplicationValidationSaveSteps()
        {
            lblCheckingDuplicates.Visible = false;
            // DoEvents lets the hidden label repaint before the blocking prompt and server calls.
            Application.DoEvents();
            iconProgress.Visible = false;
            CheckValidations();
            // If any visible group is unvalidated the user is asked whether to save anyway; No
            // re-enables the buttons and returns without saving, and Yes saves with validated
            // false.
            if (!_validated && DialogResult.No ==
                MessageBox.Show(
                    "Inputs must be (re)validated before each Save. Do you wish to save this component in Disabled state? Click No to return to the form, validate the inputs and save again.",
                    "Warning", MessageBoxButtons.YesNo))
            {
                cmdSave.Enabled = true;
                btnValidate.Enabled = true;
                cmdCancel.Enabled = true;
                cmdSyncNow.Enabled = true;
                return;
            }

            // Validation already pushed these values to the manager, so they are pushed here only
            // for groups that were not validated.
            if (!_appSettingsValidated && grpAppSettings.Visible)
            {
                _configManager.SetCurrentComponentAppServer(txtAppServerHostIPURL.Text);
                _configManager.SetCurrentComponentAppServerCredentials(txtAppServerUsername.Text,
                                                                       txtAppServerPassword.Text);
            }

            if (!_dbSettingsValidated && grpDBSettings.Visible)
            {
                _configManager.SetCurrentComponentDBServerSettings(txtDBServerHostIP.Text,
                                                                   txtDBServerPort.Text);
                _configManager.SetCurrentComponentDBInstanceSettings(txtDBServerInstance.Text,
                                                                     txtDatabaseName.Text,
                                                                     txtDBServerUsername.Text,
                                                                     txtDBServerPassword.Text,
                                                                     DbAuthenticationType.SQLServer);
            }
            if (grpAcanoCapacity.Visible)
            {
                // The token limit saved is the text derived as 720p calls × 24, for example 250
                // calls saved as 6000.
                _configManager.SetCurrentComponentAcanoCapacitySetting(cmbAcanoServerTypes.Text, txtAcanoMediaTokenLimit.Text, chkAcanoIsEdgeOnly.Checked);
            }

            if (grpAcanoOptions.Visible)
            {
                // A null forward URL is passed when forwarding is unchecked, even if the hidden
                // box still holds text.
                _configManager.SetCurrentComponentAcanoSetting(chkCDRForwardURL.Checked ? txtCDRForwardURL.Text : null);
            }
            Application.DoEvents();
            iconProgress.Visible = true;
            _configManager.SaveCurrentComponentGeneralInfo(cmbComponentType.Text, txtComponentName.Text,
                                                           txtComponentDescription.Text);
            // The save happens before credentials are remembered, so credentials are remembered
            // only after these calls return.
            _configManager.SaveCurrentComponentOnServer(_validated);
            //save successful, then remember the username
            iconProgress.Visible = false;
            // Remembered credentials belong to this control instance and fill blank fields in the
            // next LoadValuesFromObject.
            if (grpAppSettings.Visible && chkRememberAppsCredentials.Visible && chkRememberAppsCredentials.Checked)
            {
                _appsuserName = txtAppServerUsername.Text;
                _appsPassword = txtAppServerPassword.Text;
            }

            if (grpDBSettings.Visible && chkRememberDBCredentials.Visible && chkRememberDBCredentials.Checked)
            {
                _dbHost = txtDBServerHostIP.Text;
                _dbUserName = txtDBServerUsername.Text;
                _dbPassword = txtDBServerPassword.Text;
            }
            Application.DoEvents();
            cmdSave.Enabled = true;
            btnValidate.Enabled = true;
            cmdCancel.Enabled = true;
            cmdSyncNow.Enabled = true;
            SaveClicked(this, null);
        }

        /// <summary>
        /// For type code DMA, appends port 8443 when the host contains no colon: "dma1" becomes
        /// "dma1:8443", while "dma1:9443" or any other text with a colon is left as it is.
        /// </summary>
        private void SetDMAHostName( )
        {
            // if (intrastructure type is DMA && there are no ports mentioned)
            if (SysDef.DescToType(cmbComponentType.Text) == "DMA")
            {
                if (txtAppServerHostIPURL.Text.Split(':').Length <= 1)
                {
                    txtAppServerHostIPURL.Text += ":8443";
                }
            }
        }

        /// <summary>
        /// Save does no network work here: after the local input checks pass it locks the buttons
        /// and starts the asynchronous duplicate chain, which finishes in
        /// PostDuplicationValidationSaveSteps.
        /// </summary>
        private void cmdSave_Click(object sender, EventArgs e)
        {
            ClearValidationErrorMessages();
            Application.DoEvents();
            
            // A failed check leaves the buttons enabled and shows the general message next to the
            // per-field markers.
            if (!ValidateAllUserInputs()) 
            {
                lblErrorMessage.Visible = true;
                return;
            }

            cmdSave.Enabled = false;
            btnValidate.Enabled = false;
            cmdCancel.Enabled = false;
            cmdSyncNow.Enabled = false;

            lblCheckingDuplicates.Visible = true;
            iconProgress.Visible = true;
            Application.DoEvents();
            ValidateServerDuplications();
        }

        /// <summary>
        /// Runs the app-server validation on a pool thread and reports to the UI thread unless the
        /// token was cancelled during the blocking call.
        /// </summary>
        private async Task RunAppValidation(string compType, ValidationCompleted callback, StepComponent parent, CancellationToken ct)
        {
            MethodInvoker mi = null;
            try
            {
                _configManager.ValidateCurrentComponentAppSettings(compType);
                // The token is checked only after the manager call returns, so a cancelled run
                // still completes its call but never reaches the callback.
                if (ct.IsCancellationRequested)
                    return;
                parent.Invoke(mi ?? (mi = (() => { callback.Invoke(null); })));
            }
            catch (Exception ex)
            {
                if (ct.IsCancellationRequested)
                    return;
                parent.Invoke(new MethodInvoker(
                                  () =>
                                  {
                                      callback.Invoke(ex);
                                  }
                                  ));
            }
        }

        /// <summary>
        /// Same pattern as RunAppValidation, calling the manager's database validation.
        /// </summary>
        private async Task RunDBValidation(string compType, ValidationCompleted callback, StepComponent parent, CancellationToken ct)
        {
            MethodInvoker mi = null;
            try
            {
                _configManager.ValidateCurrentComponentDBSettings(compType);
                if (ct.IsCancellationRequested)
                    return;
                parent.Invoke(mi ?? (mi = (() => { callback.Invoke(null); })));
            }
            catch (Exception ex)
            {

                if (ct.IsCancellationRequested)
                    return;
                parent.Invoke(new MethodInvoker(
                                  () =>
                                  {
                                      callback.Invoke(ex);
                                  }
                                  ));
            }
        }

        /// <summary>
        /// On success it marks the app group validated and, if the database group still needs it,
        /// pushes the database values and starts that validation, leaving the progress display up.
        /// </summary>
        private void AppValidationCompletedCallback(Exception ex)
        {
            if (ex == null)
            {
                if (!_cancelValidation)
                {
                    //override the default with the protocol used
                    txtConnectionType.Text = _configManager.CurrentComponent.AppProtocol;
                    iconSuccess1.Visible = true;
                    _appSettingsValidated = true;
                    ShowAcanoOptions();   
                }
                //start validation of db server if db settings specified
                if (grpDBSettings.Visible && !_dbSettingsValidated && !_cancelValidation)
                {
                    // The database values are pushed again here because the user may have edited
                    // them since the earlier input checks.
                    _configManager.SetCurrentComponentDBServerSettings(txtDBServerHostIP.Text,
                                                                       txtDBServerPort.Text);
                    _configManager.SetCurrentComponentDBInstanceSettings(txtDBServerInstance.Text,
                                                                         txtDatabaseName.Text,
                                                                         txtDBServerUsername.Text,
                                                                         txtDBServerPassword.Text,
                                                                         DbAuthenticationType.SQLServer);
                    var compType = cmbComponentType.Text;
                    Task.Factory.StartNew(() => RunDBValidation(compType, DBValidationCompletedCallback, this, _cancellationToken), _cancellationToken);
                    return;
                }
                lblValidWait.Visible = false;
                iconProgress.Visible = false;
                btnValidate.Enabled = true;
                cmdSave.Enabled = true;
                cmdSyncNow.Enabled = true;
                _validationRunning = false;
                return;
            }
            // Failure path: every button is restored and the error icon and dialog appear only if
            // the user has not cancelled.
            _validationRunning = false;
            lblValidWait.Visible = false;
            iconProgress.Visible = false;
            btnValidate.Enabled = true;
            cmdSave.Enabled = true;
            cmdSyncNow.Enabled = true;
            if (!_cancelValidation)
            {
                iconError1.Visible = true;
                ShowError(ex, "Validation was unsuccessful with the following message:");
            }
        }

        /// <summary>
        /// Ends every validation run, whichever way it finished: it sets the database result
        /// (unless cancelled) and always restores the buttons and clears the running flag.
        /// </summary>
        private void DBValidationCompletedCallback(Exception ex)
        {
            if (ex == null)
            {
                if (!_cancelValidation)
                {
                    iconSuccess2.Visible = true;
                    _dbSettingsValidated = true;
                }
            }
            else
            {
                if (!_cancelValidation)
                {
                    iconError2.Visible = true;
                    ShowError(ex, "Validation was unsuccessful with the following message:");
                }
            }
            lblValidWait.Visible = false;
            iconProgress.Visible = false;
            btnValidate.Enabled = true;
            cmdSave.Enabled = true;
            cmdSyncNow.Enabled = true;
            _validationRunning = false;
        }

        /// <summary>
        /// Called at the start of every validation so that stale icons, flags and the Acano URL
        /// group from an earlier run do not remain.
        /// </summary>
        private void ResetValidationResults()
        {
            ClearValidationErrorMessages();
            iconError1.Visible = false;
            iconSuccess1.Visible = false;
            _appSettingsValidated = false;

            iconError2.Visible = false;
            iconSuccess2.Visible = false;
            _dbSettingsValidated = false;

            grpAcanoOptions.Visible = false;
        }

        /// <summary>
        /// Cancel stays enabled during validation because it is the way to stop the run.
        /// </summary>
        private void ShowValidationInProgress()
        {
            lblValidWait.Visible = true;
            iconProgress.Visible = true;
            btnValidate.Enabled = false;
            cmdSave.Enabled = false;
            cmdSyncNow.Enabled = false;
        }

        /// <summary>
        /// Validates the app server first when its group is shown and lets its callback chain on to
        /// the database check; otherwise it validates only the database settings.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            // A new source replaces the old one on every click, so a token from an earlier,
            // cancelled run is never reused.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            ResetValidationResults();

            if (!ValidateAllUserInputs())
            {
                lblErrorMessage.Visible = true;
                return;
            }
            if (grpAppSettings.Visible)
            {
                ShowValidationInProgress();
                
                // For DMA comp type, Add port 8443 if not exists
                SetDMAHostName();

                _configManager.SetCurrentComponentAppServer(txtAppServerHostIPURL.Text);
                _configManager.SetCurrentComponentAppServerCredentials(txtAppServerUsername.Text, txtAppServerPassword.Text);
                // The protocol label is reset to its default until AppValidationCompletedCallback
                // reports the protocol actually used.
                txtConnectionType.Text = "HTTP/S";
                var compType = cmbComponentType.Text;
                _cancelValidation = false;
                _validationRunning = true;

                _validationTasks.Add(Task.Factory.StartNew(() => RunAppValidation(compType, AppValidationCompletedCallback, this, _cancellationToken), _cancellationToken));
            }
            else
            {
                ShowValidationInProgress();
                if (grpDBSettings.Visible)
                {
                    // Within this branch the app group is hidden, so the database validation
                    // starts whenever the database group is shown.
                    if (!grpAppSettings.Visible || _appSettingsValidated)
                    {
                        _configManager.SetCurrentComponentDBServerSettings(txtDBServerHostIP.Text,
                                                                           txtDBServerPort.Text);
                        _configManager.SetCurrentComponentDBInstanceSettings(txtDBServerInstance.Text,
                                                                             txtDatabaseName.Text,
                                                                             txtDBServerUsername.Text,
                                                                             txtDBServerPassword.Text,
                                                                             DbAuthenticationType.SQLServer);

                        var compType = cmbComponentType.Text;
                        _cancelValidation = false;
                        _validationRunning = true;
                        Task.Factory.StartNew(() => RunDBValidation(compType, DBValidationCompletedCallback, this, _cancellationToken),_cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal error dialog that holds the exception under the given header; the caller's
        /// flow resumes after it closes.
        /// </summary>
        private void ShowError(Exception ex, string messageHeader)
        {
            var form = new ErrorMessageBox();
            form.Exception = ex;
            form.MessageHeaderLabelText = messageHeader;
            form.ShowDialog();
        }

        /// <summary>
        /// Unchecking restores mirroring by copying the app host and credentials into the database
        /// fields and disabling them for editing.
        /// </summary>
        private void chkSpecifyDBCredentials_CheckedChanged(object sender, EventArgs e)
        {
            txtDBServerUsername.Enabled = chkSpecifyDBCredentials.Checked;
            txtDBServerPassword.Enabled = chkSpecifyDBCredentials.Checked;
            txtDBServerHostIP.Enabled = chkSpecifyDBCredentials.Checked;
            if (!chkSpecifyDBCredentials.Checked)
            {
                txtDBServerUsername.Text = txtAppServerUsername.Text;
                txtDBServerPassword.Text = txtAppServerPassword.Text;
                txtDBServerHostIP.Text = txtAppServerHostIPURL.Text;
            }
        }

        private void cmdCopyToClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(txtAcanoURL.Text);
        }

        private void chkCDRForwardURL_CheckedChanged(object sender, EventArgs e)
        {
            txtCDRForwardURL.Visible = chkCDRForwardURL.Checked;
        }

        /// <summary>
        /// Picking X2 or X3 sets its call ceiling (125 or 250); setting that text fires the calls
        /// box's TextChanged handler, which recomputes the tokens.
        /// </summary>
        private void cmbAcanoServerTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ( cmbAcanoServerTypes.Text == "X2" )
            {
                txtAcanoMax720pCalls.Text = "125";
            }
            else if  ( cmbAcanoServerTypes.Text == "X3" )
            {
                txtAcanoMax720pCalls.Text = "250";
            }
            else if (cmbAcanoServerTypes.Text == "VM")
            {
                // For VM the limit is set to 0 here, but the SetAcanoMediaTokens call below
                // recomputes it from the calls box, so the final value is calls × 24.
                txtAcanoMediaTokenLimit.Text = "0";
            }
            SetAcanoMediaTokens();
        }

        /// <summary>
        /// Converts a token limit to calls with integer division by 24: 3000 gives 125 and 100
        /// gives 4; empty or non-numeric text gives 0.
        /// </summary>
        private void SetAcano720pCalls()
        {
            var tokens = txtAcanoMediaTokenLimit.Text;
            var n = 0;
            if (Int32.TryParse(tokens, out n) )
            {
                // Writing the calls box fires SetAcanoMediaTokens, which writes back calls × 24,
                // so a loaded 100 tokens ends as 4 calls and 96 tokens.
                txtAcanoMax720pCalls.Text = (n/24).ToString();
            }
            else
                txtAcanoMax720pCalls.Text = "0";
        }

        /// <summary>
        /// Caps calls at 125 for X2 and at 250 for X3; VM, an empty type or any other text leaves
        /// the value uncapped.
        /// </summary>
        private int ClampMax720pCalls( int value )
        {
            if ( cmbAcanoServerTypes.Text == "X2" && value > 125 )
            {
                return 125;
            }
            else if ( cmbAcanoServerTypes.Text == "X3" && value > 250 )
            {
                return 250;
            }
            return value;
        }
        /// <summary>
        /// Keeps the two boxes consistent in the direction calls → tokens: clamps the parsed calls,
        /// writes the clamped value back, then sets tokens to calls × 24, so X2 with 300 typed
        /// becomes 125 calls and 3000 tokens.
        /// </summary>
        private void SetAcanoMediaTokens()
        {
            var max720pCalls = txtAcanoMax720pCalls.Text;
            var n = 0;
            if (Int32.TryParse(max720pCalls, out n))
            {
                n = ClampMax720pCalls(n);
                txtAcanoMax720pCalls.Text = n.ToString();
                txtAcanoMediaTokenLimit.Text = (n * 24).ToString();
            }
            else
                txtAcanoMediaTokenLimit.Text = "0";
        }

        private void txtAcanoMax720pCalls_TextChanged(object sender, EventArgs e)
        {
            SetAcanoMediaTokens();
        }

        private void chkAcanoIsEdgeOnly_CheckedChanged(object sender, EventArgs e)
        {
            // The manager provides a different URL for edge-only components, so the URL is fetched
            // again on every toggle.
            txtAcanoURL.Text = _configManager.GetAcanoURL(chkAcanoIsEdgeOnly.Checked);
            if (chkAcanoIsEdgeOnly.Checked)
            {
                // Edge-only components cannot forward CDRs, so the option is cleared and locked;
                // unchecking edge-only unlocks it again but leaves it unchecked.
                chkCDRForwardURL.Checked = false;
                chkCDRForwardURL.Enabled = false;
            }
            else
            {
                chkCDRForwardURL.Enabled = true;
            }
        }
    }
}

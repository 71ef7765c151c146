/*
 * Drives a multi-stage wizard for a component's database connection: a server host and port stage,
 * a main instance and credentials stage, optional extra database stages whose count comes from an
 * infrastructure setting, and a time zone stage added only for MySql. Each stage is checked by a
 * Validating handler that probes the server, or builds and tests a connection string and keeps it
 * in a static map. PreserveCurrentStageData then writes the active stage's values into the
 * configuration manager. When the time zone stage is next, ShowNextStage loads zone names on a
 * worker thread, filtered by the offset read through the saved connection strings. Authentication
 * type, chosen zone, connection strings and the extra panels live in static members shared by
 * every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using NLog;
using Microsoft.Win32;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Config.Attributes;
using Sellano.vAnalytics.Config.Controls;
using Sellano.vAnalytics.Config.Interfaces;
using Sellano.vAnalytics.Config.Validation;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.Utils.Extensions;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    [DeviceConfigView("TMS, TPE, SKYPE, WIRE", 1)]
    public partial class DatabaseConnectivitySettings : BaseDeviceSettingsControl
    {
        /// <summary>
        /// Hides an inherited Logger member with a logger named after this class.
        /// </summary>
        private static readonly new Logger Logger = LogManager.GetCurrentClassLogger();

        #region VIEWS ENUM

        /// <summary>
        /// Values are matched against control Name strings, so the designer panel names and the
        /// name given to extra panels must equal these member names.
        /// </summary>
        private enum DatabasePanels
        {
            /// <summary>
            /// Fallback for a stage whose Name matches no member; PreserveCurrentStageData throws
            /// NotSupportedException for it.
            /// </summary>
            UnknownPanel = 0,
            PanelServerConnectionSettings,
            PanelDatabaseConnectionSettings,
            /// <summary>
            /// Shared Name of every extra database panel built in AttachCustomPanels; the panels
            /// are told apart by their Tag, not their Name.
            /// </summary>
            PanelCustomDatabaseConnectionSettings,
            PanelDatabaseTimezone
        };

        #endregion

        #region GLOBALS

        /// <summary>
        /// Shown as the only combo item while zones load; the combo's Validating and
        /// SelectedIndexChanged handlers treat it as no selection.
        /// </summary>
        private const string LoadingPlaceholder = "Loading...";

        /// <summary>
        /// Last chosen zone Id, seeded from the component and updated on selection;
        /// LoadTimezonesList reselects it after each reload.
        /// </summary>
        private static string DatabaseTimeZone { get; set; }

        /// <summary>
        /// Connection string per panel, filled during credential validation and later tried in turn
        /// to read the database time offset.
        /// </summary>
        private static IDictionary<DatabasePanels, string> ConnectionStrings { get; set; }

        /// <summary>
        /// Static, so the choice is shared by all instances; set from the loaded component and from
        /// the Windows auth checkbox.
        /// </summary>
        private static DbAuthenticationType AuthenticationType { get; set; }

        private static Boolean IsWindowsAuth
        {
            get { return AuthenticationType == DbAuthenticationType.Windows; }
        }

        /// <summary>
        /// Extra database panels created by AttachCustomPanels; InitStages splices them into the
        /// stage list. The constructor replaces this list on each new instance.
        /// </summary>
        private static IList<UserControl> CustomDatabaseConnectionsSettingsPanels { get; set; }

        /// <summary>
        /// Reads the same setting AttachCustomPanels uses to create the extra panels, so the stage
        /// list and the created panels agree on whether there are any.
        /// </summary>
        private bool IsMultiDatabaseSettings
        {
            get
            {
                return InfrastructureConfigManager.GetSetting("custom.stages.dbSettingsPanels.count", this._configManager.ShortInfrastructureType)
                        .ToOrDefault<int>() > 0;
            }
        }

        /// <summary>
        /// Database setting maps for the current infrastructure, ordered by Priority; index 0 is
        /// the main database and later entries feed the extra panels.
        /// </summary>
        private IEnumerable<DatabaseSettingsMap> CurrentInfrastructureDbSettings;
        /// <summary>
        /// Map for the current stage: stage 1 or lower gives the first entry, and stage N gives
        /// entry N-1, e.g. CurrentStage 3 returns the third map in priority order.
        /// </summary>
        private DatabaseSettingsMap DefaultDbSettings
        {
            get
            {
                if (CurrentInfrastructureDbSettings == null
                    || this.CurrentInfrastructureDbSettings.Count() <= 0
                    || this.CurrentStage <= 0)
                    return this.CurrentInfrastructureDbSettings.ElementAt(0);

                return this.CurrentInfrastructureDbSettings.ElementAt(this.CurrentStage - 1);

            }
        }

        #endregion

        #region INIT

        /// <summary>
        /// Designer controls are built first; the two static collections are then replaced,
        /// dropping data left by an earlier instance.
        /// </summary>
        public DatabaseConnectivitySettings()
        {
            this.InitializeComponent();
            ConnectionStrings = new Dictionary<DatabasePanels, string>();
            CustomDatabaseConnectionsSettingsPanels = new List<UserControl>();
        }

        /// <summary>
        /// Loads and orders the infrastructure database maps before the base initialization;
        /// AttachCustomPanels, InitStages and DefaultDbSettings all read this list.
        /// </summary>
        public override void Initialize(IManageConfigurations configManager, ICancellationManager cancellationManager)
        {

            // OrderBy is lazy, so every later Count() or ElementAt() on this sequence re-runs the
            // query and the sort.
            this.CurrentInfrastructureDbSettings = InfrastructureConfigManager.GetDefaultDbSettings(configManager.ShortInfrastructureType)
                .OrderBy(db => db.Priority);

            // When the infrastructure has no maps, the MsSql maps of the "default" infrastructure
            // are used instead.
            if (this.CurrentInfrastructureDbSettings == null || !this.CurrentInfrastructureDbSettings.Any())
                this.CurrentInfrastructureDbSettings = InfrastructureConfigManager.GetDefaultDbSettings("default", DbProvider.MsSql);

            base.Initialize(configManager, cancellationManager);
        }

        /// <summary>
        /// Copies a saved component into the main text boxes and the extra panels, then restores
        /// the time zone and authentication choice.
        /// </summary>
        protected override void LoadValuesFromObject(Component component)
        {
            this.txtDBServerHostIP.Text = component.DatabaseServer;
            this.txtDBServerPort.Text = component.DatabasePort;
            this.txtDBServerInstance.Text = component.DatabaseInstance;
            this.txtDatabaseName.Text = component.DatabaseName;
            this.txtDBServerUsername.Text = component.DBUserName;
            this.txtDBServerPassword.Text = component.DBPassword;

            // Extra panels are numbered from 2, the same numbers AttachCustomPanels stores in each
            // panel's Tag, so index 2 reads AdditionalDatabaseConnectionInfo[2] for the first
            // panel, 3 for the second.
            if (CustomDatabaseConnectionsSettingsPanels.Any())
            {
                var index = 2;
                foreach (var customDatabaseConnectionsSettingsPanel in CustomDatabaseConnectionsSettingsPanels)
                {
                    (customDatabaseConnectionsSettingsPanel as DatabaseConnectionSettingsPanel)
                        .SetDefaultDbServer(component.DatabaseServer, component.DatabasePort)
                        .SetAuthType(component.AuthenticationType);

                    // Without an entry for this index, the panel keeps only the main server, port
                    // and auth type set just above.
                    if (component.AdditionalDatabaseConnectionInfo.ContainsKey(index))
                    {
                        DbConnectionSettings dbConnectionSettings = component.AdditionalDatabaseConnectionInfo[index];

                        (customDatabaseConnectionsSettingsPanel as DatabaseConnectionSettingsPanel)
                            .SetDbServer(dbConnectionSettings.Host, dbConnectionSettings.Port)
                            .SetDbName(dbConnectionSettings.DatabaseName, dbConnectionSettings.Instance)
                            .SetCredentials(dbConnectionSettings.Username, dbConnectionSettings.Password, true)
                            .SetDefaultHeader();
                    }
                    ++index;
                }
            }

            // Must happen before the zone list loads, because LoadTimezonesList selects this value
            // by exact match.
            DatabaseTimeZone = component.TimeZone;
            AuthenticationType = component.AuthenticationType;
            // CheckedChanged, and through it ApplyAuthenticationSettings, fires only when the
            // value actually changes, so loading a non-Windows component into an unchecked box
            // leaves the fields as they are.
            checkboxDbUseWindowsAuth.Checked = IsWindowsAuth;
        }

        /// <summary>
        /// Builds the stage order: server stage, main database stage, any extra panels right after
        /// it, and finally the time zone stage for MySql only. With two extra panels and MySql the
        /// order is server, main, extra 2, extra 3, time zone.
        /// </summary>
        protected override void InitStages()
        {
            this._stages.AddRange(new[]
            {
                this.panelServerConnectionSettings,
                this.panelDatabaseConnectionSettings,
            });

            if (this.IsMultiDatabaseSettings)
            {
                // Inserting after the main panel keeps the extra panels before the time zone
                // stage, which is appended below.
                this._stages.InsertRange(
                    index: this._stages.IndexOf(this.panelDatabaseConnectionSettings) + 1,
                    collection: CustomDatabaseConnectionsSettingsPanels
                    );

                // The heading is shown only when several databases are configured, to name which
                // one the main panel is for.
                this.ShowLabelForMainPanel();
            }

            // DefaultDbSettings is read here while stages are being built, so its provider is the
            // one chosen for the current stage at that moment.
            if (this.DefaultDbSettings.DbProvider == DbProvider.MySql)
            {
                this._stages.Add(this.panelDatabaseTimezone);
            }
        }

        /// <summary>
        /// Creates Database setting panels according to <c>custom.stages.dbSettingsPanels.count</c> config value.
        /// </summary>
        protected override void AttachCustomPanels()
        {
            // Creates one hidden DatabaseConnectionSettingsPanel per configured count, pairing
            // panel i with database map i+1 when the list is long enough.
            int customStagesCount = InfrastructureConfigManager.GetSetting("custom.stages.dbSettingsPanels.count", this._configManager.ShortInfrastructureType).ToOrDefault<int>();
            if (customStagesCount > 0)
            {
                string PANEL_NAME = DatabasePanels.PanelCustomDatabaseConnectionSettings.ToString();
                for (int i = 0; i < customStagesCount; i++)
                {
                    int infrastructurePosition = i + 2; // Second but not zero since 0 and 1 position belongs to main db settings
                    // With three maps and a count of 3: i=0 gives position 2 and map index 1, i=1
                    // gives position 3 and map index 2, i=2 gives position 4, which exceeds the
                    // count of 3, so that panel gets null settings.
                    var infrastructureDbSettings = this.CurrentInfrastructureDbSettings.Count() >= infrastructurePosition 
                        ? this.CurrentInfrastructureDbSettings.ElementAt(infrastructurePosition - 1)
                        : null;

                    DbPanelContext ctx = new DbPanelContext(this, infrastructureDbSettings, this._cancellationManager, this._configManager);
                    

                    // The Tag keeps the position so PreserveCurrentStageData and
                    // LoadValuesFromObject can address this panel's additional settings entry.
                    DatabaseConnectionSettingsPanel customDatabasePanel = new DatabaseConnectionSettingsPanel(ctx)
                    {
                        Visible = false,
                        Name = PANEL_NAME,
                        Tag = infrastructurePosition
                    };
                    // Added both to the static list used by InitStages and to Controls, so the
                    // panel exists on the control surface even before it is shown.
                    CustomDatabaseConnectionsSettingsPanels.Add(customDatabasePanel);
                    this.Controls.Add(customDatabasePanel);
                }
            }

            base.AttachCustomPanels();
        }

        #endregion

        /// <summary>
        /// Writes the active stage's inputs to the configuration manager, choosing the setter by
        /// the stage's Name, and then lets the base class finish.
        /// </summary>
        public override void PreserveCurrentStageData()
        {
            DatabasePanels activePanelViewName =
                ActiveStage.Name.GetEnumValue(DatabasePanels.UnknownPanel);
            switch (activePanelViewName)
            {
                case DatabasePanels.PanelServerConnectionSettings:
                    this._configManager.SetCurrentComponentDBServerSettings(this.txtDBServerHostIP.Text, this.txtDBServerPort.Text);
                    break;
                case DatabasePanels.PanelDatabaseConnectionSettings:
                    this._configManager.SetCurrentComponentDBInstanceSettings(this.txtDBServerInstance.Text, this.txtDatabaseName.Text, this.txtDBServerUsername.Text, this.txtDBServerPassword.Text, AuthenticationType);
                    break;
                case DatabasePanels.PanelDatabaseTimezone:
                    this._configManager.SetCurrentComponentDBTimeZone(comboBoxDatabaseTimezones.Text);
                    break;
                // All extra panels share one Name, so the Tag position tells the configuration
                // manager which additional database is being saved.
                case DatabasePanels.PanelCustomDatabaseConnectionSettings:
                    var panel = this.ActiveStage as DatabaseConnectionSettingsPanel;
                    this._configManager.SetCurrentComponentDbSettings(panel.Tag.ToOrDefault<int>(), panel.DbHost, panel.DbPort, panel.DbInstance, panel.DbName, panel.DbUsername, panel.DbPassword);
                    break;
                default:
                    // Reached for UnknownPanel, i.e. a stage whose Name maps to no member.
                    throw new NotSupportedException("The specified view is not supported yet");
            }

            base.PreserveCurrentStageData();
        }

        /// <summary>
        /// Prepares the next stage before the base class switches to it: extra panels are prefilled
        /// from the main stages, and the time zone stage starts loading its list.
        /// </summary>
        public override void ShowNextStage()
        {
            // The extra panel takes server, port, credentials and auth type from the main text
            // boxes, so only differing values need typing.
            if (this.NextStage != null
                && this.NextStage.Name.GetEnumValue(DatabasePanels.UnknownPanel) == DatabasePanels.PanelCustomDatabaseConnectionSettings)
            {
                (this.NextStage as DatabaseConnectionSettingsPanel)
                    .SetDefaultHeader()
                    .SetDefaultDbServer(this.txtDBServerHostIP.Text, this.txtDBServerPort.Text)
                    .SetCredentials(this.txtDBServerUsername.Text, this.txtDBServerPassword.Text, false)
                    .SetAuthType(AuthenticationType);
            }

            if (this.NextStage != null
               && this.NextStage.Name.GetEnumValue(DatabasePanels.UnknownPanel) == DatabasePanels.PanelDatabaseTimezone)
            {
                // Runs on a worker thread, so the UI stays responsive while database offsets are
                // queried; exceptions are caught and logged inside InitTimeZonesList.
                Task.Run(() => this.InitTimeZonesList(ConnectionStrings));
            }

            base.ShowNextStage();
        }

        #region STAGES INITIALIZATION

        private void ShowLabelForMainPanel()
        {
            this.lblFirstStageTitle.Visible = true;
            // Replaces the {0} from the designer text with the first map's DbName; once replaced,
            // later calls find no placeholder and leave the text unchanged.
            this.lblFirstStageTitle.Text = string.Format(lblFirstStageTitle.Text, this.CurrentInfrastructureDbSettings.ElementAt(0).DbName);
        }

        #endregion

        #region CONTROLS VALIDATION

        /// <summary>
        /// Validates the server stage in order: duplicate server check, TCP reach of host and port,
        /// then a database server probe, stopping at the first hard failure.
        /// </summary>
        private void panelServerConnectionSettings_Validating(object sender, CancelEventArgs e)
        {
            Logger.Debug("panelServerConnectionSettings_Validating Validation started");

            var cancellationToken = this._cancellationManager.GetCancellationTokenForCurrentThread();

            Logger.Debug("IsServerComponentDuplicate Validation started with txtDBServerHostIP: {0}, _configManager.CurrentComponent.Id: {1}, _configManager.CurrentComponent.ComponentType: {2}", this.txtDBServerHostIP.Text, this._configManager.CurrentComponent.Id, this._configManager.CurrentComponent.ComponentType);
            // Asks whether another component of the same type already uses this host, excluding
            // the current component by Id.
            var isDuplicateResult = Validator.IsServerComponentDuplicate(this.txtDBServerHostIP.Text, this._configManager.CurrentComponent.Id, this._configManager.CurrentComponent.ComponentType);
            Logger.Debug("IsServerComponentDuplicate Validation finished with {0} result", isDuplicateResult.IsValid);

            cancellationToken.ThrowIfCancellationRequested();

            // Invalid with no messages means a duplicate was found; the user may accept it, and a
            // No answer marks the error without returning, so the connection checks below still
            // run.
            if (!isDuplicateResult.ValidationErrorMessages.Any() && !isDuplicateResult.IsValid)
            {
                var duplicatesWarning = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_DBDuplicates_withParam, this._configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_DuplicatesTitle, this._configManager.ShortInfrastructureType)
                };
                DialogResult userResponseToDuplicatesWarning = this.ShowMessage(string.Format(duplicatesWarning.Message, this.txtDBServerHostIP.Text), duplicatesWarning.Title, MessageBoxButtons.YesNo);
                Logger.Debug<string, string>("Error message box shown with following message : {0}. User response was {1}", string.Format(duplicatesWarning.Message, this.txtDBServerHostIP.Text), userResponseToDuplicatesWarning.ToString());

                if (userResponseToDuplicatesWarning == DialogResult.No)
                {
                    e.ErrorOccured();
                }
            }

            // Any messages mean the check itself reported problems; the stage fails, and the
            // messages are shown only when the result is also invalid.
            if (isDuplicateResult.ValidationErrorMessages.Any())
            {
                if (!isDuplicateResult.IsValid)
                {
                    var unsuccessfulValidationMessage = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle, this._configManager.ShortInfrastructureType);
                    var isDuplicateResultErrorMessage = string.Join("\n", isDuplicateResult.ValidationErrorMessages);
                    Logger.Debug("Error message box shown with following message : {0}", isDuplicateResultErrorMessage);
                    this.ShowError(isDuplicateResultErrorMessage, unsuccessfulValidationMessage);
                }
                e.ErrorOccured();
                return;
            }

            var host = this.txtDBServerHostIP.Text;
            var port = this.txtDBServerPort.Text;

            // A blank, non-numeric or non-positive port falls back to the provider's default: ""
            // parses to 0 and becomes ServerPort, while "1433" stays 1433.
            int dbPort = 0;
            int.TryParse(port, out dbPort);
            dbPort = dbPort > 0 ? dbPort : this.DefaultDbSettings.ServerPort;

            // Writes the effective port back to the box, marshalled to the UI thread since
            // validation may run elsewhere.
            this.RunInUIThread(() =>
            {
                //used for prettify database port value
                this.txtDBServerPort.Text = dbPort.ToString();
            });

            Logger.Debug("Starting Validation IsAbleToConnect with host: {0} and port: {1}", host, dbPort);
            // Each network probe waits up to 15000 ms, and cancellation is checked right after it
            // returns.
            bool isAbleToConnectResult = Validator.IsAbleToConnect(host, dbPort, timeout: 15000);
            Logger.Debug("Validation IsAbleToConnect finished with {0} result.", isAbleToConnectResult);

            cancellationToken.ThrowIfCancellationRequested();

            if (!isAbleToConnectResult)
            {
                var lcMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_DatabaseConnection_withParams3, this._configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle, this._configManager.ShortInfrastructureType)
                };
                Logger.Debug("Validation IsAbleToConnect failed. Error message box shown");
                this.ShowError(string.Format(lcMessage.Message, this._configManager.CurrentComponent.ComponentName, host, dbPort), lcMessage.Title);
                e.ErrorOccured();
                return;
            }
            Logger.Debug("Starting Validation IsMsSqlServer with host: {0} and port: {1}", host, dbPort);
            // Runs only after the TCP check succeeded, so this failure means the port answers but
            // the probe does not accept it.
            bool isMsSqlServerResult = Validator.IsMsSqlServer(host, dbPort, timeout: 15000);
            Logger.Debug("Validation IsMsSqlServer finished with {0} result.", isMsSqlServerResult);
            cancellationToken.ThrowIfCancellationRequested();
            if (!isMsSqlServerResult)
            {
                var msMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_IsNotDatabaseServer, this._configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle, this._configManager.ShortInfrastructureType)
                };
                Logger.Debug("Validation IsMsSqlServer failed. Error message box shown");
                this.ShowError(msMessage.Message, msMessage.Title);
                e.ErrorOccured();
            }
        }


        /// <summary>
        /// Fills blank instance and database names from the main database map, then validates the
        /// resulting connection settings.
        /// </summary>
        private void panelDatabaseConnectionSettings_Validating(object sender, CancelEventArgs e)
        {
            Logger.Debug("panelDatabaseConnectionSettings_Validating Validation started");
            var instance = this.txtDBServerInstance.Text;
            var database = this.txtDatabaseName.Text;
            var username = this.txtDBServerUsername.Text;
            var password = this.txtDBServerPassword.Text;

            // Only the main database stage yields a map here; other stages get null and skip both
            // default fills below.
            var defaultDbSettings = this.GetDefaultDbSettingsForStage(this.ActiveStage.Name.GetEnumValue(DatabasePanels.UnknownPanel));

            // The default is written back to the text box as well, so the value later saved by
            // PreserveCurrentStageData matches the one tested here.
            if (String.IsNullOrEmpty(database) && defaultDbSettings != null
                && !String.IsNullOrEmpty(defaultDbSettings.DbName))
            {
                database = defaultDbSettings.DbName;
                this.RunInUIThread(() => this.txtDatabaseName.Text = database);
            }

            if (String.IsNullOrEmpty(instance) && defaultDbSettings != null
                && !String.IsNullOrEmpty(defaultDbSettings.Instance))
            {
                instance = defaultDbSettings.Instance;
                this.RunInUIThread(() => this.txtDBServerInstance.Text = instance);
            }

            if (!ValidateDatabaseConnectionSettings(instance, database, username, password, defaultDbSettings.DefaultTable))
            {
                e.ErrorOccured();
            }
        }

        /// <summary>
        /// Builds a connection string from the saved server and port plus the given instance, name
        /// and credentials, tests it, and optionally checks for a required table; returns false
        /// after showing an error.
        /// </summary>
        private bool ValidateDatabaseConnectionSettings(string instance, string database, string username, string password, string defaultDbTable)
        {
            // The Windows auth warning is informational only; validation continues after it is
            // shown.
            if (AuthenticationType == DbAuthenticationType.Windows)
            {
                var windowsAuthAlert = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_WindowsAuthEnabled_withParam
                        , this._configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_WarningTitle,
                        this._configManager.ShortInfrastructureType)
                };

                ShowMessage(String.Format(windowsAuthAlert.Message, database), windowsAuthAlert.Title);
            }

            var cancellationToken = this._cancellationManager.GetCancellationTokenForCurrentThread();
            // Server and port come from the current component, which the server stage's
            // PreserveCurrentStageData filled, so that stage must be saved before this one
            // validates.
            var port = this._configManager.CurrentComponent.DatabasePort;

            var server = this._configManager.CurrentComponent.DatabaseServer;
            // A named instance is appended with a backslash, e.g. server "db01" and instance
            // "SQLEXPRESS" give "db01\SQLEXPRESS".
            if (!String.IsNullOrEmpty(instance))
                server += @"\" + instance;

            string connectionString = String.Empty;
            try
            {
                // Exceptions here are reported as a provider identification failure and end
                // validation with false.
                connectionString = DatabaseUtil.BuildConnectionString(server, port, database, username, password, this.DefaultDbSettings.DbProvider, IsWindowsAuth);
            }
            catch (Exception ex)
            {
                var lcMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_IdentifyInstalledProviderFailed
                                        , this._configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle
                                            , this._configManager.ShortInfrastructureType)
                };

                Logger.Error(ex, $"BuildConnectionString failed due to error: {ex.Message}");
                this.ShowError(lcMessage.Message, lcMessage.Title);

                return false;
            }

            // Store connection string entered on the active panel for the further use
            DatabasePanels activePanelViewName =
                ActiveStage.Name.GetEnumValue(DatabasePanels.UnknownPanel);

            // Stored before the connection test, so the entry for this panel is replaced on every
            // attempt, including ones that then fail.
            if (ConnectionStrings.ContainsKey(activePanelViewName))
                ConnectionStrings[activePanelViewName] = connectionString;
            else
                ConnectionStrings.Add(activePanelViewName, connectionString);

            Logger.Debug("TestConnection Validation started with server: {0} (port:{1}), database: {2}, username: {3}, password=\"******\"", server, port, database, username);
            // The provider comes from DefaultDbSettings, the map for the current stage.
            bool testConnectionResult = DatabaseUtil.TestConnection(connectionString, this.DefaultDbSettings.DbProvider);
            Logger.Debug("TestConnection Validation finished with {0} result", testConnectionResult);

            cancellationToken.ThrowIfCancellationRequested();

            // The error names the database so the user can tell which credentials were rejected.
            if (!testConnectionResult)
            {
                var lcMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_InvalidDatabaseCredentials_withParam, this._configManager.ShortInfrastructureType),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle, this._configManager.ShortInfrastructureType)
                };
                Logger.Debug("Validation SQLUtil.TestConnection failed. Error message box shown");
                this.ShowError(string.Format(lcMessage.Message, database), lcMessage.Title);
                return false;
            }
            //Check db table if it's provided
            if (!String.IsNullOrEmpty(defaultDbTable))
            {
                // Only maps with a DefaultTable get this check; an empty table name passes
                // straight to the true result.
                Logger.Debug("IsTableExists Validation started with DBTable: {0}", defaultDbTable);
                bool IsTableExistsResult = Validator.DoesTableExist(connectionString, defaultDbTable, this.DefaultDbSettings.DbProvider);
                Logger.Debug("IsTableExists Validation finished with {0} result", IsTableExistsResult);
                cancellationToken.ThrowIfCancellationRequested();
                if (!IsTableExistsResult)
                {
                    var lcMessage = new InfrastructureMessageBox()
                    {
                        Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_DatabaseDoesNotContainNecessaryInfo, this._configManager.ShortInfrastructureType),
                        Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle, this._configManager.ShortInfrastructureType)
                    };
                    Logger.Debug("Validation IsTableExists failed. Error message box shown");
                    this.ShowError(lcMessage.Message, lcMessage.Title);
                    return false;
                }
            }

            // Reached only when the string was built, the connection succeeded and any required
            // table exists.
            return true;
        }

        /// <summary>
        /// Fails when the host box is empty, showing the red asterisk; a filled box hides it again.
        /// </summary>
        private void txtDBServerHostIP_Validating(object sender, CancelEventArgs e)
        {
            Validator.IsNotNullOrEmpty(this.txtDBServerHostIP.Text, () =>
            {
                this.RunInUIThread(() => this.lblDatabaseServerError.Visible = false);
            }, () =>
            {
                this.RunInUIThread(() => this.lblDatabaseServerError.Visible = true);
                e.ErrorOccured();
                Logger.Debug("Textbox txtDBServerHostIP was empty");
            });
        }

        /// <summary>
        /// Passes when Windows authentication is checked or a username is present; otherwise shows
        /// the asterisk and fails.
        /// </summary>
        private void txtDBServerUsername_Validating(object sender, CancelEventArgs e)
        {
            Validator.Validate(checkboxDbUseWindowsAuth.Checked || !String.IsNullOrEmpty(this.txtDBServerUsername.Text), () =>
            {
                this.RunInUIThread(() => this.lblUsernameError.Visible = false);
            }, () =>
            {
                this.RunInUIThread(() => this.lblUsernameError.Visible = true);
                e.ErrorOccured();
                Logger.Debug("Textbox txtDBServerUsername was empty");
            });
        }

        /// <summary>
        /// Same rule as the username: Windows authentication makes an empty password acceptable.
        /// </summary>
        private void txtDBServerPassword_Validating(object sender, CancelEventArgs e)
        {
            Validator.Validate(checkboxDbUseWindowsAuth.Checked || !String.IsNullOrEmpty(this.txtDBServerPassword.Text), () =>
             {
                 this.RunInUIThread(() => this.lblPasswordError.Visible = false);
             }, () =>
             {
                 this.RunInUIThread(() => this.lblPasswordError.Visible = true);
                 e.ErrorOccured();
                 Logger.Debug("Textbox txtDBServerPassword was empty");
             });
        }

        /// <summary>
        /// Reads the combo text on the UI thread; the loading placeholder counts as empty, so
        /// validation fails while the list is still being filled.
        /// </summary>
        private void comboBoxDatabaseTimezones_Validating(object sender, CancelEventArgs e)
        {
            string elementContent = string.Empty;
            this.RunInUIThread(() => { elementContent = this.comboBoxDatabaseTimezones.Text != LoadingPlaceholder ? this.comboBoxDatabaseTimezones.Text : string.Empty; }, true);
            Validator.IsNotNullOrEmpty(elementContent, () =>
            {
                this.RunInUIThread(() => this.lblDatabaseTimezoneError.Visible = false);
            }, () =>
            {
                this.RunInUIThread(() => this.lblDatabaseTimezoneError.Visible = true);
                e.ErrorOccured();
                Logger.Debug("The user didn't select any value (Combo box: comboBoxDatabaseTimezones)");
            });
        }

        #endregion

        #region INPUT RESTRICTIONS

        /// <summary>
        /// Drops any typed character that is not a digit or a control key such as Backspace; with
        /// shortcuts disabled on this box in the designer, typed port input stays numeric.
        /// </summary>
        private void txtDBServerPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the static zone in step with the user's pick, skipping empty text and the loading
        /// placeholder so a reload cannot wipe the saved choice.
        /// </summary>
        private void comboBoxDatabaseTimezones_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.comboBoxDatabaseTimezones.Text)
                && this.comboBoxDatabaseTimezones.Text != DatabaseTimeZone
                && this.comboBoxDatabaseTimezones.Text != LoadingPlaceholder)
                DatabaseTimeZone = this.comboBoxDatabaseTimezones.Text;
        }

        /// <summary>
        /// Wired to TextChanged of every input, so any edit resets the stage's validation status
        /// through the base class and forces it to be validated again.
        /// </summary>
        private void ResetValidationStatus(object sender, EventArgs e)
        {
            this.ResetStageValidationStatus(true);
        }

        /// <summary>
        /// Adjusts the port cue to show the provider's default port, e.g. ServerPort 5000 gives
        /// "leave blank if default (:5000)", and for MsSql shows the Windows auth checkbox only
        /// when the configuration value is true (false if unset).
        /// </summary>
        private void DatabaseConnectivitySettings_Load(object sender, EventArgs e)
        {
            var dbSettings = this.DefaultDbSettings;
            switch (dbSettings.DbProvider)
            {
                case DbProvider.MySql:
                    this.txtDBServerPort.Cue = $"{"leave blank if default"} (:{dbSettings.ServerPort})";
                    break;
                case DbProvider.MsSql:
                    this.txtDBServerPort.Cue = $"{"leave blank if default"} (:{dbSettings.ServerPort})";
                    var isDisplayWindowsAuth = this._configManager.GetConfigValue<bool>("van.configUtility.db.windowsAuth.display", false);
                    this.checkboxDbUseWindowsAuth.Visible = isDisplayWindowsAuth;
                    break;
                default:
                    this.txtDBServerPort.Cue = "leave blank if default";
                    break;
            }
        }

        private void checkboxUseWindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            // Updates the static authentication type first, because ApplyAuthenticationSettings
            // and the validators read it through IsWindowsAuth.
            AuthenticationType = (sender as CheckBox).Checked ? DbAuthenticationType.Windows : DbAuthenticationType.Default;
            this.ApplyAuthenticationSettings();
            this.ResetStageValidationStatus(true);
        }
        #endregion

        /// <summary>
        /// Returns the first database map for the main database stage when any maps exist, and null
        /// for every other stage.
        /// </summary>
        private DatabaseSettingsMap GetDefaultDbSettingsForStage(DatabasePanels dbPanel)
        {
            int customDbsCount = CurrentInfrastructureDbSettings.Count();
            switch (dbPanel)
            {
                case DatabasePanels.PanelDatabaseConnectionSettings:
                    if (customDbsCount < 1)
                        return null;
                    return this.CurrentInfrastructureDbSettings.ElementAt(0);
            }

            return null;
        }


        #region FILLING OUT COMBO BOX DATA

        /// <summary>
        /// Fills the combo with the Ids of system zones picked by ByOffset for the given offset,
        /// sorted by Id, then reselects DatabaseTimeZone; no exact match leaves nothing selected.
        /// </summary>
        private void LoadTimezonesList(TimeSpan? tzOffset)
        {
            var timeZones = TimeZoneInfo.GetSystemTimeZones().ByOffset(tzOffset);
            // Throwing here lets InitTimeZonesList treat an empty match as a failure and try the
            // next connection string.
            if (!timeZones.Any()) throw new ArgumentNullException("Couldn't get the list of time zones for specified time span");

            string[] tzIds = timeZones.Select(tz => tz.Id).OrderBy(tzId => tzId).ToArray();
            this.RunInUIThread(() =>
            {
                this.comboBoxDatabaseTimezones.Items.Clear();
                this.comboBoxDatabaseTimezones.Items.AddRange(tzIds);
                // FindStringExact returns -1 when the saved zone is not in the list, and index -1
                // clears the selection.
                this.comboBoxDatabaseTimezones.SelectedIndex = this.comboBoxDatabaseTimezones.FindStringExact(DatabaseTimeZone);
            }, true);
        }

        /// <summary>
        /// Shows the placeholder, then tries each stored connection string until one returns an
        /// offset and loads the matching zones; if none does, all zones are loaded.
        /// </summary>
        private void InitTimeZonesList(IDictionary<DatabasePanels, string> connectionStrings)
        {
            try
            {
                this.RunInUIThread(() =>
                {
                    this.comboBoxDatabaseTimezones.Items.Clear();
                    this.comboBoxDatabaseTimezones.Items.Add(LoadingPlaceholder);
                    this.comboBoxDatabaseTimezones.SelectedIndex = this.comboBoxDatabaseTimezones.FindStringExact(LoadingPlaceholder);
                }, true);

                foreach (var item in connectionStrings)
                {
                    try
                    {
                        Logger.Debug("Trying to get db time offset using data from {0}", item.Key.ToString());
                        var tzOffset = DatabaseUtil.GetDatabaseTimeOffset(item.Value, this.DefaultDbSettings.DbProvider);
                        Logger.Debug("Loading the time zones list into Time Zone combo box");
                        LoadTimezonesList(tzOffset);
                        // The first connection string that both yields an offset and loads zones
                        // ends the search.
                        break;
                    }
                    catch
                    {
                        // A failing connection string is only logged, and the loop moves on to the
                        // next one.
                        Logger.Warn("Couldn't get database tz offset or load list of time zones using connection settings specified on {0} view", item.Key.ToString());
                    }
                }

                //If above routine didn't work - load all the available timezones
                if (this.comboBoxDatabaseTimezones.Items.Count <= 0
                    || (this.comboBoxDatabaseTimezones.Items.Count == 1 && this.comboBoxDatabaseTimezones.Items[0] as string == LoadingPlaceholder))
                {
                    // An empty combo or one holding only the placeholder means no connection
                    // string produced a list, so the list is loaded with a null offset.
                    Logger.Debug("Couldn't determine db time offset. Loading all time zones...");
                    LoadTimezonesList(null);
                }

                Logger.Debug("The list of TZs has been successfully loaded");
            }
            catch (Exception ex)
            {
                // Catches everything because this runs in a Task nobody awaits; if the fallback
                // load also throws, the placeholder stays and the combo's validation keeps
                // failing.
                Logger.Error(ex, "Unexpected error appeared during InitTimeZonesList method execution.");
            }
        }

        #endregion

        #region Windows Auth

        /// <summary>
        /// Under Windows authentication the username and password boxes are disabled and tagged
        /// with the base class's DoNotLockTag; otherwise they are enabled and their Tag is cleared.
        /// </summary>
        private void ApplyAuthenticationSettings()
        {
            this.txtDBServerUsername.Enabled = !IsWindowsAuth;
            this.txtDBServerPassword.Enabled = !IsWindowsAuth;

            var noLockTag = IsWindowsAuth ? DoNotLockTag : null;

            this.txtDBServerUsername.Tag = noLockTag;
            this.txtDBServerPassword.Tag = noLockTag;
        }
        #endregion
    }
}

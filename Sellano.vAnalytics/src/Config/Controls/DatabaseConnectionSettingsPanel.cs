/*
 * Holds a WinForms panel where the user enters a database server's host, port, instance, database
 * name, credentials and sign-in type, and checks them before the hosting stage moves on. The host
 * configures it with chained Set methods that return the panel, and property setters write to the
 * boxes through Context.ParentControl.RunInUIThread. When the panel's Validating event fires, a
 * blank name and instance are filled from Context.DbSettings, and a blank host and port fall back
 * to the stored defaults. ValidateDatabaseConnectionSettings then runs its checks in order and
 * cancels the event on the first failure. A passing run leaves the built string in
 * ConnectionString, and any later edit in a text box clears the stage's validation status through
 * the context.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Sellano.vAnalytics.Config.Validation;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Config.Controls
{
	/// <summary>
	/// Everything outside the panel is reached through the DbPanelContext: the parent control for
	/// UI-thread calls and dialogs, DbSettings for configured values, ConfigManager for messages,
	/// and CancellationManager for the cancel token.
	/// </summary>
	public class DatabaseConnectionSettingsPanel : UserControl
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// {0} takes the database name, e.g. "Sales" gives "Database Settings (Sales):".
		/// </summary>
		private const string DatabasePanelLabel = "Database Settings ({0}):";

		#region Constructors

	    /// <summary>
	    /// Assigned once in the constructor and non-null afterwards, since a null context throws
	    /// before the assignment.
	    /// </summary>
	    private readonly DbPanelContext Context;
        
		/// <summary>
		/// With only this constructor, DefaultDbHost and DefaultDbPort stay null until
		/// SetDefaultDbServer is called, so a blank host or port box would hand null to the
		/// validation checks.
		/// </summary>
		public DatabaseConnectionSettingsPanel(DbPanelContext context)
		{
            InitializeComponent();

            if (context == null)
            {
                throw new ArgumentNullException("Context cannot be null");
			}
            Context = context;
        }

        public DatabaseConnectionSettingsPanel(DbPanelContext context, string databaseServer, string databasePort) : this(context)
		{
			// Both defaults are required here because validation falls back to them when the boxes
			// are empty.
			if (string.IsNullOrEmpty(databaseServer) || string.IsNullOrEmpty(databasePort))
			{
				throw new ArgumentNullException("Database server/port cannot be null or empty");
			}

			DefaultDbHost = databaseServer;
            DefaultDbPort = databasePort;
        }

		#endregion //Constructors

		#region Properties

	    /// <summary>
	    /// Fallback host read by validation when the host box is empty; set by the second
	    /// constructor or by SetDefaultDbServer.
	    /// </summary>
	    private string DefaultDbHost { get; set; }

	    /// <summary>
	    /// Fallback port, kept as text; it is parsed only inside validation.
	    /// </summary>
	    private string DefaultDbPort { get; set; }

		/// <summary>
		/// Joins the two defaults with a colon, e.g. host "dbhost" and port "1433" give
		/// "dbhost:1433".
		/// </summary>
		private string FQDbServer => $"{DefaultDbHost}:{DefaultDbPort}";

		/// <summary>
		/// Derived from the checkbox each time it is read, so it follows the box's current state.
		/// </summary>
		private bool IsWindowsAuth => AuthenticationType == DbAuthenticationType.Windows;

		/// <summary>
		/// Setters do nothing before the controls exist and write through the UI thread. Getters
		/// read Text directly.
		/// </summary>
		public string DbHost
		{
			get => txtDBServerHost?.Text;
			set
			{
				if (txtDBServerHost != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						txtDBServerHost.Text = value;
					});
				}
			}
		}

		public string DbPort
		{
			get => txtDBServerPort?.Text;
			set
			{
				if (txtDBServerPort != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						txtDBServerPort.Text = value;
					});
				}
			}
		}

		public string DbInstance
		{
			get => txtDBServerInstance?.Text;
			set
			{
				if (txtDBServerInstance != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						txtDBServerInstance.Text = value;
					});
				}
			}
		}

		public string DbName
		{
			get => txtDatabaseName?.Text;
			set
			{
				if (txtDatabaseName != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						txtDatabaseName.Text = value;
					});
				}
			}
		}

	    public string DbUsername
	    {
			get => txtDBServerUsername?.Text;
			set
			{
				if (txtDBServerUsername != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						txtDBServerUsername.Text = value;
					});
				}
			}
		}

	    public string DbPassword
	    {
			get => txtDBServerPassword?.Text;
			set
			{
				if (txtDBServerPassword != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						txtDBServerPassword.Text = value;
					});
				}
			}
		}

        /// <summary>
        /// Unlike the other properties, this reads and writes lblTitle directly, without
        /// RunInUIThread or a null check.
        /// </summary>
        public string Title
        {
			get => lblTitle.Text;
			set => lblTitle.Text = value;
        }

	    public DbAuthenticationType AuthenticationType
	    {
			// With no checkbox, the type always reads as SQL Server.
			get => (checkboxDbUseWindowsAuth != null && checkboxDbUseWindowsAuth.Checked) ? DbAuthenticationType.Windows : DbAuthenticationType.SQLServer;
			// Windows checks the box, and any other value unchecks it.
			set
			{
				if (checkboxDbUseWindowsAuth != null)
				{
					Context.ParentControl.RunInUIThread(() =>
					{
						checkboxDbUseWindowsAuth.Checked = value == DbAuthenticationType.Windows;
					});
				}
			}
		}

		/// <summary>
		/// Holds the string built by the last validation that got past the SQL Server check.
		/// </summary>
		public string ConnectionString { get; private set; }

		#endregion Properties

		#region Publics
		
		/// <summary>
		/// Uses the typed name first, then the configured name. If neither is set, the title keeps
		/// its current text and visibility, which the designer leaves hidden.
		/// </summary>
		public DatabaseConnectionSettingsPanel SetDefaultHeader()
		{
			if (!string.IsNullOrEmpty(DbName))
			{
				Context.ParentControl.RunInUIThread(() =>
				{
					lblTitle.Text = string.Format(DatabasePanelLabel, DbName);
					lblTitle.Visible = true;
				});
			}
			else if (Context != null && Context.DbSettings != null && Context.DbSettings.DbName != null)
			{
				Context.ParentControl.RunInUIThread(() =>
				{
					lblTitle.Text = string.Format(DatabasePanelLabel, Context.DbSettings.DbName);
					lblTitle.Visible = true;
				});
			}

			// Returns the panel so calls can be chained, e.g.
			// SetDbServer(...).SetCredentials(...).SetAuthType(...).
			return this;
		}

		/// <summary>
		/// Only stores the fallbacks and leaves the boxes untouched; unlike the second constructor,
		/// it accepts null or empty values.
		/// </summary>
		public DatabaseConnectionSettingsPanel SetDefaultDbServer(string defaultDatabaseServer, string defaultDatabasePort)
		{
			DefaultDbHost = defaultDatabaseServer;
			DefaultDbPort = defaultDatabasePort;
			return this;
		}
		
		/// <summary>
		/// Writes straight into the host and port boxes, so null or empty arguments clear them.
		/// </summary>
		public DatabaseConnectionSettingsPanel SetDbServer(string databaseServer, string databasePort)
		{
			DbHost = databaseServer;
			DbPort = databasePort;
			return this;
		}
	    
		public DatabaseConnectionSettingsPanel SetCredentials(string defaultUsername, string defaultPassword, bool forceUse = false )
		{
			// Defaults are written only when both fields are empty, so credentials the user typed
			// are kept unless forceUse is set.
			if (forceUse || (string.IsNullOrEmpty(DbUsername) && string.IsNullOrEmpty(DbPassword)))
			{
				// With forceUse both boxes are replaced, even by null or empty defaults, which
				// clears whatever the user typed.
				DbUsername = defaultUsername;
				DbPassword = defaultPassword;
			}
			return this;
        }

		public DatabaseConnectionSettingsPanel SetAuthType(DbAuthenticationType authType = DbAuthenticationType.SQLServer)
		{
			// Passing the enum's default value leaves the checkbox as it is. Field enabling is
			// refreshed in either case.
			if (authType != default(DbAuthenticationType))
			{
				AuthenticationType = authType;
			}

			// Runs even when authType is left at its default, so the credential boxes' enabled
			// state is recomputed from the checkbox's current state.
			ApplyAuthenticationSettings();
			
			return this;
		}

        /// <summary>
        /// The name is always overwritten, so a null name clears the box, but the instance changes
        /// only when a non-empty value is given; e.g. SetDbName("Sales") keeps a typed instance.
        /// </summary>
        public DatabaseConnectionSettingsPanel SetDbName(string databaseName, string databaseInstance = null)
		{
			DbName = databaseName;
            if (!string.IsNullOrEmpty(databaseInstance))
            {
                DbInstance = databaseInstance;
            }
			return this;
        }

        #endregion //Public

		#region Validation

		private void txtDBServerUsername_Validating(object sender, CancelEventArgs e)
        {
            // A username is required only for SQL Server sign-in. A failure shows the red marker
            // and cancels focus change through ErrorOccured.
            Validator.Validate(AuthenticationType == DbAuthenticationType.Windows || !string.IsNullOrEmpty(DbUsername),
                () =>
                {
                    Context.ParentControl.RunInUIThread(() =>
                    {
                        lblUsernameError.Visible = false;
                    });
                },
                () =>
                {
                    Context.ParentControl.RunInUIThread(() =>
                    {
                        lblUsernameError.Visible = true;
                    });
                        e.ErrorOccured();
                    Logger.Debug("Textbox txtDBServerUsername was empty");
                });
        }

        private void txtDBServerPassword_Validating(object sender, CancelEventArgs e)
        {
            // Same rule as the username: under Windows sign-in an empty password passes.
            Validator.Validate(AuthenticationType == DbAuthenticationType.Windows || !string.IsNullOrEmpty(DbPassword),
                () =>
                {
                    Context.ParentControl.RunInUIThread(() =>
                    {
                        lblPasswordError.Visible = false;
                    });
                },
                () =>
                {
                    Context.ParentControl.RunInUIThread(() =>
                    {
                        lblPasswordError.Visible = true;
                    });
                        e.ErrorOccured();
                    Logger.Debug("Textbox txtDBServerPassword was empty");
                });
        }

        private void DatabaseConnectionSettingsPanel_Validating(object sender, CancelEventArgs e)
		{
			// Filling blank fields here instead of in the setters means a box left empty by the
			// user shows the configured value after validation.
			Logger.Debug("{0}_Validating Validation started", this.Name);
			// An empty name or instance is filled from DbSettings before the checks run, so a
			// blank field means the configured default. The header is refreshed to show the name
			// that was filled in.
			if (string.IsNullOrEmpty(DbName) && Context.DbSettings != null && !string.IsNullOrEmpty(Context.DbSettings.DbName))
			{
				Context.ParentControl.RunInUIThread(() =>
				{
					DbName = Context.DbSettings.DbName;
				});
				SetDefaultHeader();
			}
			if (string.IsNullOrEmpty(DbInstance) && Context.DbSettings != null && !string.IsNullOrEmpty(Context.DbSettings.Instance))
			{
				Context.ParentControl.RunInUIThread(() =>
				{
					DbInstance = Context.DbSettings.Instance;
				});
			}
			// A null DbSettings yields an empty table name, which makes the final table check
			// skip.
			var defaultDbTable = Context.DbSettings != null ? Context.DbSettings.DefaultTable : string.Empty;
			var validationSucceeded = ValidateDatabaseConnectionSettings(DbInstance, DbName, DbUsername, DbPassword, defaultDbTable);

			// A false result cancels the event. An OperationCanceledException from the cancel
			// token is not caught here and reaches whatever raised Validating.
			if (!validationSucceeded)
			{
				e.ErrorOccured();
			}
		}
        /// <summary>
        /// Runs the checks in a fixed order: reachable, SQL Server, connection string, credentials,
        /// then the required table. The first failure shows its own error box and returns false, so
        /// later checks never run against a host that failed an earlier one. A cancel request
        /// throws OperationCanceledException after each blocking call, before any result is shown.
        /// </summary>
        private bool ValidateDatabaseConnectionSettings(string instance, string database, string username, string password, string defaultDbTable)
        {
	        // The Windows sign-in notice only informs the user and never stops validation. Its
	        // text is formatted with the database name.
	        if (AuthenticationType == DbAuthenticationType.Windows)
	        {
		        // The message is formatted with the database name at the ShowMessage call, so an
		        // empty name leaves that slot empty.
		        var warningWindowsAuthEnabled = new InfrastructureMessageBox
		        {
			        Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_WindowsAuthEnabled_withParam,
														Context.ConfigManager.ShortInfrastructureType),
			        Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_WarningTitle,
														Context.ConfigManager.ShortInfrastructureType)
		        };
		        Context.ParentControl.ShowMessage(string.Format(warningWindowsAuthEnabled.Message, database), warningWindowsAuthEnabled.Title, MessageBoxButtons.OK);
	        }

            // Every check below calls ThrowIfCancellationRequested on this token once its blocking
            // call has returned.
            var cancellationToken = Context.CancellationManager.GetCancellationTokenForCurrentThread();

            // Empty fields fall back to the defaults from the constructor or SetDefaultDbServer.
            // For example, an empty port box with DefaultDbPort "5000" gives port "5000".
            var port = string.IsNullOrEmpty(DbPort) ? DefaultDbPort : DbPort;
			var host = string.IsNullOrEmpty(DbHost) ? DefaultDbHost : DbHost;

			// An empty or non-numeric port leaves portNumeric at 0, and the checks below still
			// receive that 0.
			if (!int.TryParse(port, out var portNumeric))
			{
				Logger.Warn("Provided DB port is not a number! DbPort: {0}.", DbPort);
			}

			Logger.Debug("Starting Validation IsAbleToConnect with host: {0} and port: {1}", host, port);
			// The probe uses the bare host, because the instance suffix is added only for the
			// connection string. E.g. an empty host box with DefaultDbHost "dbhost" and port
			// "1433" probes dbhost on 1433.
			var isAbleToConnect = Validator.IsAbleToConnect(host, portNumeric);
			Logger.Debug("Validation IsAbleToConnect finished with {0} result.", isAbleToConnect);
			// Checked only after the call returns, so a cancel during the probe takes effect here,
			// before any error box.
			cancellationToken.ThrowIfCancellationRequested();
			if (!isAbleToConnect)
            {
                var connectionWentWrong = new InfrastructureMessageBox
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_DatabaseConnection_withParams3,
															Context.ConfigManager.ShortInfrastructureType),
					Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,
															Context.ConfigManager.ShortInfrastructureType)
				};
				Logger.Debug("Validation IsAbleToConnect failed. Error message box shown");
                // This message takes three values: component name, host, then port.
                ShowError(string.Format(connectionWentWrong.Message, Context.ConfigManager.CurrentComponent.ComponentName, host, port), connectionWentWrong.Title);
                return false;
            }

	        Logger.Debug("Starting Validation IsMsSqlServer with host: {0} and port: {1}", host, port);
	        // Reached only after the reachability probe passed, and it probes the same host and
	        // parsed port.
	        var isMsSqlServer = Validator.IsMsSqlServer(host, portNumeric);
	        Logger.Debug("Validation IsMsSqlServer finished with {0} result.", isMsSqlServer);
	        cancellationToken.ThrowIfCancellationRequested();
	        if (!isMsSqlServer)
	        {
		        var notDatabaseServerMessage = new InfrastructureMessageBox
		        {
			        Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_IsNotDatabaseServer,
														Context.ConfigManager.ShortInfrastructureType),
					Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,
														Context.ConfigManager.ShortInfrastructureType)
				};
		        Logger.Debug("Validation IsMsSqlServer failed. Error message box shown");
		        ShowError(notDatabaseServerMessage.Message, notDatabaseServerMessage.Title);
		        return false;
	        }
	        
			// A named instance is appended as host\instance, as on the main database's panel.
			if (!string.IsNullOrEmpty(instance))
				host += @"\" + instance;

			// ConnectionString is assigned only when building succeeds. If an earlier check fails
			// or this call throws, it keeps the value from the previous run.
			try
            {
                // Receives the host with any instance suffix, the port as text rather than the
                // parsed number, and the Windows sign-in flag. E.g. "dbhost", instance
                // "SQLEXPRESS" and port "1433" arrive as host "dbhost\SQLEXPRESS" and port "1433".
                // Any exception is reported as the provider-identification error.
                ConnectionString = DatabaseUtil.BuildConnectionString(host, port, database, username, password, Context.DbSettings.DbProvider, IsWindowsAuth);
            }
            catch (Exception exc)
            {
                var identifyInstalledProviderFailed = new InfrastructureMessageBox
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_IdentifyInstalledProviderFailed,
														Context.ConfigManager.ShortInfrastructureType),
					Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,
														Context.ConfigManager.ShortInfrastructureType)
				};
				Logger.Error(exc, string.Format("BuildConnectionString failed due to error: {0}", exc.Message));
                ShowError(identifyInstalledProviderFailed.Message, identifyInstalledProviderFailed.Title);
                return false;
            }

			// The password is masked here and must stay out of the log.
			Logger.Debug("TestConnection Validation started with server: {0} (port:{1}), database: {2}, username: {3}, password=\"******\"", host, port, database, username);
			// Tests the string just assigned above, so a failure here concerns this run's values,
			// reported as a credentials error.
			var testConnectionResult = DatabaseUtil.TestConnection(ConnectionString, Context.DbSettings.DbProvider);
			Logger.Debug("TestConnection Validation finished with {0} result", testConnectionResult);
            cancellationToken.ThrowIfCancellationRequested();
			if (!testConnectionResult)
			{
				var cantConnectMessage = new InfrastructureMessageBox
				{
					Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_InvalidDatabaseCredentials_withParam,Context.ConfigManager.ShortInfrastructureType),
					Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,Context.ConfigManager.ShortInfrastructureType)
				};
				
				Logger.Debug("Validation SQLUtil.TestConnection failed. Error message box shown");
				// The credentials message takes the database name as its only value.
				ShowError(string.Format(cantConnectMessage.Message, database), cantConnectMessage.Title);
				return false;
			}

            // An empty table name, including the case where DbSettings is null, skips this check.
            if (!string.IsNullOrEmpty(defaultDbTable))
            {
				Logger.Debug("IsTableExists Validation started with DBTable: {0}", defaultDbTable);
				// Uses the same connection string, so the table is looked up in the database whose
				// connection test just passed.
				var mandatoryTableExists = Validator.DoesTableExist(ConnectionString, defaultDbTable, Context.DbSettings.DbProvider);
				Logger.Debug("IsTableExists Validation finished with {0} result", mandatoryTableExists);
				cancellationToken.ThrowIfCancellationRequested();
                if (!mandatoryTableExists)
                {
                    var missingTable = new InfrastructureMessageBox
                    {
                        Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_DatabaseDoesNotContainNecessaryInfo,
															Context.ConfigManager.ShortInfrastructureType),
						Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationError_UnsuccessfulValidationTitle,
															Context.ConfigManager.ShortInfrastructureType)
					};
					Logger.Debug("Validation IsTableExists failed. Error message box shown");
                    ShowError(missingTable.Message, missingTable.Title);
                    return false;
                }
            }

            // Reached only when every check passed, at which point ConnectionString holds this
            // run's string.
            return true;
        }

        /// <summary>
        /// The dialog is created and shown through RunInUIThread, with the parent component as
        /// owner.
        /// </summary>
        private void ShowError(string message, string header)
        {
            Context.ParentControl.RunInUIThread(() =>
			{
				var errorMessageBox = new ErrorMessageBox(message, header);
                // ShowDialog is modal, so it returns only when the user closes the error box.
                errorMessageBox.ShowDialog(Context.ParentControl.ParentComponent);
            });
        }

        #endregion Validations

        #region Events

        /// <summary>
        /// Any edit clears the stage's validation result, so a previous pass does not carry over to
        /// changed values.
        /// </summary>
        private void ResetValidationStatus(object sender, EventArgs e)
        {
            // Wired to TextChanged on all six text boxes. Setters such as SetDbServer also change
            // Text, so filling the boxes from code clears the status as well.
            Context.ParentControl.ResetStageValidationStatus();
        }

		/// <summary>
		/// Windows sign-in disables the credential boxes, and the Validating handlers then accept
		/// them empty. The tag matches the one the designer puts on the checkbox, and null clears
		/// it again for SQL Server sign-in.
		/// </summary>
		private void ApplyAuthenticationSettings()
		{
			txtDBServerUsername.Enabled = !IsWindowsAuth;
			txtDBServerPassword.Enabled = !IsWindowsAuth;
			// Windows sign-in gives the credential boxes the same tag the designer puts on the
			// checkbox; SQL Server sign-in sets it back to null.
			var tag = IsWindowsAuth ? "do-not-lock" : null;
			txtDBServerUsername.Tag = tag;
			txtDBServerPassword.Tag = tag;
		}
        #endregion //Events

        /// <summary>
        /// Without a context or DbSettings the handler returns at once, and the Windows sign-in
        /// checkbox stays hidden.
        /// </summary>
        private void DatabaseConnectionSettingsPanel_Load(object sender, EventArgs e)
		{
			if (Context == null || Context.DbSettings == null) return;

			// The Windows sign-in checkbox is shown only for MsSql and only when the config flag
			// is set. In every other case it stays hidden, as the designer leaves it.
			if (Context.DbSettings.DbProvider == DbProvider.MsSql)
			{
				// Read as a bool from configuration, so the flag alone decides whether MsSql
				// panels show the checkbox.
				var showWindowsAuth = Context.ConfigManager.GetConfigValue<bool>("van.configUtility.db.windowsAuth.display");
				checkboxDbUseWindowsAuth.Visible = showWindowsAuth;
			}
		}

		#region Validations

		/// <summary>
		/// Only digits and control keys such as Backspace reach the port box. The designer also
		/// turns off shortcuts there, which blocks pasting.
		/// </summary>
		private void txtDBServerPort_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Handled set to true drops the character. E.g. '5' and Backspace reach the box, while
			// 'a' or '-' do not.
			if (Char.IsControl(e.KeyChar) || Char.IsDigit(e.KeyChar))
				e.Handled = false;
			else
				e.Handled = true;
		}

		#endregion //Validations

		#region Component Designer generated code

		/// <summary>
		/// Designer container freed in Dispose when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.PictureBox iconValidationFailed;
		private System.Windows.Forms.Label lblPasswordError;
		private System.Windows.Forms.Label lblUsernameError;
		/// <summary>
		/// CueTextBox boxes show the hint "leave blank if default" set below. Empty name and
		/// instance are filled from DbSettings, and empty host and port fall back to the defaults.
		/// </summary>
		private CueTextBox txtDBServerInstance;
		private CueTextBox txtDatabaseName;
		private System.Windows.Forms.Label lblInstanceName;
		private System.Windows.Forms.Label lblDbName;
		private System.Windows.Forms.Label lblDbUsername;
		/// <summary>
		/// Masks its text through UseSystemPasswordChar; the DbPassword getter still returns the
		/// plain text.
		/// </summary>
		private System.Windows.Forms.TextBox txtDBServerPassword;
		private System.Windows.Forms.Label lblDbPassword;
		private System.Windows.Forms.TextBox txtDBServerUsername;
		private System.Windows.Forms.PictureBox iconValidationSucceeded;
		/// <summary>
		/// Starts hidden and disabled in the designer; the Load handler can only change its
		/// visibility.
		/// </summary>
		private System.Windows.Forms.CheckBox checkboxDbUseWindowsAuth;
		private CueTextBox txtDBServerHost;
		private System.Windows.Forms.Label lblDbHostName;
		private System.Windows.Forms.Label lblDbHostPort;
		private CueTextBox txtDBServerPort;

		/// <summary>
		/// Runs the base Dispose in every case, after the container when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Must run before anything touches the controls, which is why the constructor calls it
		/// first. It loads the two icon images from resources and wires the events: TextChanged on
		/// six boxes, Validating on username, password and the panel, KeyPress on the port box, and
		/// Load. lblTitle starts hidden and holds the unformatted label with its {0} placeholder
		/// until SetDefaultHeader fills it. Each control has CausesValidation set to false, so
		/// moving focus between them does not raise each other's Validating events.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseConnectionSettingsPanel));
			this.lblTitle = new System.Windows.Forms.Label();
			this.iconValidationFailed = new System.Windows.Forms.PictureBox();
			this.lblPasswordError = new System.Windows.Forms.Label();
			this.lblUsernameError = new System.Windows.Forms.Label();
			this.lblInstanceName = new System.Windows.Forms.Label();
			this.lblDbName = new System.Windows.Forms.Label();
			this.lblDbUsername = new System.Windows.Forms.Label();
			this.txtDBServerPassword = new System.Windows.Forms.TextBox();
			this.lblDbPassword = new System.Windows.Forms.Label();
			this.txtDBServerUsername = new System.Windows.Forms.TextBox();
			this.iconValidationSucceeded = new System.Windows.Forms.PictureBox();
			this.checkboxDbUseWindowsAuth = new System.Windows.Forms.CheckBox();
			this.lblDbHostName = new System.Windows.Forms.Label();
			this.lblDbHostPort = new System.Windows.Forms.Label();
			this.txtDBServerPort = new CueTextBox();
			this.txtDBServerHost = new CueTextBox();
			this.txtDBServerInstance = new CueTextBox();
			this.txtDatabaseName = new CueTextBox();
			((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded)).BeginInit();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.CausesValidation = false;
			this.lblTitle.Font = new System.Drawing.Font("Calibri", 11F);
			this.lblTitle.Location = new System.Drawing.Point(0, 3);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(644, 19);
			this.lblTitle.TabIndex = 1173;
			this.lblTitle.Text = DatabasePanelLabel;
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblTitle.Visible = false;
			// 
			// iconValidationFailed
			// 
			this.iconValidationFailed.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed.Image")));
			this.iconValidationFailed.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationFailed.InitialImage")));
			this.iconValidationFailed.Location = new System.Drawing.Point(526, 239);
			this.iconValidationFailed.Margin = new System.Windows.Forms.Padding(2);
			this.iconValidationFailed.Name = "iconValidationFailed";
			this.iconValidationFailed.Size = new System.Drawing.Size(14, 14);
			this.iconValidationFailed.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.iconValidationFailed.TabIndex = 1172;
			this.iconValidationFailed.TabStop = false;
			this.iconValidationFailed.Visible = false;
			// 
			// lblPasswordError
			// 
			this.lblPasswordError.AutoSize = true;
			this.lblPasswordError.CausesValidation = false;
			this.lblPasswordError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblPasswordError.ForeColor = System.Drawing.Color.Red;
			this.lblPasswordError.Location = new System.Drawing.Point(523, 189);
			this.lblPasswordError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblPasswordError.Name = "lblPasswordError";
			this.lblPasswordError.Size = new System.Drawing.Size(15, 17);
			this.lblPasswordError.TabIndex = 1171;
			this.lblPasswordError.Text = "*";
			this.lblPasswordError.Visible = false;
			// 
			// lblUsernameError
			// 
			this.lblUsernameError.AutoSize = true;
			this.lblUsernameError.CausesValidation = false;
			this.lblUsernameError.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblUsernameError.ForeColor = System.Drawing.Color.Red;
			this.lblUsernameError.Location = new System.Drawing.Point(523, 159);
			this.lblUsernameError.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblUsernameError.Name = "lblUsernameError";
			this.lblUsernameError.Size = new System.Drawing.Size(15, 17);
			this.lblUsernameError.TabIndex = 1170;
			this.lblUsernameError.Text = "*";
			this.lblUsernameError.Visible = false;
			// 
			// lblInstanceName
			// 
			this.lblInstanceName.CausesValidation = false;
			this.lblInstanceName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblInstanceName.Location = new System.Drawing.Point(4, 102);
			this.lblInstanceName.Name = "lblInstanceName";
			this.lblInstanceName.Size = new System.Drawing.Size(202, 17);
			this.lblInstanceName.TabIndex = 1166;
			this.lblInstanceName.Text = "Instance Name:";
			this.lblInstanceName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblDbName
			// 
			this.lblDbName.CausesValidation = false;
			this.lblDbName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDbName.Location = new System.Drawing.Point(4, 132);
			this.lblDbName.Name = "lblDbName";
			this.lblDbName.Size = new System.Drawing.Size(202, 17);
			this.lblDbName.TabIndex = 1169;
			this.lblDbName.Text = "Database Name:";
			this.lblDbName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblDbUsername
			// 
			this.lblDbUsername.CausesValidation = false;
			this.lblDbUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDbUsername.Location = new System.Drawing.Point(3, 161);
			this.lblDbUsername.Name = "lblDbUsername";
			this.lblDbUsername.Size = new System.Drawing.Size(203, 17);
			this.lblDbUsername.TabIndex = 1167;
			this.lblDbUsername.Text = "Username:";
			this.lblDbUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtDBServerPassword
			// 
			this.txtDBServerPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDBServerPassword.CausesValidation = false;
			this.txtDBServerPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtDBServerPassword.Location = new System.Drawing.Point(210, 189);
			this.txtDBServerPassword.Name = "txtDBServerPassword";
			this.txtDBServerPassword.Size = new System.Drawing.Size(307, 24);
			this.txtDBServerPassword.TabIndex = 1165;
			this.txtDBServerPassword.UseSystemPasswordChar = true;
			this.txtDBServerPassword.TextChanged += new System.EventHandler(this.ResetValidationStatus);
			this.txtDBServerPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtDBServerPassword_Validating);
			// 
			// lblDbPassword
			// 
			this.lblDbPassword.CausesValidation = false;
			this.lblDbPassword.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDbPassword.Location = new System.Drawing.Point(3, 191);
			this.lblDbPassword.Name = "lblDbPassword";
			this.lblDbPassword.Size = new System.Drawing.Size(203, 17);
			this.lblDbPassword.TabIndex = 1168;
			this.lblDbPassword.Text = "Password:";
			this.lblDbPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtDBServerUsername
			// 
			this.txtDBServerUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDBServerUsername.CausesValidation = false;
			this.txtDBServerUsername.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtDBServerUsername.Location = new System.Drawing.Point(210, 159);
			this.txtDBServerUsername.Name = "txtDBServerUsername";
			this.txtDBServerUsername.Size = new System.Drawing.Size(307, 24);
			this.txtDBServerUsername.TabIndex = 1164;
			this.txtDBServerUsername.TextChanged += new System.EventHandler(this.ResetValidationStatus);
			this.txtDBServerUsername.Validating += new System.ComponentModel.CancelEventHandler(this.txtDBServerUsername_Validating);
			// 
			// iconValidationSucceeded
			// 
			this.iconValidationSucceeded.Image = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded.Image")));
			this.iconValidationSucceeded.InitialImage = ((System.Drawing.Image)(resources.GetObject("iconValidationSucceeded.InitialImage")));
			this.iconValidationSucceeded.Location = new System.Drawing.Point(526, 239);
			this.iconValidationSucceeded.Margin = new System.Windows.Forms.Padding(2);
			this.iconValidationSucceeded.Name = "iconValidationSucceeded";
			this.iconValidationSucceeded.Size = new System.Drawing.Size(14, 14);
			this.iconValidationSucceeded.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.iconValidationSucceeded.TabIndex = 1174;
			this.iconValidationSucceeded.TabStop = false;
			this.iconValidationSucceeded.Visible = false;
			// 
			// checkboxDbUseWindowsAuth
			// 
			this.checkboxDbUseWindowsAuth.AutoSize = true;
			this.checkboxDbUseWindowsAuth.CausesValidation = false;
			this.checkboxDbUseWindowsAuth.Enabled = false;
			this.checkboxDbUseWindowsAuth.Font = new System.Drawing.Font("Calibri", 10.17801F);
			this.checkboxDbUseWindowsAuth.Location = new System.Drawing.Point(210, 222);
			this.checkboxDbUseWindowsAuth.Name = "checkboxDbUseWindowsAuth";
			this.checkboxDbUseWindowsAuth.Size = new System.Drawing.Size(188, 21);
			this.checkboxDbUseWindowsAuth.TabIndex = 1175;
			this.checkboxDbUseWindowsAuth.Tag = "do-not-lock";
			this.checkboxDbUseWindowsAuth.Text = "Use Windows authentication";
			this.checkboxDbUseWindowsAuth.UseVisualStyleBackColor = true;
			this.checkboxDbUseWindowsAuth.Visible = false;
			// 
			// lblDbHostName
			// 
			this.lblDbHostName.CausesValidation = false;
			this.lblDbHostName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDbHostName.Location = new System.Drawing.Point(4, 42);
			this.lblDbHostName.Name = "lblDbHostName";
			this.lblDbHostName.Size = new System.Drawing.Size(202, 17);
			this.lblDbHostName.TabIndex = 1177;
			this.lblDbHostName.Text = "Hostname:";
			this.lblDbHostName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblDbHostPort
			// 
			this.lblDbHostPort.CausesValidation = false;
			this.lblDbHostPort.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDbHostPort.Location = new System.Drawing.Point(4, 72);
			this.lblDbHostPort.Name = "lblDbHostPort";
			this.lblDbHostPort.Size = new System.Drawing.Size(202, 17);
			this.lblDbHostPort.TabIndex = 1179;
			this.lblDbHostPort.Text = "Port:";
			this.lblDbHostPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtDBServerPort
			// 
			this.txtDBServerPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDBServerPort.CausesValidation = false;
			this.txtDBServerPort.Cue = "leave blank if default";
			this.txtDBServerPort.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtDBServerPort.Location = new System.Drawing.Point(210, 70);
			this.txtDBServerPort.Margin = new System.Windows.Forms.Padding(2);
			this.txtDBServerPort.Name = "txtDBServerPort";
			this.txtDBServerPort.ShortcutsEnabled = false;
			this.txtDBServerPort.Size = new System.Drawing.Size(307, 24);
			this.txtDBServerPort.TabIndex = 1180;
			this.txtDBServerPort.TextChanged += new System.EventHandler(this.ResetValidationStatus);
			this.txtDBServerPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDBServerPort_KeyPress);
			// 
			// txtDBServerHost
			// 
			this.txtDBServerHost.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDBServerHost.CausesValidation = false;
			this.txtDBServerHost.Cue = "leave blank if default";
			this.txtDBServerHost.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtDBServerHost.Location = new System.Drawing.Point(210, 40);
			this.txtDBServerHost.Margin = new System.Windows.Forms.Padding(2);
			this.txtDBServerHost.Name = "txtDBServerHost";
			this.txtDBServerHost.Size = new System.Drawing.Size(307, 24);
			this.txtDBServerHost.TabIndex = 1176;
			this.txtDBServerHost.TextChanged += new System.EventHandler(this.ResetValidationStatus);
			// 
			// txtDBServerInstance
			// 
			this.txtDBServerInstance.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDBServerInstance.CausesValidation = false;
			this.txtDBServerInstance.Cue = "leave blank if default";
			this.txtDBServerInstance.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtDBServerInstance.Location = new System.Drawing.Point(210, 100);
			this.txtDBServerInstance.Margin = new System.Windows.Forms.Padding(2);
			this.txtDBServerInstance.Name = "txtDBServerInstance";
			this.txtDBServerInstance.Size = new System.Drawing.Size(307, 24);
			this.txtDBServerInstance.TabIndex = 1162;
			this.txtDBServerInstance.TextChanged += new System.EventHandler(this.ResetValidationStatus);
			// 
			// txtDatabaseName
			// 
			this.txtDatabaseName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDatabaseName.CausesValidation = false;
			this.txtDatabaseName.Cue = "leave blank if default";
			this.txtDatabaseName.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtDatabaseName.Location = new System.Drawing.Point(210, 130);
			this.txtDatabaseName.Margin = new System.Windows.Forms.Padding(2);
			this.txtDatabaseName.Name = "txtDatabaseName";
			this.txtDatabaseName.Size = new System.Drawing.Size(307, 24);
			this.txtDatabaseName.TabIndex = 1163;
			this.txtDatabaseName.TextChanged += new System.EventHandler(this.ResetValidationStatus);
			// 
			// DatabaseConnectionSettingsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.CausesValidation = false;
			this.Controls.Add(this.txtDBServerPort);
			this.Controls.Add(this.lblDbHostPort);
			this.Controls.Add(this.txtDBServerHost);
			this.Controls.Add(this.lblDbHostName);
			this.Controls.Add(this.checkboxDbUseWindowsAuth);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblPasswordError);
			this.Controls.Add(this.lblUsernameError);
			this.Controls.Add(this.txtDBServerInstance);
			this.Controls.Add(this.txtDatabaseName);
			this.Controls.Add(this.lblInstanceName);
			this.Controls.Add(this.lblDbName);
			this.Controls.Add(this.lblDbUsername);
			this.Controls.Add(this.txtDBServerPassword);
			this.Controls.Add(this.lblDbPassword);
			this.Controls.Add(this.txtDBServerUsername);
			this.Controls.Add(this.iconValidationFailed);
			this.Controls.Add(this.iconValidationSucceeded);
			this.Location = new System.Drawing.Point(3, 3);
			this.Name = "DatabaseConnectionSettingsPanel";
			this.Size = new System.Drawing.Size(650, 318);
			this.Load += new System.EventHandler(this.DatabaseConnectionSettingsPanel_Load);
			this.Validating += new System.ComponentModel.CancelEventHandler(this.DatabaseConnectionSettingsPanel_Validating);
			((System.ComponentModel.ISupportInitialize)(this.iconValidationFailed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.iconValidationSucceeded)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}

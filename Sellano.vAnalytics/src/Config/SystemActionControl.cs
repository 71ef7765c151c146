/*
 * A Windows Forms panel for adding or editing one monitored system. A load call copies a ViSystem
 * into the fields and splits its connInfo string into a key/value dictionary. The selected type
 * decides which detail group is shown and which keys are read and written. Save stays disabled
 * until a connection test passes, and any edit disables it again. Test, save and Sync Now all
 * write the form back into the same _system instance, which one of the two Transition methods must
 * have set first.
 */
namespace Sellano.vAnalytics.Config
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Sellano.Common;
    using Sellano.Common.Interfaces;
    using Sellano.Common.UI;
    using Sellano.vAnalytics.Collector;
    using Sellano.vAnalytics.Utils;
    using Sellano.vAnalytics.VAS;
    using System.Drawing;
    using NLog;

    /// <summary>
    /// Panel for adding or editing one monitored system. It shows database or HTTP details
    /// depending on the system type, plus TMS endpoint sync options.
    /// </summary>
    public sealed class SystemActionControl : ResizableUserControl
    {
        /// <summary>
        /// The focus handler compares the host box colour with this exact value. Changing it
        /// changes how both the hint setter and the focus handler recognise the placeholder.
        /// </summary>
        private static readonly Color HintColor = Color.Gray;

        /// <summary>
        /// Button captions only. Add and modify mode differ in this text and in whether the type
        /// combo is enabled; the save path is the same for both.
        /// </summary>
        private const string ActionAdd = "Add Infrastructure";
        private const string ActionModify = "Save Infrastructure";

        /// <summary>
        /// InitializeUI puts both detail groups here, replacing their designer positions of x 6 and
        /// x 5. Both groups therefore end up at x 6.
        /// </summary>
        private static readonly Point LocationAdditionalInfo = new Point(6, 179);

        /// <summary>
        /// Shown in the hint colour in add mode and cleared by the focus handler.
        /// </summary>
        private const string HintTextHost = "\"192.168.1.10\" or \"system.example\"";

        /// <summary>
        /// TransitionToConnectingState swaps between these two captions while a test runs.
        /// </summary>
        private const string TestButtonTextConnecting = "Connecting...";
        private const string TestButtonTextDefault = "Test Connection";
        /// <summary>
        /// Written to only when one of the two events has no subscriber.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// The instance being edited. In modify mode it is the caller's own object.
        /// PopulateSystemWithFormData writes into it in place, so test, save and Sync Now all
        /// change that object directly.
        /// </summary>
        private ViSystem _system;

        /// <summary>
        /// Only set when a DatabaseAndHttp system is loaded. Every load clears them first, so no
        /// value from an earlier load is kept.
        /// </summary>
        private string _ApiUserName;
        private string _ApiPassword;

        /// <summary>
        /// Raised by the action button after validation passes, with the filled-in _system in
        /// ViSystemEventArgs.
        /// </summary>
        public event EventHandler OnEventSystemSave;
        public event EventHandler OnEventCancelSystemAction;

        #region Enum

        /// <summary>
        /// Groups the system types by which detail fields apply to them. GetSystemConnectionType
        /// maps the combo text onto these values.
        /// </summary>
        private enum SystemConnectionType
        {
            Database,
            Http,
            DatabaseAndHttp,
            None
        }
        #endregion

        public SystemActionControl()
        {
            // The steps below must run after this, because they use the controls created here.
            InitializeComponent();
            // Moves the detail groups and fills the protocol list. Setting its index raises the
            // protocol change handler, which only disables save.
            InitializeUI();

            // Registration has to follow InitializeComponent, because the controls do not exist
            // before it runs.
            RegisterControlForResize(this.groupBoxSystemInfo, ResizeBehaviorType.Width);
            RegisterControlForResize(this.groupBoxSystemInfoHttp, ResizeBehaviorType.Width);
            RegisterControlForResize(this.groupBoxSystemInfoDb, ResizeBehaviorType.Width);
            RegisterControlForResize(this.groupBoxTmsEndpointSync, ResizeBehaviorType.Width);
            RegisterControlForResize(this.textBoxSystemName, ResizeBehaviorType.Width);
            RegisterControlForResize(this.textBoxSystemUsername, ResizeBehaviorType.Width);
            RegisterControlForResize(this.textBoxSystemPassword, ResizeBehaviorType.Width);
            RegisterControlForResize(this.textBoxSystemHost, ResizeBehaviorType.Width);
            RegisterControlForResize(this.comboBoxSystemType, ResizeBehaviorType.Width);
            RegisterControlForResize(this.textBoxSystemDescription, ResizeBehaviorType.Width);
            RegisterControlForResize(this.comboBoxSystemProtocol, ResizeBehaviorType.Width);
            RegisterControlForResize(this.textBoxSystemPortNumber, ResizeBehaviorType.Width);
            RegisterControlForResize(this.buttonOneTimeTmsEndpointSync, ResizeBehaviorType.Width);
            RegisterControlForResize(this.buttonSystemAction, ResizeBehaviorType.Location);
            RegisterControlForResize(this.buttonSystemCancel, ResizeBehaviorType.LocationRight);
            RegisterControlForResize(this.buttonSystemTest, ResizeBehaviorType.LocationWidth);
        }

        #region UI Initializations
        /// <summary>
        /// Overrides designer values. The two items must be added before SelectedIndex is set,
        /// because an index of 0 on an empty list is out of range.
        /// </summary>
        private void InitializeUI()
        {
            // Both detail groups share one position because only one of them is visible at a time.
            this.groupBoxSystemInfoHttp.Location = SystemActionControl.LocationAdditionalInfo;
            this.groupBoxSystemInfoDb.Location = SystemActionControl.LocationAdditionalInfo;

            // Clearing first keeps the list at exactly two entries.
            this.comboBoxSystemProtocol.Items.Clear();
            this.comboBoxSystemProtocol.Items.Add("HTTPS");
            this.comboBoxSystemProtocol.Items.Add("HTTP");
            // Index 0 is "HTTPS", the default, which matches the fallback used when a stored
            // system has no Protocol key.
            this.comboBoxSystemProtocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads a fresh ViSystem, so the new system's field values come from its defaults. Type
        /// selection is left open to the user.
        /// </summary>
        public void TransitionToSystemAdd()
        {
            this.comboBoxSystemType.Enabled = true;
            // Populate disables save too through the change handlers, but this call covers the
            // case where no text actually changes.
            DisableSystemSave();
            this.buttonSystemAction.Text = SystemActionControl.ActionAdd;
            this.PopulateSystemUIWithSystem(new ViSystem());
            // The hint goes in after PopulateSystemUIWithSystem has cleared the host box. The grey
            // colour is what lets the focus handler tell the hint apart from typed text.
            this.textBoxSystemHost.ForeColor = HintColor;
            this.textBoxSystemHost.Text = HintTextHost;
        }

        /// <summary>
        /// Type selection is locked and the host box is set up as real text.
        /// </summary>
        public void TransitionToSystemModify(VAS.ViSystem system)
        {
            // An existing system's type cannot change, because the connection keys stored for it
            // depend on that type.
            this.comboBoxSystemType.Enabled = false;
            DisableSystemSave();
            this.buttonSystemAction.Text = SystemActionControl.ActionModify;
            // Black marks the host text as real input; the focus handler only clears text shown in
            // the hint colour, so this must be set before the loaded host appears.
            this.textBoxSystemHost.ForeColor = Color.Black;
            this.PopulateSystemUIWithSystem(system);
        }

        /// <summary>
        /// Clears every field, then loads the given system. The text changes raise the edit
        /// handlers, so save ends up disabled.
        /// </summary>
        private void PopulateSystemUIWithSystem(ViSystem system)
        {
            // Populate type combo box
            this.comboBoxSystemType.Items.Clear();
            // The type combo is a DropDownList, so the user can pick only these descriptions.
            List<string> allowSystemDescs = SysDef.GetAllowSystemDescs();
            foreach (string s in allowSystemDescs)
            {
                this.comboBoxSystemType.Items.Add(s);
            }

            // Populate the rest of the system info
            this.textBoxSystemName.Clear();
            this.textBoxSystemHost.Clear();
            this.textBoxSystemDescription.Clear();
            this.textBoxSystemUsername.Clear();
            this.textBoxSystemPassword.Clear();
            this.textBoxSystemPortNumber.Clear();
            this.textBoxSystemDbName.Clear();

            // Populate the UI based on connection type
            {
                // Keys read below are PortNumber, DatabaseName, Protocol, ApiUsername, ApiPassword
                // and SyncTmsEndpoints. A missing key leaves its control cleared or defaulted.
                var dicConnection = StringDataUtil.DecomposeData(system.connInfo);

                // From here on, test, save and sync write into this instance.
                this._system = system;
                this._ApiUserName = null;
                this._ApiPassword = null;
                this.textBoxSystemName.Text = system.name;
                // Must follow the item list refill above: on a DropDownList, setting Text selects
                // the matching item, which raises SelectedIndexChanged, and that handler sets
                // which detail groups are visible. GetSystemConnectionType below reads this same
                // text, so it has to be set first.
                this.comboBoxSystemType.Text = SysDef.TypeToDesc(system.type);
                this.textBoxSystemHost.Text = system.host;
                this.textBoxSystemDescription.Text = system.description;

                this.textBoxSystemUsername.Text = system.username;
                this.textBoxSystemPassword.Text = system.password;



                // Each case fills only its own type's controls. The others keep the cleared values
                // from above.
                switch (GetSystemConnectionType())
                {
                    case SystemConnectionType.Database:
                        {
                            if (dicConnection.ContainsKey("PortNumber"))
                            {
                                this.textBoxSystemPortNumber.Text = dicConnection["PortNumber"];
                            }
                            if (dicConnection.ContainsKey("DatabaseName"))
                            {
                                this.textBoxSystemDbName.Text = dicConnection["DatabaseName"];
                            }
                            break;
                        }
                    case SystemConnectionType.Http:
                        {
                            // For example, a stored connInfo without a Protocol key shows "HTTPS".
                            this.comboBoxSystemProtocol.Text = dicConnection.ContainsKey("Protocol") ? dicConnection["Protocol"] : "HTTPS";
                            break;
                        }
                    case SystemConnectionType.DatabaseAndHttp:
                        {
                            if (dicConnection.ContainsKey("PortNumber"))
                            {
                                this.textBoxSystemPortNumber.Text = dicConnection["PortNumber"];
                            }
                            if (dicConnection.ContainsKey("DatabaseName"))
                            {
                                this.textBoxSystemDbName.Text = dicConnection["DatabaseName"];
                            }
                            this.comboBoxSystemProtocol.Text = dicConnection.ContainsKey("Protocol") ? dicConnection["Protocol"] : "HTTPS";

                            // Transparently override API Username and Password
                            this._ApiUserName = dicConnection.ContainsKey("ApiUsername") ? dicConnection["ApiUsername"] : system.username;
                            this._ApiPassword = dicConnection.ContainsKey("ApiPassword") ? dicConnection["ApiPassword"] : system.password;

                            break;
                        }
                }

                // Reads the type text that was set above, so the checkbox is loaded only for TMS.
                // For other types it keeps its previous state, but its group is hidden.
                if (IsSystemTms())
                {
                    // A missing key counts as periodic sync turned off.
                    this.checkBoxPeriodicTmsEndpointSync.Checked = dicConnection.ContainsKey("SyncTmsEndpoints") && Convert.ToBoolean(dicConnection["SyncTmsEndpoints"]);
                }
            }
        }

        /// <summary>
        /// Used when loading the checkbox, when setting the sync group's visibility and when
        /// deciding whether to write the SyncTmsEndpoints key.
        /// </summary>
        private bool IsSystemTms()
        {
            // Compares display descriptions, so it relies on the combo text matching
            // SysDef.TypeToDesc exactly.
            return this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("TMS"));
        }

        /// <summary>
        /// Decides the connection type from the displayed description. Any type not listed here,
        /// including an empty selection, counts as Http.
        /// </summary>
        private SystemConnectionType GetSystemConnectionType()
        {
            // Worked cases: TCS or VIDYO give DatabaseAndHttp. TMS, TPE, LYNC or VBRICK give
            // Database. Any other description falls through to Http.
            if (this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("TCS")) ||
                this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("VIDYO")))
            {
                return SystemConnectionType.DatabaseAndHttp;
            }
            else if (this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("TMS")) ||
                this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("TPE")) ||
                this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("LYNC")) ||
                this.comboBoxSystemType.Text.Equals(SysDef.TypeToDesc("VBRICK")))
            {
                return SystemConnectionType.Database;
            }
            else
            {
                // Reached by every description not matched above, such as an empty combo text
                // before any type is chosen.
                return SystemConnectionType.Http;
            }
        }

        /// <summary>
        /// Stops at the first empty required field and shows one message for it. Only emptiness is
        /// checked here.
        /// </summary>
        private bool ValidateEditedSystem()
        {
            // Any exception while reading the fields becomes a generic message and a false result,
            // so callers only need to check the boolean.
            try
            {
                if (string.IsNullOrEmpty(this.textBoxSystemName.Text))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter a system name.");
                    return false;
                }

                // On a DropDownList, empty text means no item is selected.
                if (string.IsNullOrEmpty(this.comboBoxSystemType.Text))
                {
                    System.Windows.Forms.MessageBox.Show("Please select a system type.");
                    return false;
                }

                if (string.IsNullOrEmpty(this.textBoxSystemHost.Text))
                {
                    System.Windows.Forms.MessageBox.Show("Please enter a host address.");
                    return false;
                }
            }
            catch (System.Exception)
            {
                System.Windows.Forms.MessageBox.Show("An unknown error occurred. Please try again.");
                return false;
            }

            // Reaching here means name, type and host are all non-empty. Test and save both depend
            // on that.
            return true;
        }

        private void DisableSystemSave()
        {
            EnableSystemSave(false);
        }

        /// <summary>
        /// The single place that sets both buttons, so the sync button can never be enabled while
        /// save is disabled.
        /// </summary>
        private void EnableSystemSave(bool enabled)
        {
            this.buttonSystemAction.Enabled = enabled;
            // The one-off sync button needs both a passed test and TmsUtil.CanDecode().
            this.buttonOneTimeTmsEndpointSync.Enabled = enabled && TmsUtil.CanDecode();
        }
        #endregion

        #region Input Changed Event Handlers
        /// <summary>
        /// Every edit handler in this region only disables save; enabling happens only after a
        /// successful test. They also fire during programmatic loading. The periodic-sync checkbox
        /// has no such handler, so toggling it leaves save as it is.
        /// </summary>
        private void textBoxSystemName_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        private void textBoxSystemDescription_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        private void textBoxSystemPortNumber_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        private void textBoxSystemDbName_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        private void textBoxSystemUsername_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        private void textBoxSystemPassword_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        private void textBoxSystemHost_TextChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }
        #endregion

        #region Button Click Event Handlers
        /// <summary>
        /// The host decides what Cancel does; this control does not clear its own fields.
        /// </summary>
        private void buttonSystemCancel_Click(object sender, EventArgs e)
        {
            if (null != OnEventCancelSystemAction)
            {
                // Raised with null sender and arguments. Without a subscriber, Cancel only logs
                // and shows an error.
                OnEventCancelSystemAction(null, null);
            }
            else
            {
                Logger.Error("Event handler SystemActionControl.OnEventCancelSystemAction not assigned");
                System.Windows.Forms.MessageBox.Show("Event handler SystemActionControl.OnEventCancelSystemAction not assigned");
            }
        }

        private void buttonSystemAction_Click(object sender, EventArgs e)
        {
            // Validation repeats here before the form is written into _system.
            if (ValidateEditedSystem())
            {
                // Returns _system itself, not a copy, so the subscriber receives the same object
                // the caller passed in modify mode.
                ViSystem system = PopulateSystemWithFormData();

                if (null != OnEventSystemSave)
                {
                    // The edited system goes out in ViSystemEventArgs with a null sender. Saving
                    // itself is up to the subscriber.
                    OnEventSystemSave(null, new ViSystemEventArgs(system));
                }
                else
                {
                    Logger.Error("Event handler SystemActionControl.OnEventSystemSave not assigned");
                    System.Windows.Forms.MessageBox.Show("Event handler SystemActionControl.OnEventSystemSave not assigned");
                }
            }
        }

        /// <summary>
        /// Writes the form values into _system and returns that same instance. Testing the
        /// connection and Sync Now call this too, so they also update _system even when nothing is
        /// saved. Needs TransitionToSystemAdd or TransitionToSystemModify to have set _system
        /// first.
        /// </summary>
        private ViSystem PopulateSystemWithFormData()
        {
            // The name, host, description and credentials are copied as typed, with no trimming or
            // format check.
            this._system.name = this.textBoxSystemName.Text;
            // DescToType reverses the TypeToDesc mapping used on load.
            this._system.type = SysDef.DescToType(this.comboBoxSystemType.Text);
            this._system.host = this.textBoxSystemHost.Text;
            this._system.description = this.textBoxSystemDescription.Text;
            this._system.username = this.textBoxSystemUsername.Text;
            this._system.password = this.textBoxSystemPassword.Text;

            // Must run after the username assignment above. ComposeConnectionInfoFromForm falls
            // back to _system.username for ApiUsername, so it needs the freshly typed value.
            this.ComposeConnectionInfoFromForm();

            return this._system;
        }

        private void ComposeConnectionInfoFromForm()
        {
            // Starts from the stored connection string rather than an empty dictionary, so keys
            // this form does not edit are kept, including keys written under a different
            // connection type.
            var dicConnection = StringDataUtil.DecomposeData(this._system.connInfo);

            // Uses the current combo text, so in add mode the chosen type decides which keys are
            // written.
            switch (this.GetSystemConnectionType())
            {
                case SystemConnectionType.Database:
                    {
                        // Port and database name are stored as raw text. An empty box stores an
                        // empty value rather than removing the key.
                        dicConnection["PortNumber"] = this.textBoxSystemPortNumber.Text;
                        dicConnection["DatabaseName"] = this.textBoxSystemDbName.Text;
                        break;
                    }
                case SystemConnectionType.Http:
                    {
                        // Stores "HTTPS" or "HTTP", the only items in the protocol list.
                        dicConnection["Protocol"] = this.comboBoxSystemProtocol.Text;
                        break;
                    }
                case SystemConnectionType.DatabaseAndHttp:
                    {
                        dicConnection["Protocol"] = this.comboBoxSystemProtocol.Text;
                        dicConnection["PortNumber"] = this.textBoxSystemPortNumber.Text;
                        dicConnection["DatabaseName"] = this.textBoxSystemDbName.Text;

                        // Worked case: a new TCS system typed with username "admin" has a null
                        // _ApiUserName, so ApiUsername becomes "admin". A loaded system keeps the
                        // value read from connInfo, or the username stored at load time.
                        dicConnection["ApiUsername"] = _ApiUserName ?? this._system.username;
                        break;
                    }
            }

            if (IsSystemTms())
            {
                // Stored as "True" or "False" using the invariant culture so Convert.ToBoolean
                // reads it back when the form is loaded again. For non-TMS types the key is left
                // unchanged.
                dicConnection["SyncTmsEndpoints"] = this.checkBoxPeriodicTmsEndpointSync.Checked.ToString(System.Globalization.CultureInfo.InvariantCulture) ;
            }
            // Serialises the whole dictionary back into _system, replacing the previous connInfo
            // string.
            this._system.connInfo = StringDataUtil.ComposeData(dicConnection);
        }

        /// <summary>
        /// Returns the test outcome, which the test button handler uses to turn save on or off.
        /// </summary>
        private bool TestSystemConnection()
        {
            // The wait cursor and disabled button show because the test call below blocks the UI
            // thread.
            this.TransitionToConnectingState(true);

            string message = null;

            // Tests the values currently in the form, not the last saved ones, and runs on the UI
            // thread. The test button stays disabled until it returns.
            TestConnectionStatus status = CollectorFactory.TestConnectionToSystem(this.PopulateSystemWithFormData(), CollectorFactory.TestTypes.All);

            // The status text is chosen only from status.Status and the type description.
            if (status.Status)
            {
                    message = string.Format("Connection to {0} succeeded", this.comboBoxSystemType.Text);
            }
            else
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message = string.Format("Connection to {0} failed: {1}", this.comboBoxSystemType.Text, message);
                }
                else
                {
                    message = string.Format("Connection to {0} failed", this.comboBoxSystemType.Text);
                }
            }

            // MessageBox.Show blocks, so the button keeps the connecting caption until the user
            // closes the message.
            MessageBox.Show(message);

            this.TransitionToConnectingState(false);
            return status.Status;
        }

        /// <summary>
        /// Cursor.Current changes the cursor for the current thread only; the true and false calls
        /// bracket the blocking test.
        /// </summary>
        private void TransitionToConnectingState(bool bConnecting)
        {
            Cursor.Current = bConnecting ? Cursors.WaitCursor : Cursors.Default;
            this.buttonSystemTest.Text = bConnecting ? TestButtonTextConnecting : TestButtonTextDefault;
            this.buttonSystemTest.Enabled = !bConnecting;
        }

        /// <summary>
        /// A failed validation shows its message and leaves save in whatever state the last edit
        /// left it.
        /// </summary>
        private void buttonSystemTest_Click(object sender, EventArgs e)
        {
            if (this.ValidateEditedSystem())
            {
                // Save is only enabled after a successful test. Every edit handler disables it
                // again, so a saved system has always passed a test with its current field values.
                this.EnableSystemSave(this.TestSystemConnection());
            }
        }
        #endregion

        #region Combo Box Changed Event Handlers
        /// <summary>
        /// Also raised by PopulateSystemUIWithSystem when it assigns the type text, which is how
        /// loading sets group visibility.
        /// </summary>
        private void comboBoxSystemType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A type change invalidates any earlier test, so save is turned off here as well.
            DisableSystemSave();

            SystemConnectionType selectedConnectionType = GetSystemConnectionType();
            // Both groups sit at LocationAdditionalInfo, so only one is shown at a time.
            // DatabaseAndHttp shows the database group, and its Protocol is still saved from the
            // hidden protocol combo.
            this.groupBoxSystemInfoDb.Visible = selectedConnectionType != SystemConnectionType.Http;
            this.groupBoxSystemInfoHttp.Visible = selectedConnectionType == SystemConnectionType.Http;
            // The TMS sync group is shown only for TMS; for other types the checkbox value is
            // neither loaded nor saved.
            this.groupBoxTmsEndpointSync.Visible = IsSystemTms();
        }
        #endregion

        /// <summary>
        /// Clears the grey hint the first time the box gets focus, so the user does not have to
        /// delete the placeholder.
        /// </summary>
        private void textBoxSystemHost_GotFocus(object sender, EventArgs e)
        {
            // After the first clear the colour is black, so later focus events keep whatever the
            // user typed.
            if (this.textBoxSystemHost.ForeColor == HintColor)
            {
                this.textBoxSystemHost.Clear();
                this.textBoxSystemHost.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Also raised by InitializeUI and by loading a protocol value, so those steps disable save
        /// too.
        /// </summary>
        private void comboBoxSystemProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            DisableSystemSave();
        }

        /// <summary>
        /// Reachable only while save is enabled, so the form values it uses have just passed a
        /// test.
        /// </summary>
        private void buttonOneTimeTmsEndpointSync_Click(object sender, EventArgs e)
        {
            string resultMsg;
            // Runs against the current form values, which may not have been saved yet.
            new TmsDataCollector(this.PopulateSystemWithFormData()).TmsEndpointSync(out resultMsg);

            MessageBox.Show(resultMsg);
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer container only during explicit disposal, then lets the base class
            // dispose the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelSystemUsername = new System.Windows.Forms.Label();
            this.labelSystemPassword = new System.Windows.Forms.Label();
            this.labelSystemName = new System.Windows.Forms.Label();
            this.labelSystemHost = new System.Windows.Forms.Label();
            this.labelSystemType = new System.Windows.Forms.Label();
            this.labelSystemDescription = new System.Windows.Forms.Label();
            this.buttonSystemAction = new System.Windows.Forms.Button();
            this.buttonSystemCancel = new System.Windows.Forms.Button();
            this.buttonSystemTest = new System.Windows.Forms.Button();
            this.labelSystemInfoPortNumber = new System.Windows.Forms.Label();
            this.textBoxSystemPortNumber = new System.Windows.Forms.TextBox();
            this.labelSystemInfoDbName = new System.Windows.Forms.Label();
            this.textBoxSystemDbName = new System.Windows.Forms.TextBox();
            this.comboBoxSystemProtocol = new System.Windows.Forms.ComboBox();
            this.labelSystemProtocol = new System.Windows.Forms.Label();
            this.textBoxSystemDescription = new System.Windows.Forms.TextBox();
            this.comboBoxSystemType = new System.Windows.Forms.ComboBox();
            this.textBoxSystemHost = new System.Windows.Forms.TextBox();
            this.textBoxSystemUsername = new System.Windows.Forms.TextBox();
            this.textBoxSystemName = new System.Windows.Forms.TextBox();
            this.textBoxSystemPassword = new System.Windows.Forms.TextBox();
            this.groupBoxSystemInfo = new System.Windows.Forms.GroupBox();
            this.groupBoxSystemInfoHttp = new System.Windows.Forms.GroupBox();
            this.groupBoxSystemInfoDb = new System.Windows.Forms.GroupBox();
            this.groupBoxTmsEndpointSync = new System.Windows.Forms.GroupBox();
            this.buttonOneTimeTmsEndpointSync = new System.Windows.Forms.Button();
            this.checkBoxPeriodicTmsEndpointSync = new System.Windows.Forms.CheckBox();
            this.groupBoxSystemInfo.SuspendLayout();
            this.groupBoxSystemInfoHttp.SuspendLayout();
            this.groupBoxSystemInfoDb.SuspendLayout();
            this.groupBoxTmsEndpointSync.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSystemUsername
            // 
            this.labelSystemUsername.AutoSize = true;
            this.labelSystemUsername.Location = new System.Drawing.Point(64, 119);
            this.labelSystemUsername.Name = "labelSystemUsername";
            this.labelSystemUsername.Size = new System.Drawing.Size(55, 13);
            this.labelSystemUsername.TabIndex = 999;
            this.labelSystemUsername.Text = "Username";
            // 
            // labelSystemPassword
            // 
            this.labelSystemPassword.AutoSize = true;
            this.labelSystemPassword.Location = new System.Drawing.Point(66, 143);
            this.labelSystemPassword.Name = "labelSystemPassword";
            this.labelSystemPassword.Size = new System.Drawing.Size(53, 13);
            this.labelSystemPassword.TabIndex = 999;
            this.labelSystemPassword.Text = "Password";
            // 
            // labelSystemName
            // 
            this.labelSystemName.AutoSize = true;
            this.labelSystemName.Location = new System.Drawing.Point(19, 23);
            this.labelSystemName.Name = "labelSystemName";
            this.labelSystemName.Size = new System.Drawing.Size(100, 13);
            this.labelSystemName.TabIndex = 999;
            this.labelSystemName.Text = "Infrastructure Name";
            // 
            // labelSystemHost
            // 
            this.labelSystemHost.AutoSize = true;
            this.labelSystemHost.Location = new System.Drawing.Point(25, 95);
            this.labelSystemHost.Name = "labelSystemHost";
            this.labelSystemHost.Size = new System.Drawing.Size(94, 13);
            this.labelSystemHost.TabIndex = 999;
            this.labelSystemHost.Text = "Infrastructure Host";
            // 
            // labelSystemType
            // 
            this.labelSystemType.AutoSize = true;
            this.labelSystemType.Location = new System.Drawing.Point(23, 71);
            this.labelSystemType.Name = "labelSystemType";
            this.labelSystemType.Size = new System.Drawing.Size(96, 13);
            this.labelSystemType.TabIndex = 999;
            this.labelSystemType.Text = "Infrastructure Type";
            // 
            // labelSystemDescription
            // 
            this.labelSystemDescription.AutoSize = true;
            this.labelSystemDescription.Location = new System.Drawing.Point(59, 47);
            this.labelSystemDescription.Name = "labelSystemDescription";
            this.labelSystemDescription.Size = new System.Drawing.Size(60, 13);
            this.labelSystemDescription.TabIndex = 999;
            this.labelSystemDescription.Text = "Description";
            // 
            // buttonSystemAction
            // 
            this.buttonSystemAction.Location = new System.Drawing.Point(5, 350);
            this.buttonSystemAction.Name = "buttonSystemAction";
            this.buttonSystemAction.Size = new System.Drawing.Size(120, 23);
            this.buttonSystemAction.TabIndex = 31;
            this.buttonSystemAction.Text = "Action";
            this.buttonSystemAction.UseVisualStyleBackColor = true;
            this.buttonSystemAction.Click += new System.EventHandler(this.buttonSystemAction_Click);
            // 
            // buttonSystemCancel
            // 
            this.buttonSystemCancel.Location = new System.Drawing.Point(275, 350);
            this.buttonSystemCancel.Name = "buttonSystemCancel";
            this.buttonSystemCancel.Size = new System.Drawing.Size(120, 23);
            this.buttonSystemCancel.TabIndex = 33;
            this.buttonSystemCancel.Text = "Cancel";
            this.buttonSystemCancel.UseVisualStyleBackColor = true;
            this.buttonSystemCancel.Click += new System.EventHandler(this.buttonSystemCancel_Click);
            // 
            // buttonSystemTest
            // 
            this.buttonSystemTest.Location = new System.Drawing.Point(140, 350);
            this.buttonSystemTest.Name = "buttonSystemTest";
            this.buttonSystemTest.Size = new System.Drawing.Size(120, 23);
            this.buttonSystemTest.TabIndex = 32;
            this.buttonSystemTest.Text = "Test Connection";
            this.buttonSystemTest.UseVisualStyleBackColor = true;
            this.buttonSystemTest.Click += new System.EventHandler(this.buttonSystemTest_Click);
            // 
            // labelSystemInfoPortNumber
            // 
            this.labelSystemInfoPortNumber.AutoSize = true;
            this.labelSystemInfoPortNumber.Location = new System.Drawing.Point(53, 23);
            this.labelSystemInfoPortNumber.Name = "labelSystemInfoPortNumber";
            this.labelSystemInfoPortNumber.Size = new System.Drawing.Size(66, 13);
            this.labelSystemInfoPortNumber.TabIndex = 999;
            this.labelSystemInfoPortNumber.Text = "Port Number";
            // 
            // textBoxSystemPortNumber
            // 
            this.textBoxSystemPortNumber.Location = new System.Drawing.Point(125, 20);
            this.textBoxSystemPortNumber.Name = "textBoxSystemPortNumber";
            this.textBoxSystemPortNumber.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemPortNumber.TabIndex = 10;
            this.textBoxSystemPortNumber.TextChanged += new System.EventHandler(this.textBoxSystemPortNumber_TextChanged);
            // 
            // labelSystemInfoDbName
            // 
            this.labelSystemInfoDbName.AutoSize = true;
            this.labelSystemInfoDbName.Location = new System.Drawing.Point(35, 47);
            this.labelSystemInfoDbName.Name = "labelSystemInfoDbName";
            this.labelSystemInfoDbName.Size = new System.Drawing.Size(84, 13);
            this.labelSystemInfoDbName.TabIndex = 999;
            this.labelSystemInfoDbName.Text = "Database Name";
            // 
            // textBoxSystemDbName
            // 
            this.textBoxSystemDbName.Location = new System.Drawing.Point(125, 44);
            this.textBoxSystemDbName.Name = "textBoxSystemDbName";
            this.textBoxSystemDbName.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemDbName.TabIndex = 11;
            this.textBoxSystemDbName.TextChanged += new System.EventHandler(this.textBoxSystemDbName_TextChanged);
            // 
            // comboBoxSystemProtocol
            // 
            this.comboBoxSystemProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSystemProtocol.FormattingEnabled = true;
            this.comboBoxSystemProtocol.Location = new System.Drawing.Point(125, 20);
            this.comboBoxSystemProtocol.Name = "comboBoxSystemProtocol";
            this.comboBoxSystemProtocol.Size = new System.Drawing.Size(258, 21);
            this.comboBoxSystemProtocol.TabIndex = 10;
            this.comboBoxSystemProtocol.SelectedIndexChanged += new System.EventHandler(this.comboBoxSystemProtocol_SelectedIndexChanged);
            // 
            // labelSystemProtocol
            // 
            this.labelSystemProtocol.AutoSize = true;
            this.labelSystemProtocol.Location = new System.Drawing.Point(73, 23);
            this.labelSystemProtocol.Name = "labelSystemProtocol";
            this.labelSystemProtocol.Size = new System.Drawing.Size(46, 13);
            this.labelSystemProtocol.TabIndex = 999;
            this.labelSystemProtocol.Text = "Protocol";
            // 
            // textBoxSystemDescription
            // 
            this.textBoxSystemDescription.Location = new System.Drawing.Point(125, 44);
            this.textBoxSystemDescription.Name = "textBoxSystemDescription";
            this.textBoxSystemDescription.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemDescription.TabIndex = 2;
            this.textBoxSystemDescription.TextChanged += new System.EventHandler(this.textBoxSystemDescription_TextChanged);
            // 
            // comboBoxSystemType
            // 
            this.comboBoxSystemType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSystemType.FormattingEnabled = true;
            this.comboBoxSystemType.Location = new System.Drawing.Point(125, 68);
            this.comboBoxSystemType.Name = "comboBoxSystemType";
            this.comboBoxSystemType.Size = new System.Drawing.Size(259, 21);
            this.comboBoxSystemType.TabIndex = 3;
            this.comboBoxSystemType.SelectedIndexChanged += new System.EventHandler(this.comboBoxSystemType_SelectedIndexChanged);
            // 
            // textBoxSystemHost
            // 
            this.textBoxSystemHost.Location = new System.Drawing.Point(125, 92);
            this.textBoxSystemHost.Name = "textBoxSystemHost";
            this.textBoxSystemHost.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemHost.TabIndex = 4;
            this.textBoxSystemHost.TextChanged += new System.EventHandler(this.textBoxSystemHost_TextChanged);
            this.textBoxSystemHost.GotFocus += new System.EventHandler(this.textBoxSystemHost_GotFocus);
            // 
            // textBoxSystemUsername
            // 
            this.textBoxSystemUsername.Location = new System.Drawing.Point(125, 116);
            this.textBoxSystemUsername.Name = "textBoxSystemUsername";
            this.textBoxSystemUsername.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemUsername.TabIndex = 5;
            this.textBoxSystemUsername.TextChanged += new System.EventHandler(this.textBoxSystemUsername_TextChanged);
            // 
            // textBoxSystemName
            // 
            this.textBoxSystemName.Location = new System.Drawing.Point(125, 20);
            this.textBoxSystemName.Name = "textBoxSystemName";
            this.textBoxSystemName.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemName.TabIndex = 1;
            this.textBoxSystemName.TextChanged += new System.EventHandler(this.textBoxSystemName_TextChanged);
            // 
            // textBoxSystemPassword
            // 
            this.textBoxSystemPassword.Location = new System.Drawing.Point(125, 140);
            this.textBoxSystemPassword.Name = "textBoxSystemPassword";
            this.textBoxSystemPassword.Size = new System.Drawing.Size(259, 20);
            this.textBoxSystemPassword.TabIndex = 6;
            this.textBoxSystemPassword.UseSystemPasswordChar = true;
            this.textBoxSystemPassword.TextChanged += new System.EventHandler(this.textBoxSystemPassword_TextChanged);
            // 
            // groupBoxSystemInfo
            // 
            this.groupBoxSystemInfo.Controls.Add(this.labelSystemDescription);
            this.groupBoxSystemInfo.Controls.Add(this.textBoxSystemDescription);
            this.groupBoxSystemInfo.Controls.Add(this.comboBoxSystemType);
            this.groupBoxSystemInfo.Controls.Add(this.labelSystemType);
            this.groupBoxSystemInfo.Controls.Add(this.labelSystemHost);
            this.groupBoxSystemInfo.Controls.Add(this.textBoxSystemHost);
            this.groupBoxSystemInfo.Controls.Add(this.labelSystemUsername);
            this.groupBoxSystemInfo.Controls.Add(this.textBoxSystemUsername);
            this.groupBoxSystemInfo.Controls.Add(this.labelSystemPassword);
            this.groupBoxSystemInfo.Controls.Add(this.labelSystemName);
            this.groupBoxSystemInfo.Controls.Add(this.textBoxSystemName);
            this.groupBoxSystemInfo.Controls.Add(this.textBoxSystemPassword);
            this.groupBoxSystemInfo.Location = new System.Drawing.Point(5, 6);
            this.groupBoxSystemInfo.Name = "groupBoxSystemInfo";
            this.groupBoxSystemInfo.Size = new System.Drawing.Size(390, 170);
            this.groupBoxSystemInfo.TabIndex = 1;
            this.groupBoxSystemInfo.TabStop = false;
            this.groupBoxSystemInfo.Text = "Infrastructure Information";
            // 
            // groupBoxSystemInfoHttp
            // 
            this.groupBoxSystemInfoHttp.Controls.Add(this.comboBoxSystemProtocol);
            this.groupBoxSystemInfoHttp.Controls.Add(this.labelSystemProtocol);
            this.groupBoxSystemInfoHttp.Location = new System.Drawing.Point(6, 179);
            this.groupBoxSystemInfoHttp.Name = "groupBoxSystemInfoHttp";
            this.groupBoxSystemInfoHttp.Size = new System.Drawing.Size(389, 50);
            this.groupBoxSystemInfoHttp.TabIndex = 10;
            this.groupBoxSystemInfoHttp.TabStop = false;
            this.groupBoxSystemInfoHttp.Text = "Additional Infrastructure Information";
            // 
            // groupBoxSystemInfoDb
            // 
            this.groupBoxSystemInfoDb.Controls.Add(this.labelSystemInfoPortNumber);
            this.groupBoxSystemInfoDb.Controls.Add(this.textBoxSystemPortNumber);
            this.groupBoxSystemInfoDb.Controls.Add(this.labelSystemInfoDbName);
            this.groupBoxSystemInfoDb.Controls.Add(this.textBoxSystemDbName);
            this.groupBoxSystemInfoDb.Location = new System.Drawing.Point(5, 179);
            this.groupBoxSystemInfoDb.Name = "groupBoxSystemInfoDb";
            this.groupBoxSystemInfoDb.Size = new System.Drawing.Size(390, 74);
            this.groupBoxSystemInfoDb.TabIndex = 10;
            this.groupBoxSystemInfoDb.TabStop = false;
            this.groupBoxSystemInfoDb.Text = "Additional Infrastructure Information";
            // 
            // groupBoxTmsEndpointSync
            // 
            this.groupBoxTmsEndpointSync.Controls.Add(this.buttonOneTimeTmsEndpointSync);
            this.groupBoxTmsEndpointSync.Controls.Add(this.checkBoxPeriodicTmsEndpointSync);
            this.groupBoxTmsEndpointSync.Location = new System.Drawing.Point(5, 259);
            this.groupBoxTmsEndpointSync.Name = "groupBoxTmsEndpointSync";
            this.groupBoxTmsEndpointSync.Size = new System.Drawing.Size(390, 75);
            this.groupBoxTmsEndpointSync.TabIndex = 20;
            this.groupBoxTmsEndpointSync.TabStop = false;
            this.groupBoxTmsEndpointSync.Text = "TMS Endpoint Sync Capabilities";
            // 
            // buttonOneTimeTmsEndpointSync
            // 
            this.buttonOneTimeTmsEndpointSync.Location = new System.Drawing.Point(7, 43);
            this.buttonOneTimeTmsEndpointSync.Name = "buttonOneTimeTmsEndpointSync";
            this.buttonOneTimeTmsEndpointSync.Size = new System.Drawing.Size(377, 23);
            this.buttonOneTimeTmsEndpointSync.TabIndex = 22;
            this.buttonOneTimeTmsEndpointSync.Text = "Sync Now";
            this.buttonOneTimeTmsEndpointSync.UseVisualStyleBackColor = true;
            this.buttonOneTimeTmsEndpointSync.Click += new System.EventHandler(this.buttonOneTimeTmsEndpointSync_Click);
            // 
            // checkBoxPeriodicTmsEndpointSync
            // 
            this.checkBoxPeriodicTmsEndpointSync.AutoSize = true;
            this.checkBoxPeriodicTmsEndpointSync.Location = new System.Drawing.Point(7, 20);
            this.checkBoxPeriodicTmsEndpointSync.Name = "checkBoxPeriodicTmsEndpointSync";
            this.checkBoxPeriodicTmsEndpointSync.Size = new System.Drawing.Size(266, 17);
            this.checkBoxPeriodicTmsEndpointSync.TabIndex = 21;
            this.checkBoxPeriodicTmsEndpointSync.Text = "Perform periodic synchronization of TMS Endpoints";
            this.checkBoxPeriodicTmsEndpointSync.UseVisualStyleBackColor = true;
            // 
            // SystemActionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.groupBoxTmsEndpointSync);
            this.Controls.Add(this.buttonSystemTest);
            this.Controls.Add(this.buttonSystemAction);
            this.Controls.Add(this.buttonSystemCancel);
            this.Controls.Add(this.groupBoxSystemInfo);
            this.Controls.Add(this.groupBoxSystemInfoDb);
            this.Controls.Add(this.groupBoxSystemInfoHttp);
            this.Name = "SystemActionControl";
            this.Size = new System.Drawing.Size(400, 380);
            this.groupBoxSystemInfo.ResumeLayout(false);
            this.groupBoxSystemInfo.PerformLayout();
            this.groupBoxSystemInfoHttp.ResumeLayout(false);
            this.groupBoxSystemInfoHttp.PerformLayout();
            this.groupBoxSystemInfoDb.ResumeLayout(false);
            this.groupBoxSystemInfoDb.PerformLayout();
            this.groupBoxTmsEndpointSync.ResumeLayout(false);
            this.groupBoxTmsEndpointSync.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// InitializeComponent never creates this container, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxSystemInfo;
        private System.Windows.Forms.GroupBox groupBoxSystemInfoHttp;
        private System.Windows.Forms.GroupBox groupBoxSystemInfoDb;
        private System.Windows.Forms.Label labelSystemUsername;
        private System.Windows.Forms.Label labelSystemPassword;
        private System.Windows.Forms.Label labelSystemName;
        private System.Windows.Forms.Label labelSystemHost;
        private System.Windows.Forms.Label labelSystemType;
        private System.Windows.Forms.Label labelSystemDescription;
        private System.Windows.Forms.Button buttonSystemCancel;
        private System.Windows.Forms.Button buttonSystemAction;
        private System.Windows.Forms.Button buttonSystemTest;
        private System.Windows.Forms.TextBox textBoxSystemUsername;
        private System.Windows.Forms.TextBox textBoxSystemName;
        private System.Windows.Forms.TextBox textBoxSystemPassword;
        private System.Windows.Forms.TextBox textBoxSystemHost;
        private System.Windows.Forms.ComboBox comboBoxSystemType;
        private System.Windows.Forms.TextBox textBoxSystemDescription;
        /// <summary>
        /// Lives inside the HTTP group, which is hidden for DatabaseAndHttp types, but its value is
        /// still written as the Protocol key for them.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxSystemProtocol;
        private System.Windows.Forms.Label labelSystemProtocol;
        private System.Windows.Forms.Label labelSystemInfoPortNumber;
        private System.Windows.Forms.TextBox textBoxSystemPortNumber;
        private System.Windows.Forms.Label labelSystemInfoDbName;
        private System.Windows.Forms.TextBox textBoxSystemDbName;
        private System.Windows.Forms.GroupBox groupBoxTmsEndpointSync;
        private System.Windows.Forms.CheckBox checkBoxPeriodicTmsEndpointSync;
        private System.Windows.Forms.Button buttonOneTimeTmsEndpointSync;
    }
}

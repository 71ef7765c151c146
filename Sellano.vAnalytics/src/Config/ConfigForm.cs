/*
 * Runs a configuration window that opens with only the server connection tab, and reveals a system
 * list tab once a test connection logs in. When a connection succeeds, the systems are fetched
 * into `_systems` and shown in the list. Selecting a row opens the action tab for editing, and the
 * add button opens it empty. Cancelling or saving returns to a freshly reloaded list. The list and
 * action tabs are removed and re-added so that only one of them is visible at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NLog;
using Sellano.Common;
using Sellano.Common.UI;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;
using Microsoft.Win32;

namespace Sellano.vAnalytics.Config
{
    public sealed partial class ConfigForm : R2ConfigForm
    {
        private const string ActionAdd = "Add Infrastructure";
        private const string ActionModify = "Save Infrastructure";

        /// <summary>
        /// Shared service object used for login, reading server settings, and loading and saving
        /// systems.
        /// </summary>
        private readonly ServiceWrapper _helper;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Last array returned by `GetSystems`. It stays null until a connection succeeds, and
        /// `OnSystemSelected` searches it by id.
        /// </summary>
        private ViSystem[] _systems;

        public ConfigForm()
        {
            _helper = ServiceWrapper.ConfigInstance;
            AppConstant.ClientAppType = "vAnalyticsConfig";
            
            // `InitializeComponent` must run before `InitializeUI`, because `InitializeUI` removes
            // tab pages that are created here.
            InitializeComponent();
            InitializeUI();

            ServerConnectionControl.LoadConfig(_helper.R2Config);
            ServerConnectionControl.OnTestConnection += Connect;
            systemListControl.OnEventSelectSystem += OnSystemSelected;
            systemListControl.OnEventClickAddSystem += OnSystemAddClicked;
            systemListControl.OnEventClickSave += OnSaveClick;
            systemActionControl.OnEventCancelSystemAction += OnCancelSystemAction;
            systemActionControl.OnEventSystemSave += OnSaveEditedSystem;

            RegisterControlForResize(systemListControl, ResizeBehaviorType.Fill);
            RegisterControlForResize(systemActionControl, ResizeBehaviorType.Fill);
        }

        private void InitializeUI()
        {
            Height += 60;
            RemoveAllTabsExceptServerConnection();
        }

        private void RemoveAllTabsExceptServerConnection()
        {
            // The pages stay alive as fields, so removing them only hides them until a transition
            // method adds them again.
            TabControlMain.TabPages.Remove(tabPageSystemList);
            TabControlMain.TabPages.Remove(tabPageSystemAction);
        }

        private void Connect(object sender, EventArgs eventArgs)
        {
            try
            {
                R2Config config = ((ConfigEventArgs)eventArgs).Config;
                string url = config.ServerUrl;
                _helper.Vas.Url = url.TrimEnd('/') + "/vdp/services/vAnalyticsDataCollectorService?wsdl";
                _helper.Vas.Timeout = 5000;
                _helper.Login();
                // When the setting is absent, the null default skips the proxy change. A value
                // like "a,b" becomes ["a","b"], and surrounding spaces are not trimmed.
                var bypasslist = _helper.GetConfigValue("van.proxy.bypass.list", null);
                if (bypasslist != null)
                {
                    Logger.Info("Proxy bypass list: {0}", bypasslist);
                    ProxyUtility.SetBypassList(bypasslist.Split(','));
                }
                CollectorFactory.CheckAdditionalCollectors(_helper.GetConfigValue("van.custom.collector.assembly", null));      ////Custom code change: To allow injecting additional implementations of ICollector
                // `TransitionToSystemList` rethrows its errors, so a failure to load systems also
                // lands in the catch below and is reported as a failed connection.
                TransitionToSystemList();
                // Success is reported only after the list has loaded.
                ServerConnectionControl.OnConnectionSuccessful(false);
            }
            catch (Exception ex)
            {
                var formattedMessage = "";
                // The messages are matched by substring in order, so a message containing both
                // texts is treated as invalid credentials.
                if (ex.Message.Contains("Login invalid"))
                {
                    formattedMessage = "Invalid credentials. Please try again.";                    
                }
                else if (ex.Message.Contains("(99)"))
                {
                    formattedMessage = "vAnalytics Feature is disabled. Please contact administrator.";
                }
                else
                {
                    formattedMessage = ex.Message;
                }
                
                Logger.Error(ex, formattedMessage);
                ServerConnectionControl.OnConnectionFailed(formattedMessage);
                // Hides the list and action tabs again even if an earlier connection had shown
                // them.
                RemoveAllTabsExceptServerConnection();
            }
        }

        private void TransitionToSystemList()
        {
            try
            {
                // Systems are refetched on every call, so cancelling or saving shows current
                // server data rather than the earlier cached array.
                _systems = _helper.GetSystems();
                systemListControl.PopulateSystems(_systems);
                TransitionToSystemListTab();
                ResizeFormBasedOnColumnData(systemListControl.DataGridViewSystems);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception occurred while transitioning to system list");
                MessageBox.Show("The utility encountered an error. Please try again later.");
                // After showing the message the exception is rethrown. From `Connect` it is caught
                // there; from the cancel and save handlers it leaves the event handler.
                throw;
            }
        }

        private void TransitionToSystemAdd()
        {
            tabPageSystemAction.Text = ActionAdd;
            systemActionControl.TransitionToSystemAdd();
            TransitionToSystemActionTab();
        }

        private void TransitionToSystemModify(ViSystem system)
        {
            tabPageSystemAction.Text = ActionModify;
            systemActionControl.TransitionToSystemModify(system);
            TransitionToSystemActionTab();
        }

        private void OnCancelSystemAction(object sender, EventArgs eventArgs)
        {
            TransitionToSystemList();
        }

        private void OnSaveEditedSystem(object sender, EventArgs eventArgs)
        {
            try
            {
                ViSystem system = ((ViSystemEventArgs)eventArgs).System;
                _helper.SaveSystem(system);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving system");
                MessageBox.Show("Error saving system. Please contact administrator.");
            }
            finally
            {
                // Runs whether the save succeeded or failed, so the user always returns to a
                // reloaded list.
                TransitionToSystemList();
            }
        }

        private void TransitionToSystemListTab()
        {
            // Removing first makes the `Add` work when the page is already present, and places it
            // last. The page is selected before the other page is removed, so the shown page stays
            // selected.
            TabControlMain.TabPages.Remove(tabPageSystemList);
            TabControlMain.TabPages.Add(tabPageSystemList);
            TabControlMain.SelectTab(tabPageSystemList.Name);
            TabControlMain.TabPages.Remove(tabPageSystemAction);
        }

        private void TransitionToSystemActionTab()
        {
            TabControlMain.TabPages.Remove(tabPageSystemAction);
            TabControlMain.TabPages.Add(tabPageSystemAction);
            TabControlMain.SelectTab(tabPageSystemAction.Name);
            TabControlMain.TabPages.Remove(tabPageSystemList);
        }

        private void OnSystemSelected(object sender, EventArgs eventArgs)
        {
            try
            {
                // Linear search by id. If no system matches, nothing happens and the current tab
                // stays. If `_systems` is still null, the exception is logged, shown and rethrown.
                long id = ((SystemIdEventArgs)eventArgs).Id;
                foreach (var system in _systems)
                {
                    if (system.id == id)
                    {
                        TransitionToSystemModify(system);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception occurred while deriving selected system");
                MessageBox.Show(string.Format("{0}:{1}", "Exception occurred while deriving selected system", ex.Message));
                throw;
            }
        }

        private void OnSystemAddClicked(object sender, EventArgs e)
        {
            TransitionToSystemAdd();
        }
    }
}

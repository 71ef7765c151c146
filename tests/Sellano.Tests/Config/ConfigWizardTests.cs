/*
 * Drives the configuration wizard's pages and ConfigManager against the back end from
 * BackendFixture. The constructor keeps the test config file's text, and Dispose writes it back
 * and copies the sample users and systems data over whatever WriteData left, so each test starts
 * from the same state. The tests sign in through the server page, list systems, add and edit a
 * system and read what the back end saved under saved-systems, test a device against a local
 * TestHttpServer, and check the device page's hostname validation.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sellano.Common;
using Sellano.vAnalytics.Config;
using Sellano.vAnalytics.Config.DeviceSettings;
using Sellano.vAnalytics.Config.Validation;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Config
{
    /// <summary>
    /// The jobs of the configuration wizard against the back-end stand-in, through its pages and
    /// ConfigManager as the wizard calls them. Systems saved here stay in the stand-in for the rest
    /// of the run, so they are CUSTOM systems, saved disabled.
    /// </summary>
    [Collection("Backend")]
    public class ConfigWizardTests : IDisposable
    {
        /// <summary>
        /// The label of the CUSTOM type: the list shows it, and saving with it sends
        /// &lt;type&gt;CUSTOM&lt;/type&gt;.
        /// </summary>
        private const string Custom = "Custom data";
        private readonly BackendFixture _backend;
        private readonly string _configFile;
        private readonly string _config;

        public ConfigWizardTests(BackendFixture backend)
        {
            _backend = backend;
            _configFile = Path.Combine(backend.AppDataHome, "vAnalytics-test.config");
            // Kept in memory so Dispose can restore it, since the server page test deletes and
            // rewrites the file.
            _config = File.ReadAllText(_configFile);
        }

        public void Dispose()
        {
            File.WriteAllText(_configFile, _config);
            foreach (string file in new[] { "users.xml", "systems.xml" })
            {
                File.Copy(Path.Combine(BackendFixture.RepoRoot, "stubs", "BackendServer", "sample-data", file), Path.Combine(_backend.DataDir, file), true);
            }
        }

        /// <summary>
        /// A fresh wizard manager signed in as the validation page does.
        /// </summary>
        private ConfigManager Connected()
        {
            _backend.NewServiceWrapper(config: true);
            var manager = new ConfigManager();
            manager.ValidateConnectionToConfigServices();
            return manager;
        }

        private static T Find<T>(Control page, string name) where T : Control
        {
            // Find searches nested controls; Single fails the test if the name is missing or
            // appears twice.
            return (T)page.Controls.Find(name, true).Single();
        }

        [Theory]
        [InlineData("collector", "collector-pw", null)]
        [InlineData("viewer", "viewer-pw", "This account does not have admin rights. Please contact administrator.")]
        public void ServerPageSignsInAndSavesTheConnectionFileForAnAdmin(string user, string password, string error)
        {
            // Two accounts, only one of them admin.
            _backend.WriteData("users.xml", "<users><user name=\"collector\" password=\"collector-pw\" admin=\"true\" /><user name=\"viewer\" password=\"viewer-pw\" admin=\"false\" /></users>");
            // With the file gone first, the error case can check that nothing was written for a
            // non-admin.
            File.Delete(_configFile);
            _backend.NewServiceWrapper(config: true);
            var manager = new ConfigManager();
            var page = new StepServerAuth();
            page.Initialize(manager);
            Find<TextBox>(page, "txtServerUrl").Text = _backend.Url;
            Find<TextBox>(page, "txtUsername").Text = user;
            Find<TextBox>(page, "txtPassword").Text = password;
            // Clicking Next runs the page's own sign-in and save of the connection file.
            Find<Button>(page, "cmdNext").PerformClick();

            if (error == null)
            {
                Assert.True(manager.ValidateConnectionToConfigServices());
                // Fresh R2Config instances read the file back, showing it was written to disk.
                Assert.Equal(new[] { _backend.Url, user }, new[] { new R2Config(_configFile).ServerUrl, new R2Config(_configFile).ServerUsername });
            }
            else
            {
                // The missing admin right surfaces as a ConfigException when the manager
                // validates, and no config file is left behind.
                Assert.Equal(error, Assert.Throws<ConfigException>(() => manager.ValidateConnectionToConfigServices()).Message);
                Assert.False(File.Exists(_configFile));
            }
        }

        [Fact]
        public void ComponentsPageListsTheConfiguredSystems()
        {
            _backend.WriteData("systems.xml", "<systems><system><id>40</id><name>Custom 40</name><type>CUSTOM</type><host>custom.test</host><description>lab</description><pollEnabled>true</pollEnabled></system></systems>");
            var page = new StepComponents();
            page.Initialize(Connected());

            // Items are found by Tag, which holds the system id as a long.
            ListViewItem item = Find<ListView>(page, "lvComponents").Items.Cast<ListViewItem>().Single(i => (long)i.Tag == 40);
            // Columns are name, type label, host, description, and pollEnabled true shown as
            // Enabled.
            Assert.Equal(new[] { "Custom 40", Custom, "custom.test", "lab", "Enabled" }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        [Fact]
        public void SaveSendsTheNewSystemToTheServer()
        {
            var manager = Connected();
            manager.SetCurrentComponentForAdd();
            manager.SaveCurrentComponentGeneralInfo(Custom, "Custom new", "added");
            manager.SetCurrentComponentAppServer("custom.test");
            manager.SetCurrentComponentAppServerCredentials("admin", "secret");
            // Saving with false sends <pollEnabled>false</pollEnabled>, as the assertions below
            // check.
            manager.SaveCurrentComponentOnServer(false);

            string saved = File.ReadAllText(_backend.Output("saved-systems").Last());
            foreach (string field in new[] { "<name>Custom new</name>", "<type>CUSTOM</type>", "<host>custom.test</host>", "<username>admin</username>", "<password>secret</password>", "<pollEnabled>false</pollEnabled>" })
            {
                Assert.Contains(field, saved);
            }
            // The refreshed list holds the new system with a positive id.
            Assert.Contains(manager.GetComponents(true), c => c.ComponentName == "Custom new" && c.Id > 0);
        }

        [Fact]
        public void EditSavesTheChangedSystemUnderItsId()
        {
            _backend.WriteData("systems.xml", "<systems><system><id>41</id><name>Custom 41</name><type>CUSTOM</type><host>custom.test</host><username>admin</username><password>secret</password></system></systems>");
            var manager = Connected();
            // Loading the components first lets SetCurrentComponentForEdit find id 41.
            manager.GetComponents(true);
            manager.SetCurrentComponentForEdit(41);
            Assert.True(manager.IsCurrentComponentInEdit);
            // The type is passed back unchanged; only the description is edited.
            manager.SaveCurrentComponentGeneralInfo(manager.CurrentComponent.ComponentType, "Custom 41", "edited");
            manager.SaveCurrentComponentOnServer(false);

            string saved = File.ReadAllText(_backend.Output("saved-systems", "*-41.xml").Last());
            Assert.Contains("<description>edited</description>", saved);
            // The password is not entered again during the edit, yet it must still be sent, taken
            // from the loaded system.
            Assert.Contains("<password>secret</password>", saved);
        }

        [Fact]
        public void ValidateTestsTheConnectionToTheDevice()
        {
            const string deviceQuery = "<?xml version=\"1.0\"?><methodResponse><params><param><value><struct>"
                + "<member><name>model</name><value><string>Codian MCU 4510</string></value></member></struct></value></param></params></methodResponse>";
            // Every path but /RPC2 gets 404, so validation passes only by posting to /RPC2.
            using (var device = new TestHttpServer(r => new TestHttpServer.Response { Status = r.Path == "/RPC2" ? 200 : 404, Body = deviceQuery }))
            {
                var manager = Connected();
                manager.SetCurrentComponentForAdd();
                manager.SaveCurrentComponentGeneralInfo("Cisco Multipoint Control Unit (MCU)", "MCU 1", "");
                // The host:port form points the component at the local server's port.
                manager.SetCurrentComponentAppServer("127.0.0.1:" + device.Port);
                manager.SetCurrentComponentAppServerCredentials("admin", "secret");

                Assert.True(manager.ValidateCurrentComponentAppSettings("Cisco Multipoint Control Unit (MCU)"));
                Assert.Equal("HTTP", manager.CurrentComponent.AppProtocol);
                // The request body must be the device.query call and carry the password.
                Assert.Contains(device.Requests, r => r.Body.Contains("device.query") && r.Body.Contains("secret"));
            }
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("mcu.test", false)]
        public void DevicePageStopsAtAnEmptyHostname(string hostname, bool hasErrors)
        {
            var manager = Connected();
            manager.SetCurrentComponentForAdd();
            manager.SaveCurrentComponentGeneralInfo("Cisco Multipoint Control Unit (MCU)", "MCU 1", "");
            var settings = new ApiConnectivitySettings();
            settings.Initialize(manager, new CancellationManager());
            Find<TextBox>(settings, "txtAppServerHostIPURL").Text = hostname;

            // An empty hostname must raise a validation error on the active stage and show the
            // error label; a filled one must do neither.
            Assert.Equal(hasErrors, ControlValidation.HasValidationErrors(settings.ActiveStage.Controls));
            Assert.Equal(hasErrors, Find<Label>(settings, "lblHostnameError").Visible);
        }

        [Fact]
        public void ValidatedSystemKeepsItsAdditionalDatabases()
        {
            // What ConfigManager does after a passing test: the component takes the tested system's values.
            var component = new Component(new ViSystem { type = "TMS", host = "sql01", connInfo = "DatabaseName=cdr;DatabaseName2=cdr2;" });
            // The component takes back the system it builds; the numbered DatabaseName2 from
            // connInfo must still sit at index 2 afterwards.
            component.UpdateValues(component.GetViSystem(null, true));

            Assert.Equal("cdr2", component.AdditionalDatabaseConnectionInfo[2].DatabaseName);
        }
    }
}

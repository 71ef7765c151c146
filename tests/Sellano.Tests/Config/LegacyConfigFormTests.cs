using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sellano.vAnalytics;
using Sellano.vAnalytics.Config;
using Xunit;

namespace Sellano.Tests.Config
{
    /// <summary>
    /// The legacy ConfigForm and its add/edit panel against the back-end stand-in, under Xvfb.
    /// </summary>
    [Collection("Backend")]
    public class LegacyConfigFormTests
    {
        /// <summary>
        /// The fixture comes through the "Backend" collection, so files written with WriteData stay
        /// in place for every later test in that collection.
        /// </summary>
        private readonly BackendFixture _backend;

        public LegacyConfigFormTests(BackendFixture backend)
        {
            _backend = backend;
        }

        [Fact]
        public void ConfigFormLogsInAndListsTheSystems()
        {
            // The stored type code VCS has to appear in the grid as "Cisco VCS Control", which is
            // what the assertion below checks.
            _backend.WriteData("systems.xml", "<systems><system><id>7</id><name>VCS A</name><type>VCS</type><host>vcs.test</host></system></systems>");
            _backend.NewServiceWrapper(config: true);
            // AppConstant.ClientAppType is static, so it is saved here and restored in finally
            // whatever the form sets it to.
            string appType = AppConstant.ClientAppType;
            try
            {
                OnSta(() =>
                {
                    using (var form = new ConfigForm())
                    {
                        form.Show();
                        // The connect button sits in the nested ServerConnectionControl.
                        // PerformClick raises Click on this thread, and the next line relies on
                        // login and listing having finished when it returns.
                        Get<Button>(Get<Control>(form, "ServerConnectionControl"), "buttonConnect").PerformClick();
                        var row = Get<SystemListControl>(form, "systemListControl").DataGridViewSystems.Rows[0];
                        // Cells 0 to 2 are compared as name, type display name and host.
                        Assert.Equal(new object[] { "VCS A", "Cisco VCS Control", "vcs.test" }, new[] { row.Cells[0].Value, row.Cells[1].Value, row.Cells[2].Value });
                        form.Close();
                    }
                });
            }
            finally
            {
                AppConstant.ClientAppType = appType;
                // Empties the systems list so VCS A does not reach later tests of the collection.
                _backend.WriteData("systems.xml", "<systems />");
            }
        }

        [Fact]
        public void SaveIsEnabledOnlyAfterAPassingConnectionTest()
        {
            // The codes pair each type code with a description, and the type combo below is set by
            // description.
            _backend.WriteData("codes.xml", "<codes><code><name>CUSTOM</name><description>Custom data</description></code><code><name>VCSX</name><description>Cisco VCS Expressway</description></code></codes>");
            _backend.NewServiceWrapper(config: true).Login();
            // the device is a VCS Control
            using (var device = new TestHttpServer(r => new TestHttpServer.Response { Body = r.Path.Contains("getxml")
                ? "<Status><SystemUnit><Software><Configuration><Expressway>False</Expressway></Configuration></Software></SystemUnit></Status>" : "<Status/>" }))
            {
                OnSta(() =>
                {
                    using (var form = new Form())
                    {
                        // The control is hosted in a bare Form so the panel can be tested without
                        // ConfigForm.
                        var control = new SystemActionControl();
                        form.Controls.Add(control);
                        form.Show();
                        control.TransitionToSystemAdd();
                        // Save is read after each test click, because only a passing test enables
                        // it.
                        var save = Get<Button>(control, "buttonSystemAction");
                        Func<bool> test = () =>
                        {
                            // closes the message box that reports the outcome
                            var closer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
                            // The outcome is shown in a modal message box whose message loop still
                            // fires this timer. Each tick closes every open form except the host;
                            // without this, PerformClick would not return.
                            closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
                            Get<Button>(control, "buttonSystemTest").PerformClick();
                            // Disposing the timer once the click returns stops it from closing
                            // forms opened later.
                            closer.Dispose();
                            return save.Enabled;
                        };
                        Get<TextBox>(control, "textBoxSystemName").Text = "VCS B";
                        // The local device answers getxml with Expressway False, so it reports
                        // itself as a VCS Control.
                        Get<TextBox>(control, "textBoxSystemHost").Text = "127.0.0.1:" + device.Port;
                        Get<ComboBox>(control, "comboBoxSystemProtocol").Text = "HTTP";
                        Get<ComboBox>(control, "comboBoxSystemType").Text = "Cisco VCS Expressway";
                        // The chosen type, Expressway, disagrees with what the device reports, so
                        // the test fails and save stays off.
                        Assert.False(test());
                        Get<ComboBox>(control, "comboBoxSystemType").Text = "Cisco VCS Control";
                        Assert.True(test());
                        Get<TextBox>(control, "textBoxSystemName").Text = "VCS C";
                        // Changing the name after a passing test turns save off again, so a new
                        // test is needed.
                        Assert.False(save.Enabled);
                    }
                });
            }
        }

        /// <summary>
        /// GetField with NonPublic does not return private fields declared on base classes, hence
        /// the walk up BaseType. If no type declares the field, the walk goes past object and
        /// type.GetField throws on null.
        /// </summary>
        private static T Get<T>(object owner, string field)
        {
            for (var type = owner.GetType(); ; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                if (info != null)
                {
                    return (T)info.GetValue(owner);
                }
            }
        }

        /// <summary>
        /// Runs the action on a thread of its own, as a WinForms UI thread.
        /// </summary>
        private static void OnSta(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // WinForms controls and modal dialogs need a single-threaded apartment, which must be
            // set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join ensures the captured error is read only after the thread has ended.
            thread.Join();
            if (error != null)
            {
                // Rethrows on the test thread and keeps the UI-thread exception as the inner
                // exception.
                throw new Exception("On the UI thread: " + error.Message, error);
            }
        }
    }
}

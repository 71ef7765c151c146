using System;
using System.Linq;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Start of the configuration wizard, e.g. Sellano.vAnalytics.exe -instance:EAST
    /// appdatahome:"C:\ProgramData\Sellano\vAnalytics".
    /// </summary>
    static class ConfigProgram
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var wizard = new ConfigWizard(args);
            if (Type.GetType("Mono.Runtime") != null)
            {
                wizard.Shown += (s, e) => Restack(wizard);
            }
            Application.Run(wizard);
        }

        /// <summary>
        /// Mono maps no window for a control of width 0 (the empty AutoSize labels of StepValidation
        /// and StepComponent), leaves it on top of its siblings and stacks the later siblings under
        /// it, so a page's bottom bar covers its buttons. Bringing every child to the front, last
        /// first, restores the stacking of the Controls order.
        /// </summary>
        private static void Restack(Control parent)
        {
            foreach (Control child in parent.Controls.Cast<Control>().Reverse().ToArray())
            {
                child.BringToFront();
                Restack(child);
            }
        }
    }
}

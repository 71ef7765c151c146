using System;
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
            Application.Run(new ConfigWizard(args));
        }
    }
}

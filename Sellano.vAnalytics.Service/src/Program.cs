/*
 * Hosts the data collector as a Windows service through Topshelf, running as LocalSystem. When the
 * command line carries an AppDataHome value, the raw arguments are written to a params file beside
 * the executable, named by any -instance argument. On start, that file's lines replace the
 * arguments if it exists, so arguments given at install time reach the running service.
 */
using Sellano.vAnalytics.Service;
using System;
using System.Reflection;
using Topshelf;
using System.Linq;
using System.IO;

namespace Sellano.vAnalytics.Service
{
    static class Program
    {
        private static string _appDataHome;

        static void Main(string[] args)
        {
            // Later code reads args.Length and loops over args, so null becomes an empty array.
            if (args == null)
                args = new string[] { };


            HostFactory.Run(x =>
            {
                x.Service<vAnalyticsDataCollectorService>(s =>
                {
                    x.AddCommandLineDefinition("AppDataHome", f =>
                    {
                        // Runs only when AppDataHome appears on the command line; it saves every
                        // argument, not just that value.
                        SaveArgs(args, f);
                    });
                    x.ApplyCommandLine();

                    s.ConstructUsing(name => new vAnalyticsDataCollectorService());
                    s.WhenStarted((tc, hostControl) => tc.Start(hostControl, GetArgs(args)));
                    s.WhenStopped((tc, hostControl) => tc.Stop(hostControl));
                });
                x.RunAsLocalSystem();

                x.SetDescription("Service for collecting video infrastructure data for analytical reporting using Sellano Analytics");
                x.SetDisplayName("Sellano Analytics Data Collector Service");
                x.SetServiceName("vAnalyticsDataCollectorService");
            });
        }

        private static string GetParamsFileName(string[] args)
        {
            var currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string instanceName = null;
            // The match is a case-insensitive substring test, and the last matching argument wins.
            for (int i = 0; i < args.Length; i++)
                if (args[i].ToUpper().Contains("-INSTANCE"))
                    instanceName = getArgValue(args, i);

            if (instanceName != null)
            {
                // For example, "-instance:East" gives "EastParams.config".
                return Path.Combine(currentPath, instanceName + "Params.config");
            }
            else
                return Path.Combine(currentPath, "defaultParams.config");
        }

        private static string getArgValue(string[] args, int index)
        {
            var value = args[index];
            // "-instance:a:b" yields "a:b"; with no colon, the next argument is taken, and a
            // trailing flag returns itself.
            if (value.Contains(':'))
            {
                var parts = value.Split(':');
                value = string.Join(":", parts.Skip(1));
            }
            else if (index < args.Length - 1)
                value = args[index + 1];

            return value;
        }

        private static void SaveArgs(string[] args, string appdatahome)
        {
            if (!string.IsNullOrWhiteSpace(appdatahome))
            {
                System.IO.File.WriteAllText(GetParamsFileName(args), string.Join(Environment.NewLine, args));
            }
        }
        private static string[] GetArgs(string[] args)
        {
            if (File.Exists(GetParamsFileName(args)))
            {
                // Each file line becomes one argument.
                return File.ReadAllLines(GetParamsFileName(args));
            }
            else
                return args;
        }
    }
}

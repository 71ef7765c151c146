/*
 * Runs the data collector as a Windows service or under a Topshelf host. Start parses the instance
 * and app data home arguments, sets up NLog, then starts two threads. One thread runs MainJob and
 * stops the host once the job returns. The other serves a named pipe that takes one command per
 * connection and then waits again. _mainJob is shared by both threads and by the stop paths, which
 * clear it after stopping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Pipes;

namespace Sellano.vAnalytics.Service
{
    public class vAnalyticsDataCollectorService : ServiceBase
    {
        /// <summary>
        /// Set by the job thread; null before the job is built and after either stop path.
        /// </summary>
        MainJob _mainJob;
        string _instance;
        string _appDataHome;
        /// <summary>
        /// Set only by the Topshelf Start overload; when it is present, the job thread stops the
        /// host instead of the service.
        /// </summary>
        Topshelf.HostControl _hostControl;
        /// <summary>
        /// Created once and reused for every connection; each command cycle disconnects it before
        /// the next wait.
        /// </summary>
        private NamedPipeServerStream _serverPipe;
        private System.ComponentModel.IContainer components;

        public vAnalyticsDataCollectorService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so the caller sees a normal start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                var argValues = GetArgValues(args);
                _instance = argValues["INSTANCE"];
                _appDataHome = argValues["APPDATAHOME"];
                
                ConfigureLogging(_appDataHome, _instance);
                NLog.LogManager.GetCurrentClassLogger().Debug("On Start instance: Args: {0}", string.Join(",", args));
                NLog.LogManager.GetCurrentClassLogger().Debug("On Start instance: {0}, appdatahome: {1}", _instance, _appDataHome);
                // StartService stops the host as soon as MainJob.Start returns, so this thread's
                // lifetime decides how long the service keeps running.
                var jobThread = new Thread(StartService);
                jobThread.Start();
                var commandThread = new Thread(ProcessCommands);
                commandThread.Start();
                base.OnStart(args);

            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(e, "Service start error");
            }
        }

        public void Start(string[] args)
        {
            NLog.LogManager.GetCurrentClassLogger().Debug("Start {0}", string.Join("#", args));
            OnStart(args);
        }

        /// <summary>
        /// The host control is stored before OnStart so that StartService can stop the Topshelf
        /// host when the job ends.
        /// </summary>
        public bool Start(Topshelf.HostControl hostControl, string[] args)
        {
            _hostControl = hostControl;
            NLog.LogManager.GetCurrentClassLogger().Debug("Start {0}", string.Join("#", args));
            OnStart(args);
            return true;
        }

        /// <summary>
        /// Stops only the job; the host is left running.
        /// </summary>
        public bool Stop(Topshelf.HostControl hostControl)
        {
            if (_mainJob != null)
            {
                _mainJob.Stop();
                _mainJob = null;
            }
            return true;
        }

        /// <summary>
        /// The finally block runs whether the job ends normally or throws, so either outcome shuts
        /// down the host or the service.
        /// </summary>
        private void StartService()
        {
            try
            {
                try
                {
                    _mainJob = new MainJob(_instance, _appDataHome);
                    _mainJob.Start();
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "Service exception");
                }
            }
            finally
            {
                if (_hostControl != null)
                {
                    _hostControl.Stop();
                }
                else
                {
                    this.Stop();
                }
            }
           
        }

        private void ProcessCommands()
        {
            // An instance named east gives the pipe name vAnalyticsDataCollectorService$east, so
            // several instances can run side by side.
            string serverPipeName = "vAnalyticsDataCollectorService";
            if (!string.IsNullOrWhiteSpace(_instance))
            {
                serverPipeName += "$" + _instance;
            }
            // The pipe allows up to 100 server instances and uses asynchronous options so
            // BeginWaitForConnection can be used.
            if (_serverPipe == null)
            {


                // Mono on Linux has no message mode; there the pipe runs in byte mode.
                _serverPipe = new NamedPipeServerStream(serverPipeName, PipeDirection.InOut, 100,
                Environment.OSVersion.Platform == PlatformID.Unix ? PipeTransmissionMode.Byte : PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            }


            // Waits for a client without blocking, reads one command, sends an acknowledgement,
            // disconnects, acts on the command and calls ProcessCommands to wait again. Each new
            // wait starts inside a task continuation, so the stack does not grow.
            Task.Factory.FromAsync(
    (callback, o) => _serverPipe.BeginWaitForConnection(callback, o),
    _serverPipe.EndWaitForConnection,
    _serverPipe).
    ContinueWith(task =>
    {
        // A command is whatever the first read returns, up to 4096 bytes; longer input is cut off.
        byte[] serverInput = new byte[4096];
        string input = "";
        _serverPipe.ReadAsync(serverInput, 0, serverInput.Length).ContinueWith(rt =>
        {
            input = System.Text.Encoding.UTF8.GetString(serverInput, 0, rt.Result);
            NLog.LogManager.GetCurrentClassLogger().Debug("I received input: " + input);
            string response = string.Format("Ok I got it. It was {0}", input);
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(response);
            // A failed write or disconnect is only logged, and the following continuation still
            // runs.
            try
            {
                _serverPipe.Write(buff, 0, buff.Length);
                _serverPipe.Disconnect();
            }
            catch
            {
                NLog.LogManager.GetCurrentClassLogger().Debug("Unable to write back or disconnect ");
            }

        }).
        ContinueWith(x =>
        {
            // Only ValidateAll, in any letter case, triggers work, and only while a job exists.
            // Any other input just receives the acknowledgement.
            if (!string.IsNullOrWhiteSpace(input))
            {
                if (_mainJob != null)
                {
                    if (input.Equals("ValidateAll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        _mainJob.ValidateAllSystemConfigurations();
                    }
                }
            }
            ProcessCommands();
        });

    });
        }

        /// <summary>
        /// Stops the job before the host and clears both, so a second stop call does nothing.
        /// </summary>
        protected override void OnStop()
        {
            if (_mainJob != null)
            {
                _mainJob.Stop();
                _mainJob = null;
            }
            if (_hostControl != null)
            {
                _hostControl.Stop();
                _hostControl = null;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Takes the value from the text after the first colon, or else from the next argument. For
        /// example, -instance:east gives east, appdatahome:C:\Data gives C:\Data because later
        /// colons are rejoined, and -instance east gives east. A flag in last position with no
        /// colon returns the flag itself.
        /// </summary>
        private string getArgValue(string[] args, int index)
        {
            string result = args[index];

            if (result.Contains(':'))
            {
                var bits = result.Split(':');
                result = string.Join(":", bits.Skip(1));
            }
            else if (index < args.Length - 1)
            {
                result = args[index + 1];
            }
            return result;

        }

        /// <summary>
        /// Both keys are always present and stay null when their flag is absent. Flags match by
        /// case-insensitive substring, and a later repeat wins. The instance flag needs its dash;
        /// appdatahome does not.
        /// </summary>
        private Dictionary<string, string> GetArgValues(string[] args)
        {
            var dict = new Dictionary<string, string>()
            {
                {"INSTANCE", null },
                {"APPDATAHOME", null }
            };


            if (args != null && args.Any())
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].ToUpper().Contains("-INSTANCE"))
                    {
                        dict["INSTANCE"] = getArgValue(args, i);
                    }
                    else if (args[i].ToUpper().Contains("APPDATAHOME"))
                    {
                        var val = getArgValue(args, i);
                        // Removes the trailing quote that a quoted path can leave behind.
                        val = val.TrimEnd('"');

                        dict["APPDATAHOME"] = val;

                    }
                }
            }
            return dict;
        }


        private void ConfigureLogging(string appDataHome, string instanceName)
        {
            // An NLog.config in the working directory takes precedence over the setup built in
            // code below.
            if (System.IO.File.Exists("NLog.config"))
            {
                return;
            }

            var logConfiguration = new NLog.Config.LoggingConfiguration();
            // Logs go to a sibling folder. "C:\Data\App\" becomes "C:\Data\App\..\Logs\" ("/" on Unix). An empty
            // home gives a relative file name.
            var logDir = !string.IsNullOrWhiteSpace(appDataHome) ? appDataHome.TrimEnd('"').TrimEnd('\'').TrimEnd('\\').TrimEnd('/') + @"\..\Logs\".Replace('\\', System.IO.Path.DirectorySeparatorChar) : "";


            // Without an instance name the log file is sellano.log.
            var logfile = new NLog.Targets.FileTarget()
            {
                FileName = logDir + (!string.IsNullOrWhiteSpace(instanceName) ? instanceName + ".log" : "sellano.log"),
                Layout = new NLog.Layouts.SimpleLayout("${longdate}|${level:uppercase=true}|${logger}|${message}   ${exception:format=message,type,stacktrace:separator=\n}")
            };
            logConfiguration.AddTarget("logfile", logfile);
            // The file target records Debug and above, while the console target records everything
            // from Trace up.
            var fileRule = new NLog.Config.LoggingRule("*", NLog.LogLevel.Debug, logfile);

            logConfiguration.LoggingRules.Add(fileRule);

            var logconsole = new NLog.Targets.ConsoleTarget()
            {
                Layout = new NLog.Layouts.SimpleLayout("${longdate}|${level:uppercase=true}|${logger}|${message}   ${exception:format=message,type,stacktrace:separator=\n}")
            };
            logConfiguration.AddTarget("console", logconsole);
            var consoleRule = new NLog.Config.LoggingRule("*", NLog.LogLevel.Trace, logconsole);
            logConfiguration.LoggingRules.Add(consoleRule);

            NLog.LogManager.Configuration = logConfiguration;

            // Logging failures surface as exceptions, and NLog's own diagnostics go to the console
            // and NLogErr.txt at Info level.
            NLog.LogManager.ThrowExceptions = true;
            NLog.Common.InternalLogger.LogToConsole = true;
            NLog.Common.InternalLogger.LogFile = "NLogErr.txt";
            NLog.Common.InternalLogger.LogLevel = NLog.LogLevel.Info;
        }
        /// <summary>
        /// This ServiceName is set on the ServiceBase at construction and differs from the name
        /// given in ProjectInstaller.
        /// </summary>
        private void InitializeComponent()
        {

            this.ServiceName = "vAnalytics Data Collector Service";
        }
    }
}

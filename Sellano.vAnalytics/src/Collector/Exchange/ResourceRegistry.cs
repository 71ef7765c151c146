/*
 * Records which addresses are resources in a set that Init fills once from an append-only file in
 * the app data folder. SetResource adds an unseen address to the set and appends it to the file,
 * so the set survives a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector.Exchange
{
    class ResourceRegistry : AppComponent
    {
        private readonly HashSet<string> _cache = new HashSet<string>();
        private readonly string _file = Path.Combine(AppConstant.AppDataHome, "resource_registry.dat");
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public override void Init(IAppConfig config)
        {
            Load();
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(_file))
                {
                    return;
                }

                using (var sr = new StreamReader(_file))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Keeps only the first space-separated token and drops the timestamp that
                        // Persist writes after it.
                        string resAddress = line.Split(' ')[0];
                        _cache.Add(resAddress);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to load resource registry");
            }
        }

    private void Persist(string address)
    {
      try {
        // Without the data folder nothing is written, yet SetResource has already added the
        // address to the set, so it is known only until restart.
        if (!Directory.Exists(AppConstant.AppDataHome)) {
          return;
        }
        using (var tw = new StreamWriter(_file, true))
        {
          // Writes "address timestamp" using the round-trip "o" format; Load later splits this
          // line on the space.
          tw.WriteLine("{0} {1}", address, DateTime.Now.ToString("o"));
        }
      }
      catch (Exception e)
            {
                Logger.Warn(e, "Unable to save resource registry");
            }
        }

        public bool IsResource(String resAddress) 
        {
            return _cache.Contains(resAddress);
        }

        public void SetResource(String address) 
        {
            // A known address returns early, so the file never gets a duplicate line from this
            // method.
            if (IsResource(address))
                return;
            _cache.Add(address);
            Persist(address);
        }
    }
}

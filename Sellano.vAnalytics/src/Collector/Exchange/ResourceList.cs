/*
 * Keeps an in-memory list of resource names read from a text file and reloads it whenever the
 * file's last-write time is newer than the last load. Init must set the path first, because every
 * read of List calls CheckOrLoad, which checks the file and raises OnResourceListUpdated after a
 * reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector.Exchange
{
    class ResourceList
    {
        private string _fileName;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts ten years back, so an existing file normally looks newer on the first read and is
        /// loaded even though _list starts empty rather than null.
        /// </summary>
        private DateTime _lastModTime = DateTime.Now.AddYears(-10);
        private List<string> _list = new List<string>();
        public event EventHandler OnResourceListUpdated;

        public void Init(string fileName)
        {
            _fileName = fileName;
        }

        public List<string> List
        {
            get
            {
                CheckOrLoad();
                // When the file is missing, _list is null and the caller gets a new empty list.
                return _list ?? new List<string>();
            }
        }

        private void CheckOrLoad()
        {
            var fi = new FileInfo(_fileName);
            if (!fi.Exists)
            {
                Logger.Error("resource list file not found: " + _fileName);
                // Clearing the list forces a reload as soon as the file reappears, whatever its
                // timestamp.
                _list = null;
                return;
            }
            DateTime lastWriteTime = fi.LastWriteTime;
            if (_list == null || _lastModTime < lastWriteTime)
            {
                Logger.Debug("reload resource list file");
                Load();
                // The timestamp is stored only after Load returns, so an exception during reading
                // leaves it unchanged.
                _lastModTime = lastWriteTime;
                if (OnResourceListUpdated != null) {
                    OnResourceListUpdated(this, null);
                }
            }
        }

        private void Load()
        {
            Logger.Debug("reload resource list file");
            using (StreamReader sr = File.OpenText(_fileName))
            {
                List<string> result = new List<string>();
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Trimming comes first, so indented '#' lines and whitespace-only lines are
                    // skipped too.
                    line = line.Trim();
                    if (line.StartsWith("#"))
                    {
                        //a comment
                    }
                    else if (string.IsNullOrEmpty(line))
                    {
                        //a blank line
                    }
                    else
                    {
                        result.Add(line);
                    }
                }
                _list = result;
            }
            Logger.Debug("Number of resources is "+_list.Count);
        }
    }
}

/*
 * Collects eleven facts about the operating system, runtime, machine, user, time zone, culture and
 * base directory as string pairs; WorkerHealthStatus.CheckSystemInfo logs each pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sellano.Common
{
    /// <summary>
    /// Facts about the machine and process the worker runs on, sent to the server at login.
    /// </summary>
    public static class WorkerMiscInfo
    {
        /// <summary>
        /// Builds a new dictionary on each call, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public static IDictionary<string, string> Get()
        {
            // The bool facts read "True" or "False", and processor.count is formatted with the
            // invariant culture.
            return new Dictionary<string, string>
            {
                { "os.version", Environment.OSVersion.VersionString },
                { "os.64bit", Environment.Is64BitOperatingSystem.ToString() },
                { "process.64bit", Environment.Is64BitProcess.ToString() },
                { "clr.version", Environment.Version.ToString() },
                { "processor.count", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture) },
                { "machine.name", Environment.MachineName },
                { "user.name", Environment.UserName },
                { "user.domain", Environment.UserDomainName },
                { "timezone", TimeZoneInfo.Local.Id },
                { "culture", CultureInfo.CurrentCulture.Name },
                { "directory", AppDomain.CurrentDomain.BaseDirectory }
            };
        }
    }
}

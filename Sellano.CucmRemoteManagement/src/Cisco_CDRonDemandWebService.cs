/*
 * Wraps a CUCM CDR on-demand SOAP client: the constructor builds one service proxy from a base URL
 * and credentials, GetFileList and GetFile call the two remote operations, and the Guaranteed
 * variants loop over those calls, sleeping 60 to 120 seconds between retries. Known faults are
 * classified by substring match on the exception message, so a typed exception appears only when
 * the server's text contains one of the constant phrases; anything else is rethrown unchanged. The
 * two static helpers convert between DateTime and the minute-precision UTC string the service
 * takes and returns.
 */
using System;

using Sellano.Common;

using NLog;
using System.Collections.Generic;
using System.Linq;

namespace Sellano.CucmRemoteManagement
{
    /// <summary>
    /// Raised by both GetFileList and GetFile; the retry loops catch it to back off, unless the
    /// caller asks for it to be rethrown.
    /// </summary>
    public class CucmOveruseException : Exception
    {
        public CucmOveruseException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Raised only by GetFileList; GuaranteedGetFileList retries it at once, with no sleep,
    /// counting against the same limit as maintenance faults.
    /// </summary>
    class CucmDateRangeException : Exception
    {
        public CucmDateRangeException(string message, Exception inner) : base(message, inner) { }
    }

    class CucmMaintenanceException : Exception
    {
        public CucmMaintenanceException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Only GetFileList raises this, and neither retry loop catches it, so it always reaches the
    /// caller.
    /// </summary>
    public class CucmEmptyResponseException : Exception
    {
        public CucmEmptyResponseException(string message, Exception inner) : base(message, inner) { }
    }

    public class CucmRemote
    {
        /// <summary>
        /// URL Fragment of the Wsdl for use its in default CUCM set up
        /// An Empty String "" can be passed in for in case of a non default URL to capture the full URL;
        /// </summary>
        public const string UrlCucmCdrWebService = "/CDRonDemandService/services/CDRonDemand?wsdl";

        /// <summary>
        /// These phrases are matched with Contains against fault messages, so they must stay
        /// substrings of the server's wording.
        /// </summary>
        private const string ErrorOveruse = "Exceeded allowed rate";

        private const string ErrorInvalidDateRange = "Invalid date range";

        private const string ErrorMaintenance = "Maintenance in progress";

        private const string ErrorEmptyResponse = "The request failed with an empty response";
        /// <summary>
        /// Built once in the constructor and reused by every call on this instance.
        /// </summary>
        private readonly CucmService.CDRonDemandService _cucmService;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public CucmRemote(string url, string username, string password)
        {
            _cucmService = CreateCucmWebService(url, username, password);
        }
        
        private static CucmService.CDRonDemandService CreateCucmWebService(string url, string username, string password)
        {
            url = url.TrimEnd(new []{'/'}) + UrlCucmCdrWebService;

            return new CucmService.CDRonDemandService
            {
                Url = url,
                Credentials = new System.Net.NetworkCredential(username, password)
            };
        }

        #region Functions - Public

        /// <summary>
        /// Both times are sent as UTC minute strings. A "No file found" fault yields an empty list
        /// rather than an error; the other checks run in order and the first match wins, and
        /// unmatched faults are rethrown by the bare throw with their stack intact.
        /// </summary>
        public IEnumerable<string> GetFileList(DateTime startTime, DateTime endTime, bool bSendAll)
        {
            object result;
            try
            {
                result = _cucmService.get_file_list(CucmDateString(startTime), CucmDateString(endTime), bSendAll);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("No file found within the specified time range"))
                    return new List<String>();
                else if (e.Message.Contains(ErrorEmptyResponse))
                    throw new CucmEmptyResponseException(e.Message, e);
                else if (e.Message.Contains(ErrorOveruse))
                    throw new CucmOveruseException(e.Message, e);
                else if (e.Message.Contains(ErrorInvalidDateRange))
                    throw new CucmDateRangeException(e.Message, e);
                else if (e.Message.Contains(ErrorMaintenance))
                    throw new CucmMaintenanceException(e.Message, e);
                throw;
            }

            var filenameList = new List<String>();
            // result is actually a System.Xml.XmlNode[]

            foreach (var fileNameNode in ((System.Xml.XmlNode[]) result).Where(n => n.Name != "xsi:type"))
            {
                // InnerXml keeps any markup inside the node, so a name is returned exactly as the
                // server encoded it.
                filenameList.Add(fileNameNode.InnerXml);
            }
            
            return filenameList;
        }

        /// <exception cref="CucmOveruseException">Thrown when CUCM's overuse exception occurs (indicating limit that Cisco has imposed)</exception>
        public IEnumerable<string> GuaranteedGetFileList(DateTime startTime, DateTime endTime, bool bSendAll, bool throwOveruseExceptions)
        {
            // Shared by the date-range and maintenance branches, so together they allow three
            // retries and the fourth such fault is rethrown; overuse faults do not count, so with
            // throwOveruseExceptions false the loop can retry those indefinitely.
            int numMaintenanceExceptions = 0;

            while (true)
            {
                try
                {
                    Logger.Trace("Call {0} on interval: [{1}, {2}]", "CucmRemote.GuaranteedGetFileList", startTime, endTime);

                    return GetFileList(startTime, endTime, bSendAll);
                }
                catch (CucmOveruseException)
                {
                    if (throwOveruseExceptions) throw;

                    // For example, NextDouble returning 0.25 gives 15, then 75 seconds after the
                    // next line; the spread keeps several callers from retrying in step.
                    double delay = 60 * new Random().NextDouble(); // [0, 60)
                    delay += 60; // [60, 120)
                    Logger.Trace("{0} threw CucmOveruseException on interval: [{1}, {2}].", "CucmRemote.GuaranteedGetFileList", startTime, endTime);
                    Logger.Trace("Trying again after {0} seconds...", delay);
                    // Thread.Sleep blocks the calling thread for the whole delay.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(delay));
                    continue;
                }
                catch (CucmDateRangeException)
                {
                    // Maintained for backwards compatibility
                    if (numMaintenanceExceptions < 3)
                    {
                        // Unlike the maintenance branch, this retry happens with no pause.
                        numMaintenanceExceptions++;
                        Logger.Trace("{0} threw CucmDateRangeException on interval: [{1}, {2}].", "CucmRemote.GuaranteedGetFileList", startTime, endTime);
                        Logger.Trace("Trying again immediately...");
                    }
                    else
                        throw;
                    continue;
                }
                catch (CucmMaintenanceException)
                {
                    // Faults one to three each sleep and retry; the fourth (counting any
                    // date-range retries already made) escapes to the caller.
                    if (numMaintenanceExceptions < 3)
                    {
                        numMaintenanceExceptions++;

                        double delay = 60 * new Random().NextDouble(); // [0, 60)
                        delay += 60; // [60, 120)
                        Logger.Debug("{0} threw CucmMaintenanceException on interval: [{1}, {2}].", "CucmRemote.GuaranteedGetFileList", startTime, endTime);
                        Logger.Debug("Trying again after {0} seconds...", delay);
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(delay));
                    }
                    else
                        throw;
                    continue;
                }
            }
        }

        /// <exception cref="CucmOveruseException">Thrown when CUCM's overuse exception occurs (indicating limit that Cisco has imposed)</exception>
        public void GetFile(string hostname, string username, string password, string remoteDirectory, string filename, bool secureFtp)
        {
            // Only overuse and maintenance faults are mapped here; date-range and empty-response
            // texts are rethrown as the original exception.
            try
            {
                // anything with 'password' must remain completely non-logged
                Logger.Debug("Calling get_file with parameters: {0}, {1}, {2}, {3}, {4}, {5}", hostname, username,
                    StringUtil.CensorValue(password), remoteDirectory, filename, secureFtp);
                // The password is passed through unchanged; only its logged form is censored
                // above.
                _cucmService.get_file(hostname, username, password, remoteDirectory, filename, secureFtp);
            }
            catch (Exception e)
            {
                // The overuse message is replaced with a fixed text, while the inner exception
                // keeps the server's original message.
                if (e.Message.Contains(ErrorOveruse))
                    throw new CucmOveruseException("Exceeded allowed usage rate for CUCM CDR API. Please try again later.", e);
                if (e.Message.Contains(ErrorMaintenance))
                    throw new CucmMaintenanceException(e.Message, e);
                throw;
            }
        }

        /// <exception cref="CucmOveruseException">Thrown when CUCM's overuse exception occurs (indicating limit that Cisco has imposed)</exception>
        public void GuaranteedGetFile(string hostname, string username, string password, string remoteDirectory, string filename, bool secureFtp, bool throwOveruseExceptions)
        {
            // Counts only maintenance faults, since GetFile raises no date-range exception; three
            // sleeps are allowed before the fourth fault is rethrown.
            int numMaintenanceExceptions = 0;

            while (true)
            {
                try
                {
                    Logger.Trace("Call {0} on file: {1}", "CucmRemote.GuaranteedGetFile", filename);
                    GetFile(hostname, username, password, remoteDirectory, filename, secureFtp);
                    // Success is signalled only by GetFile returning without an exception, since
                    // get_file yields no value.
                    return;
                }
                catch (CucmOveruseException)
                {
                    if (throwOveruseExceptions) throw;

                    double delay = 60 * new Random().NextDouble(); // [0, 60)
                    delay += 60; // [60, 120)
                    Logger.Trace("{0} threw CucmOveruseException on file: {1}", "CucmRemote.GuaranteedGetFile", filename);
                    Logger.Trace("Trying again after {0} seconds...", delay);
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(delay));
                    continue;
                }
                catch (CucmMaintenanceException)
                {
                    if (numMaintenanceExceptions < 3)
                    {
                        numMaintenanceExceptions++;

                        double delay = 60 * new Random().NextDouble(); // [0, 60)
                        delay += 60; // [60, 120)
                        Logger.Debug("{0} threw CucmMaintenanceException on file: {1}", "CucmRemote.GuaranteedGetFile", filename);
                        Logger.Debug("Trying again after {0} seconds...", delay);
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(delay));
                    }
                    else
                        throw;
                    continue;
                }
            }
        }

        /// <summary>
        /// Helper function to convert a DateTime into a CUCM API's date format
        /// </summary>
        /// <param name="dateTime">The DateTime</param>
        /// <returns>A string representation of dateTime in the CUCM API's required date format</returns>
        public static String CucmDateString(DateTime dateTime)
        {
            // Converts to UTC first, then drops seconds: 14:30:45 local at UTC+2 formats with
            // hour-minute "1230".
            return dateTime.ToUniversalTime().ToString("yyyyMMddHHmm");
        }

        /// <summary>
        /// Helper function to convert a CUCM API date string into a DateTime instance
        /// </summary>
        /// <param name="dateString">The string containing the date (in the CUCM API format)</param>
        /// <returns>The date server by the date string</returns>
        public static DateTime CucmDateFromString(string dateString)
        {
            // Reads fixed positions of a yyyyMMddHHmm string; the DateTime built has Unspecified
            // kind, which ToLocalTime treats as UTC, so this reverses CucmDateString to the
            // minute.
            try
            {
                var year = Convert.ToInt32(dateString.Substring(0, 4));
                var month = Convert.ToInt32(dateString.Substring(4, 2));
                var day = Convert.ToInt32(dateString.Substring(6, 2));
                var hour = Convert.ToInt32(dateString.Substring(8, 2));
                var minute = Convert.ToInt32(dateString.Substring(10, 2));

                return new DateTime(year, month, day, hour, minute, 0).ToLocalTime();
            }
            catch (Exception)
            {
                // Any failure, including a null or short string, non-digit text or an impossible
                // month or day, returns DateTime.MinValue instead of throwing, so callers must
                // test for that value.
                return DateTime.MinValue;
            }
        }
        #endregion
    }
}

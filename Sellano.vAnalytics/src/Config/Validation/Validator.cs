/*
 * Static checks used by configuration code: TCP reachability probes with a timeout, a
 * table-existence query guarded by a name pattern, a callback wrapper for boolean validations, and
 * wrappers that turn exceptions from the config manager and collector factory into result objects.
 * Each check catches its exceptions and reports them as false or as a failed result rather than
 * throwing.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Config.Validation
{
    public static class Validator
    {
        private const int DefaultTimeout = 15000; // ms

        private static readonly Regex TableNamePattern = new Regex(@"^[\w.\[\]]+$");

        public static bool IsAbleToConnect(string hostname, int port, int timeout = DefaultTimeout)
        {
            try
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    // BeginConnect starts the attempt and WaitOne blocks for at most timeout
                    // milliseconds (15000 by default); its return value is ignored and the
                    // Connected flag decides instead.
                    IAsyncResult asyncResult = tcpClient.BeginConnect(hostname, port, null, null);
                    asyncResult.AsyncWaitHandle.WaitOne(timeout);
                    if (tcpClient.Connected)
                    {
                        // EndConnect is called only after a successful connect; an unresolvable
                        // host or refused port throws and lands in the catch as false.
                        tcpClient.EndConnect(asyncResult);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reports only whether the IPv4 TCP connect attempt succeeded within timeout; no protocol
        /// exchange follows.
        /// </summary>
        public static bool IsMsSqlServer(string host, int port, int timeout = DefaultTimeout)
        {
            bool isConnected = false;
            try
            {
                using (Socket socket = new Socket(
                    AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp))
                {
                    IAsyncResult asyncResult = socket.BeginConnect(host, port, null, null);
                    // WaitOne returns false after the timeout, so the && skips the Connected check
                    // and the method reports false.
                    isConnected = asyncResult.AsyncWaitHandle.WaitOne(timeout, true) && socket.Connected;
                }

                return isConnected;
            }
            catch
            {
                return false;
            }
        }

        public static bool DoesTableExist(string connectionString, string tableName, DbProvider dbProvider = DbProvider.MsSql)
        {
            try
            {
                // Only word characters, dots and square brackets pass, so "dbo.[Orders]" is
                // accepted while "Orders; x", with its space and semicolon, is rejected before any
                // query runs.
                if (tableName == null || !TableNamePattern.IsMatch(tableName))
                {
                    return false;
                }

                String query = string.Format("SELECT COUNT(*) FROM {0}", tableName);
                // The count itself is discarded; any exception, such as a missing table or an
                // unreachable server, makes the result false, so the two cases are not told apart.
                DatabaseUtil.ExecuteScalar(connectionString, query, dbProvider);
            }
            catch
            {
                return false;
            }

            return true;
        }

        #region Validation wrapper

        public static bool IsNotNullOrEmpty(String inputStr, Action doIfSuccess = null, Action doIfFailure = null)
        {
            return Validate(!String.IsNullOrEmpty(inputStr), doIfSuccess, doIfFailure);
        }

        public static bool Validate(bool success, Action doIfSuccess = null, Action doIfFailure = null)
        {
            try
            {
                if (success)
                {
                    if (doIfSuccess != null)
                    {
                        doIfSuccess();
                    }
                }
                else
                {
                    if (doIfFailure != null)
                    {
                        doIfFailure();
                    }
                }

                return success;
            }
            catch
            {
                // A callback that throws turns the result into false even when success was true.
                return false;
            }
        }
        
        #endregion

        public static ValidationResult IsServerComponentDuplicate(String serverHostAddress, long componentId, String componentType)
        {
            var validationResult = new ValidationResult();

            try
            {
                validationResult.IsValid = ConfigManager.GetInstance().CheckDuplicateServerSettings(serverHostAddress, componentId, componentType);
            }
            catch (Exception e)
            {
                // IsValid is not set here; the exception message is collected instead.
                validationResult.ValidationErrorMessages.Add(e.Message);
            }

            return validationResult;
        }

        public static TestConnectionStatus PerformDoTestConnection(ViSystem system)
        {
            try
            {
                return CollectorFactory.TestConnectionToSystem(system, CollectorFactory.TestTypes.All);
            }
            catch (Exception e)
            {
                return new TestConnectionStatus(false, e.Message);
            }
        }
    }
}

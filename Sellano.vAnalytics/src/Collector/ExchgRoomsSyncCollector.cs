/*
 * Fetches the room list from Exchange through an EwsAdapter, serializes it to JSON and pushes it
 * to Apps only when that JSON differs from the last one synced. The last-synced snapshot lives
 * only in this instance's memory, so the first non-empty fetch after construction is always
 * synced. TestConnection reconnects the adapter before checking that room lists can be read. Every
 * path through Poll returns true, including failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using NLog;
using Sellano.vAnalytics.Collector.Exchange;
using Sellano.vAnalytics.VRS;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.Collector
{
    public class ExchgRoomsSyncCollector : DataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly EwsAdapter _adapter;
        /// <summary>
        /// JSON of the room list last passed to SyncRoomListToApps; starting as an empty string
        /// makes it differ from any serialized list.
        /// </summary>
        private string _prevSnapshot;
        /// <summary>
        /// Kept in a field so the catch block in Poll can log it; if the fetch throws before
        /// serialization, it still holds the previous poll's JSON.
        /// </summary>
        private string _currentSnapshot;

        public ExchgRoomsSyncCollector(ViSystem system)
            : base(system)
        {
            var sysConfig = new SysConfig(this.System);
            _adapter = new EwsAdapter();
            _adapter.Init(sysConfig);
            _prevSnapshot = "";
            _currentSnapshot = "";
        }

        /// <summary>
        /// Outcomes map to statuses: a false room-list check gives DataPollError, a
        /// ServiceRemoteException gives ApiCallError with its message, and any other exception
        /// gives a bare failure. The ServiceRemoteException catch must stay before the general one,
        /// or it would never be reached.
        /// </summary>
        public override TestConnectionStatus TestConnection()
        {
            try
            {
                // Connecting to Exchange service
                _adapter.Reconnect();
                // Checking if the Service is able to retrieve data from the exchange system.
                var result = _adapter.IsAbleToGetRoomLists();
                if (result)
                {
                    return new TestConnectionStatus(true);
                }
                else
                {
                    Logger.Error("Test connection failed for system {0} #{1}, {2}", this.System.name, this.System.id, "Couldn't retrieve the data from EWS");
                    return new TestConnectionStatus(false, new TestConnectionError(
                                "An unexpected error occurred. The system can connect to EWS Managed API, but can't retrieve room list from Exchange.",
                                TestConnectionStatus.ErrorCode.DataPollError));


                }

            }
            catch (ServiceRemoteException e)
            {
                Logger.Error("Test connection failed for system {0} #{1}, {2}", this.System.name, this.System.id, e.Message);
                return new TestConnectionStatus(false, new TestConnectionError(
                                e.Message,
                                TestConnectionStatus.ErrorCode.ApiCallError));
            }
            catch (Exception e)
            {
                Logger.Error("Test connection failed for system {0} #{1}, {2}", this.System.name, this.System.id, e.Message);
                return new TestConnectionStatus(false);
            }
        }


        public override bool Poll()
        {

            try
            {
                // Local time is used only to measure how long the fetch took, for the log lines.
                var start = DateTime.Now;

                List<ExchangeRoom> exchangeRoomList = _adapter.GetRoomListFromExchange();
                var elapsedSeconds = (DateTime.Now - start).TotalSeconds;
                // A null list means retrieval failed; it is logged with the elapsed time but, like
                // every other path, still returns true.
                if (exchangeRoomList == null)
                {
                    Logger.Error("Failed to retrieve rooms from Exchange infrastructure {0}. Time required : {1} seconds.", this.System.name, elapsedSeconds.ToString("N1"));
                    return true;
                }
                var count = exchangeRoomList.Count;
                _currentSnapshot = ToJson(exchangeRoomList);
                Logger.Debug("Fetched {0} rooms from exchange, in {1} seconds.", count, elapsedSeconds.ToString("N1"));
                if (count != 0)
                {
                    // Plain string comparison of the JSON, so any serialized difference, including
                    // a change in room order, counts as a change and triggers a full sync.
                    if (!_prevSnapshot.Equals(_currentSnapshot))
                    {
                        Logger.Debug("Sync '{0}' exchange rooms to APPs.", count);
                        _adapter.SyncRoomListToApps(exchangeRoomList);
                        Logger.Debug("Successfully synced '{0}' exchange rooms to APPs.", count);
                        // Updated only after SyncRoomListToApps returns; if the sync throws, the
                        // catch runs instead, the old snapshot stays, and the next poll tries the
                        // same list again.
                        _prevSnapshot = _currentSnapshot;
                    }

                    else // if the rooms list is exactly the same as at the last sync
                    {
                        Logger.Info("Nothing to sync: no change detected in the rooms list received from Exchange system, since the last sync.");
                    }

                }
                else // where count 0
                {
                    Logger.Warn("Nothing to sync: rooms list from the specified Room Distribution List, is empty.");
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp, "Failed to sync rooms to apps, from {0} #{1}, {2}. Rooms Data Snapshot : {3}", System.name, System.id, exp.Message, _currentSnapshot);
                return true;
            }
            return true; //never re-queue
        }

        /// <summary>
        /// Null-valued properties are left out, so a property set to null serializes the same as
        /// one never set.
        /// </summary>
        internal static string ToJson(object obj)
        {
            var sw = new StringWriter();
            var serializer = new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore };
            serializer.Serialize(sw, obj);
            return sw.ToString();
        }
    }

}

/*
 * Maps rooms between the RDS types and the collector's ExchangeRoom and Endpoint types, and
 * compares two rooms by address, name and endpoints. Transform from RDS copies the endpoints,
 * while Transform back to RDS carries only the address, name and attributes. Under Newtonsoft.Json
 * the address is written as ExtId, and the internal MiscData property is included because
 * JsonProperty opts that non-public member in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Sellano.vAnalytics.RDS;

namespace Sellano.vAnalytics.Collector.Exchange
{
    public class ExchangeRoom
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public List<Endpoint> EndpointsList;
        public string Name;
        [JsonProperty(PropertyName = "ExtId")]
        public string EmailAddress;
        [JsonProperty(PropertyName = "MiscData")]
        internal string MiscData { get; set; }
        public ExchangeRoom()
        {
            EndpointsList = new List<Endpoint>();
        }

        public override bool Equals(object obj)
        {
            // Null or any other type gives false. EmailAddress and Name then compare
            // case-sensitively, and endpoints compare regardless of order.
            if (!(obj is ExchangeRoom))
                return false;
            var room = obj as ExchangeRoom;
            
            if (!EmailAddress.Equals(room.EmailAddress))
                return false;
            if (!Name.Equals(room.Name))
                return false;
            if (!SameEndpoints(room))
                return false;
            return true;
        }

        public bool SameEndpoints(ExchangeRoom room2)
        {
            try
            {
                // After a count check, both lists are sorted in place with CompareEndpoints and
                // compared pairwise on Name and HostAddress, so this reorders both rooms'
                // EndpointsList. Any exception is logged and counts as a difference.
                if (EndpointsList.Count != room2.EndpointsList.Count) 
                    return false;
                List<Endpoint> p1 = EndpointsList, p2 = room2.EndpointsList;
                p1.Sort(CompareEndpoints);
                p2.Sort(CompareEndpoints);
                // compare the arrays:
                for (var i = 0; i < p1.Count; i++)
                    if (p1[i].Name != p2[i].Name || p1[i].HostAddress != p2[i].HostAddress)
                        return false;
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Cannot compare endpoints");
                return false;
            }
            return true;
        }

        private static int CompareEndpoints(Endpoint a, Endpoint b)
        {
            // Ordinal order by Name, then HostAddress: for two endpoints with the same name, host
            // "h1" sorts before "h2".
            var byName = string.CompareOrdinal(a.Name, b.Name);
            return byName != 0 ? byName : string.CompareOrdinal(a.HostAddress, b.HostAddress);
        }

        public static ExchangeRoom Transform(Room roomData)
        {
            var exchangeRoom = new ExchangeRoom();
            // A null source yields a room with null address and name and the empty endpoint list
            // from the constructor.
            if (roomData != null)
            {
                exchangeRoom.EmailAddress = roomData.extId;
                exchangeRoom.Name = roomData.name;
                exchangeRoom.MiscData = roomData.attributes;
                if (roomData.endpoints != null)
                    exchangeRoom.EndpointsList = roomData.endpoints.Select(Endpoint.Transform).ToList();
            }
            return exchangeRoom;
        }

        public static RDS.Room Transform(ExchangeRoom roomData)
        {
            var room = new RDS.Room();
            if (roomData != null)
            {
                room.extId = roomData.EmailAddress.ToString();
                room.name = roomData.Name;
                room.attributes = roomData.MiscData;
            }
            return room;
        }


    }
    public class Endpoint
    {
        public String Name { get; set; }
        public String HostAddress { get; set; }
        public static Endpoint Transform(RDS.Endpoint endpointData)
        {
            return new Endpoint
            {
                Name = endpointData.name,
                HostAddress = endpointData.hostAddress,
            };
        }
    }
}

/*
 * Reads status from a conferencing server's admin REST API and turns the JSON into participant,
 * VMR, media channel and registration alias objects. Query sends each GET under /api/admin and
 * throws on any reply other than OK. PagedQuery walks list endpoints by limit and offset and hands
 * each JSON object to a parse callback. ParseParticipant links each participant into a VMR held in
 * _vmrCache, creating the VMR the first time its conference name appears.
 * RefreshParticipantQuality later fills that participant's tx/rx channels from its media streams.
 * Both raise OnVmrChange when a VMR gains a participant or a participant's channels change.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using Sellano.Common;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Represents real-time API adapter - serves real-time realtime calls 
    /// </summary>
    public class PexipAdapter {
        
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string ConnInfoKeyProtocol = "Protocol";
        private readonly string _baseUrl;
        private readonly string _adminApiUrl;
        private readonly HttpInterface _httpitf;

        public const string VersionPath = "/static/version/version.json";

        /// <summary>
        /// Event triggers when a VMR or its participants change in realtime API calls
        /// </summary>
        public event VmrChangeHandler OnVmrChange;
        /// <summary>
        /// VMRs keyed by the participant record's "conference" value; entries are added by
        /// ParseParticipant and removed only through RemoveActiveVmr.
        /// </summary>
        private readonly Dictionary<string, Vmr> _vmrCache;
        /// <summary>
        /// The cache is built with a factory that makes a Participant carrying just the requested
        /// id, which ParseParticipant then fills in.
        /// </summary>
        private readonly AnyCache<string, Participant> _participantCache;
        private readonly long _systemId;

        /// <summary>
        /// Static, so it is shared by every adapter instance and keyed by system id; the version is
        /// fetched at most once per system while a fetch succeeds.
        /// </summary>
        private static readonly Dictionary<long, int> _majorVersionsCache = new Dictionary<long, int>();

        /// <summary>
        /// Constructor - build adapter object
        /// </summary>
        public PexipAdapter(ViSystem system)
        {
            var connProps = StringDataUtil.DecomposeData(system.connInfo);
            // When connInfo has no Protocol entry, HTTPS is assumed.
            var protocol = connProps.ContainsKey(ConnInfoKeyProtocol) ? connProps[ConnInfoKeyProtocol] : "HTTPS";

            _baseUrl = (protocol.Equals("HTTP") ? "http://" : "https://") + system.host.Trim(new[] { '/' });

            _adminApiUrl = _baseUrl + "/api/admin";
            _httpitf = new HttpInterface { Username = system.username, Password = system.password };
            _vmrCache = new Dictionary<string, Vmr>();
            _participantCache = new AnyCache<string, Participant>(s => new Participant { Id = s });
            _systemId = system.id;
        }        

        /// <summary>
        /// Remove the VMR cache if the VMR ID is found
        /// </summary>
        public void RemoveActiveVmr(string id)
        {
            _vmrCache.Remove(id);
        }

        /// <summary>
        /// Get all the active VMRs
        /// </summary>
        public ICollection<Vmr> GetActiveVmrs()
        {
            // The dictionary's live value view is returned, so later cache changes show through
            // it.
            Dictionary<string, Vmr>.ValueCollection vmrs = _vmrCache.Values;
            return vmrs;
        }

        public List<JToken> GetApiResponseObjects(string apiUrl)
        {
            return PagedQuery(apiUrl, token => token);
        }

        /// <summary>
        /// Count the number of connected participants across all VMRs
        /// </summary>
        public int CountParticipants()
        {
            // Only ids are extracted; records whose id is null are dropped by PagedQuery's
            // default-value filter and are not counted.
            List<String> jparts = PagedQuery("/status/v1/participant/", GetParticipantId);
            return jparts.Count;
        }

        private static string GetParticipantId(JToken jo)
        {
            return (string)jo["id"];
        }

        public HashSet<PexipRegistrationAlias> QueryRegistrationAliases()
        {
            List<PexipRegistrationAlias> aliases = PagedQuery("/status/v1/registration_alias/", ParseRegistrationAliases);
            return new HashSet<PexipRegistrationAlias>(aliases);
        }

        public HashSet<Participant> QueryParticipants()
        {
            List<Participant> parts = PagedQuery("/status/v1/participant/", ParseParticipant);
            return new HashSet<Participant>(parts);
        }

        private PexipRegistrationAlias ParseRegistrationAliases(JToken registrationAlias)
        {
            // Falls back to the time of parsing if start_time is missing or cannot be read as a
            // date.
            DateTime startTime = DateTime.UtcNow;

            // 2016-11-16 16:28:29+11:00
            try
            {
                startTime = (DateTime)registrationAlias["start_time"];
                // A time without an offset is already UTC and only labelled so; one with an offset
                // was read as local time and is converted.
                startTime = startTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(startTime, DateTimeKind.Utc) : startTime.ToUniversalTime();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to extract start_time for registration alias: {0}", registrationAlias);
            }


            return new PexipRegistrationAlias
            {
                Alias = (string) registrationAlias["alias"],
                Id = (long) registrationAlias["id"],
                IsNatted = (bool) registrationAlias["is_natted"],
                Node = (string) registrationAlias["node"],
                Protocol = (string) registrationAlias["protocol"],
                RegistrationId = (Guid) registrationAlias["registration_id"],
                StartTime = startTime,
                Username = (string) registrationAlias["username"]
            };
        }

        private Participant ParseParticipant(JToken jo)
        {
            string jpartId = (string) jo["id"];
            // The same Participant object is returned on every poll for the same id, so its fields
            // are overwritten in place.
            Participant part = _participantCache.GetEntry(jpartId);

            if (part != null) {
                    part.Name = (string) jo["display_name"];
                    try {
                        part.StartTime = (DateTime) jo["connect_time"];
                        part.StartTime = part.StartTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(part.StartTime, DateTimeKind.Utc) : part.StartTime.ToUniversalTime();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Unable to extract connect_time: {0}", jo);
                        // An unreadable connect_time is replaced by the parse time, which may
                        // later become the VMR's start time.
                        part.StartTime = DateTime.UtcNow;                        
                    }
                    part.RemoteAddress = (string) jo["participant_alias"];
                    // The bandwidth value is multiplied by 1000, so 768 becomes 768000.
                    part.BitRate = (int) jo["bandwidth"]*1000;

                    if (jo["encryption"] != null) {
                        part.Encryption = (string) jo["encryption"];
                    }

                    var vmrId = (string) jo["conference"];
                    Vmr vmr;

                    // First sighting of a conference creates its VMR and caches it under the
                    // conference value.
                    if (!_vmrCache.TryGetValue(vmrId, out vmr)) {
                        vmr = new Vmr {Id = vmrId};
                        _vmrCache[vmrId] = vmr;                        
                        Logger.Debug("new VMR {0}", vmrId);
                    }

                    // Name, alias and the change event are only handled when this participant is
                    // new to the VMR; repeat polls of a known participant raise no event here.
                    if (vmr.FindParticipant(jpartId) == null) {
                        vmr.Name = vmrId;
                        vmr.Alias = (string) jo["destination_alias"];
                        vmr.AddParticipant(part);

                        if (OnVmrChange != null) {
                            // call refresh 
                            OnVmrChange(vmr);
                        }
                    }

                    // The VMR start time tracks the earliest participant start seen; MinValue
                    // marks a VMR whose start time has not been set yet.
                    if (vmr.StartTime == DateTime.MinValue || vmr.StartTime > part.StartTime) {
                        vmr.StartTime = part.StartTime;
                    }
                
                // The participant is still returned when these fields are missing; only a warning
                // is logged.
                if (string.IsNullOrEmpty(part.Name) || part.BitRate == 0 || string.IsNullOrEmpty(part.RemoteAddress))
                {
                    Logger.Warn("handicapped participant data: {0}", jo);                    
                }
                // else all mandatory fields are set
            }

            return part;
        }

        public Participant RefreshParticipantQuality(string id, Participant part)
        {
            // The participant id is inserted into the path through Query's string formatting.
            var joDetails = Query("/status/v1/participant/{0}/media_stream/", id);

            bool changed = false;

            // Presence before the refresh is judged by whether either direction's channel is
            // non-null.
            var hadVideo = part.TxVideo != null || part.RxVideo != null;

            var hadAudio = part.TxAudio != null || part.RxAudio != null;

            var hadPres = part.TxPresentation != null || part.RxPresentation != null;

            var hasAudio = false;
            var hasVideo = false;
            var hasPres = false;

            foreach (var jnode in (JArray)joDetails["objects"])
            {
                var type = (string) jnode["type"];
                switch (type) {
                    case "video":
                        hasVideo = true;
                        ParseChannel(jnode, ref part.TxVideo, ref part.RxVideo, false, ref changed);
                        break;
                    case "audio": 
                        hasAudio = true;
                        ParseChannel(jnode, ref part.TxAudio, ref part.RxAudio, true, ref changed);
                        break;
                    case "presentation":
                        hasPres = true;
                        ParseChannel(jnode, ref part.TxPresentation, ref part.RxPresentation, false, ref changed);
                        break;
                }
            }

            // A stream type that appeared or vanished counts as a change. When it vanished, both
            // its channels are cleared, e.g. a participant with video whose reply lists only audio
            // loses TxVideo and RxVideo.
            if (hadPres != hasPres)
            {
                if (!hasPres)
                    part.TxPresentation = part.RxPresentation = null;
                changed = true;
            }

            if (hadVideo != hasVideo)
            {
                if (!hasVideo)
                    part.TxVideo = part.RxVideo = null;
                changed = true;
            }

            if (hadAudio != hasAudio)
            {
                if (!hasAudio)
                    part.TxAudio = part.RxAudio = null;
                changed = true;
            }

            if (changed)
            {
                OnVmrChange(part.Parent);
            }

            return part;
        }

        private void ParseChannel(JToken node, ref Channel txCh, ref Channel rxCh, bool audio, ref bool changed)
        {
            // Each direction is parsed separately, and each may be replaced by null or by a new
            // Channel.
            txCh = ParseChannel(node, "tx_", txCh, audio, ref changed);
            rxCh = ParseChannel(node, "rx_", rxCh, audio, ref changed);
        }

        private Channel ParseChannel(JToken node, string prefix, Channel ch, bool audio, ref bool changed)
        {
            var codec = (string)node[prefix + "codec"];

            // Codec "Off" removes the channel; it counts as a change only if a channel existed
            // before.
            if ("Off" == codec)
            {
                if (ch != null)
                    changed = true;
                return null;
            }

            // A newly created channel always counts as a change.
            if (ch == null)
            {
                ch = new Channel();
                changed = true;
            }

            ch.Codec = codec;
            ch.BitRate = (int) node[prefix + "bitrate"]*1000;
            ch.Jitter = (int) node[prefix + "jitter"];
            var packetsLost = (double?) node[prefix + "packets_lost"];

            // The packet total comes from a different field per direction: packets sent for tx,
            // packets received for rx.
            var totalPackets = (double?) (("tx_".Equals(prefix) ? node["tx_packets_sent"] : node["rx_packets_received"]));

            ch.UpdatePacketLoss(packetsLost, totalPackets);

            if (!audio) // audio has no resolution
            {
                ch.Resolution = (string)node[prefix + "resolution"];                
            }

            // Stat changes are judged by the Channel itself after the updates above.
            if (ch.IsStatChanged)
                changed = true;

            return ch;
        }

        public List<T> PagedQuery<T>(string queryPath, Func<JToken, T> callBack)
        {
            var entries = new List<T>();
            var offset = 0;
            // Each request asks for up to 10000 records, starting at the count already consumed.
            const int chunkSize = 10000;
            var done = false;

            while (!done)
            {
                var jresp = Query(queryPath + "?limit=" + chunkSize + "&offset=" + offset);
                var jmeta = jresp["meta"];
                var totalRecords = (int)jmeta["total_count"];
                var offsetResp = (int)jmeta["offset"];
                // A mismatched offset is only logged; paging continues with the local offset.
                if (offsetResp != offset)
                {
                    Logger.Error("offset not match: expected {0} but saw {1}", offset, offsetResp);
                }

                var jnodes = (JArray)jresp["objects"];
                var retrieved = 0;
                foreach (var jo in jnodes)
                {
                    var t = callBack(jo);

                    // Callback results equal to the type's default (null for reference types) are
                    // skipped but still count toward the offset.
                    if (!EqualityComparer<T>.Default.Equals(t, default(T)))
                    {
                        entries.Add(t);
                    }

                    ++retrieved;
                }

                // Example: total_count 25000 gives requests at offsets 0, 10000 and 20000; the
                // third returns 5000, the offset reaches 25000 and the loop ends.
                offset += retrieved;
                done = (offset >= totalRecords);
            }

            return entries;
        }

        /// <summary>
        /// The first read for a system fetches the version and caches it; if the fetch throws,
        /// nothing is cached and the next read tries again.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                // check cache first
                return _majorVersionsCache.ContainsKey(_systemId) ? 
                    _majorVersionsCache[_systemId] : _majorVersionsCache[_systemId] = GetMajorVersion();
            }
        }

        private int GetMajorVersion()
        {
            Logger.Trace("Raw Pexip call: {0}", VersionPath);

            HttpStatusCode status;
            // The version file is read from the base URL, not from the admin API path.
            var response = _httpitf.Get(_baseUrl + VersionPath, out status);

            if (status != HttpStatusCode.OK)
            {
                throw new Exception("Raw Pexip call error: " + response);
            }

            Logger.Trace("API call {0} response: {1}", VersionPath, response);

            JObject jo = JObject.Parse(response);
            // Only the "major" field of the version JSON is used.
            return (int) jo["major"];
        }

        public JObject Query(string queryPath, params object[] args)
        {
            // Formatting runs only when arguments are passed, so a path with literal braces and no
            // arguments is left unchanged.
            if (args != null && args.Length > 0)
            {
                queryPath = String.Format(queryPath, args);
            }

            Logger.Trace("API call: {0}", queryPath);

            HttpStatusCode status;
            var response = _httpitf.Get(_adminApiUrl + queryPath, out status);

            if (status != HttpStatusCode.OK)
            {
                // Any status other than OK, including other success codes, throws with the
                // response body in the message.
                throw new Exception("API call error: " + response);
            }

            Logger.Trace("API call {0} response: {1}", queryPath, response);

            return JObject.Parse(response);
        }
    }
}

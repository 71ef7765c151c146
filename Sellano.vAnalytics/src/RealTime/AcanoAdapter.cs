using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.XPath;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.RealTime
{
    internal class AcanoAdapter
    {
        private const int PageSize = 1000;

        /// <summary>
        ///     It's a video and audio stream.
        /// </summary>
        private const string SkypeAudioVideoStream = "app:conf:audio-video";

        /// <summary>
        ///     Skype's content/presentation stream
        /// </summary>
        private const string SkypePresentationStream = "app:conf:applicationsharing";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public const string UnnamedCall = "Unnamed";

        private readonly string _url;
        private readonly ShortTermCache<string, CoSpace> _coSpaceCache;
        private readonly HttpInterface _httpitf;

        public event VmrChangeSignal OnVmrChange;

        public AcanoAdapter(string url, string username, string password)
        {
            _httpitf = new HttpInterface
            {
                Username = username,
                Password = password
            };

            // Trailing slashes are trimmed so a base URL ending in '/' does not produce
            // "//api/v1".
            _url = url.TrimEnd('/') + "/api/v1";

            _coSpaceCache = new ShortTermCache<string, CoSpace>(QueryCoSpace) {Ttl = 3600};
        }

        /// <summary>
        /// Query active call legs and returns the result set. This method won't modify current objects in cache.
        /// </summary>
        /// <returns></returns>
        public HashSet<CallLeg> QueryActiveCallLegs()
        {
            var qp = new CallLegsQueryProxy(this);
            return qp.Result;
        }

        /// <summary>
        ///     Query list of active calls. This method won't modify current objects in cache.
        /// </summary>
        public HashSet<CallRecord> QueryActiveCalls()
        {
            var qp = new CallsQueryProxy(this);
            return qp.Result;
        }

        /// <summary>
        ///     Query details of a call.
        /// </summary>
        /// <param name="callId"></param>
        /// <returns></returns>
        public Vmr QueryVmr(string callId, Vmr vmr)
        {
            // A null vmr is replaced by a new one with the given ID, so the method always returns
            // a Vmr.
            if (vmr == null)
                vmr = new Vmr { Id = callId };

            XPathNavigator resp;
            try
            {
                resp = Query("/calls/" + callId);
                var node = resp.GoTo("call");

                var dur = node.GetInt("durationSeconds");
                if (dur.HasValue)
                {
                    // StartTime is set only while it still holds a value over 1000 days old, such
                    // as default(DateTime), so later polls do not move it.
                    if ((DateTime.UtcNow - vmr.StartTime).TotalDays > 1000) //do not update if startTime is just default to UtcNow
                                                vmr.StartTime = DateTime.UtcNow.AddSeconds(-dur.Value);
                }

                var coSpaceId = node.GetString("coSpace");
                if (string.IsNullOrEmpty(coSpaceId))
                {
                    Logger.Debug("coSpace ID not returned for API call /calls/{0}\nResponse: {1}", callId, resp.OuterXml);
                    vmr.Name = UnnamedCall;
                    vmr.Alias = string.Empty;
                }
                else
                {
                    // Query coSpace. This will be done on cache hit.
                    var cospace = _coSpaceCache.GetEntry(coSpaceId);

                    vmr.Name = cospace.Name;
                    vmr.Alias = cospace.CallId;
                }
            }
            catch (PsuedoCoSpaceIdException ex)
            {
                // A failed coSpace lookup resets the name to Unnamed and clears the alias.
                vmr.Name = UnnamedCall;
                vmr.Alias = string.Empty;
                Logger.Error(ex, "Failed to query Acano VMR {0} due to:", callId);
            }
            catch (Exception ex)
            {
                // Any other failure leaves Name, Alias and StartTime as they were on the passed-in
                // Vmr.
                Logger.Error(ex, "Failed to query Acano VMR {0} due to:", callId);
            }
            return vmr;
        }

        private CoSpace QueryCoSpace(string id)
        {
            var cospace = new CoSpace { Id = id };
            XPathNavigator resp;
            try
            {
                resp = Query("/coSpaces/" + id);
            }
            catch
            {
                 // Any failure of the coSpace query, whether a non-OK status or an unparsable
                 // body, becomes PsuedoCoSpaceIdException so QueryVmr can fall back to the unnamed
                 // call.
                 throw new PsuedoCoSpaceIdException(string.Format("No response found when querying coSpace with coSpaceID {0}", id));
            }

            var node = resp.GoTo("coSpace");
            cospace.Name = node.GetString("name");
            cospace.CallId = node.GetString("callId");
            return cospace;
        }

        private Participant QueryParticipant(string id)
        {
            return QueryParticipant(id, null);
        }

        public Participant QueryParticipant(string id, Participant part)
        {
            // Records whether part came from the caller; only then can a change signal be raised.
            var updateParticipant = true;

            if (part == null)
            {
                part = new Participant { Id = id };
                updateParticipant = false;
            }

            // Query a call leg
            try
            {
                var resp = Query("/callLegs/" + id);
                var node = resp.GoTo("/callLeg");

                var changed = false;


                

                // Basic info
                var vmrId = node.GetString("call");
                part.vmrId = vmrId;

                part.Name = node.GetString("name");
                part.Protocol = node.GetString("type");
                part.RemoteAddress = node.GetString("remoteParty");
                part.LocalAddress = node.GetString("localAddress");

                part.AcanoSubType = node.GetString("subType");
                part.AcanoLyncSubType = node.GetString("lyncSubType");
                part.AcanoLegDirection = node.GetString("direction");

                var statusNode = node.GoTo("status");
                part.AcanoCallGroupId = statusNode.GetString("groupId");

                // For Skype audio-video and application-sharing streams the local address is
                // appended, so RemoteAddress also carries the leg's local side. A null remoteParty
                // makes Contains throw; the outer catch logs it and returns part partly updated.
                if(part.RemoteAddress.Contains(SkypeAudioVideoStream) ||part.RemoteAddress.Contains(SkypePresentationStream))
                {
                    part.RemoteAddress += ":" + part.LocalAddress;
                }

                //Duration, prob not so useful any more
                node = node.GoTo("status");

                var dur = node.GetInt("durationSeconds");
                if (dur.HasValue)
                {
                    // StartTime is set only while it still holds a value over 1000 days old, such
                    // as default(DateTime), so later polls do not move it.
                    if ((DateTime.UtcNow - part.StartTime).TotalDays > 1000) //do not update if startTime is just default to UtcNow
                        part.StartTime = DateTime.UtcNow.AddSeconds(-dur.Value);
                }

                // Video and audio stats
                part.TxVideo = ParseChannel(node.GoTo("txVideo[@role='main']"), part.TxVideo, false, ref changed);
                part.TxAudio = ParseChannel(node.GoTo("txAudio"), part.TxAudio, true, ref changed);
                part.RxVideo = ParseChannel(node.GoTo("rxVideo[@role='main']"), part.RxVideo, false, ref changed);
                // Audio and main video are parsed for every leg, but presentation only for
                // non-lync legs; a lync leg's presentation channels keep their previous values.
                part.RxAudio = ParseChannel(node.GoTo("rxAudio"), part.RxAudio, true, ref changed);
                //lync does not give the presentation stream
                if (part.AcanoSubType != "lync")
                {
                    //presentation stream or none
                    part.TxPresentation = ParseChannel(node.GoTo("txVideo[@role='presentation']"), part.TxPresentation, false, ref changed);
                    part.RxPresentation = ParseChannel(node.GoTo("rxVideo[@role='presentation']"), part.RxPresentation, false, ref changed);
                }

                try
                {
                    if (part.TxVideo != null && part.TxVideo.Resolution != null)
                    {
                        //mediatoken changed to using txVideo
                        string tempResolution = part.TxVideo.Resolution;
                        // ParseChannel builds Resolution as width + "x" + height, so "1280x720"
                        // gives 1280 and 720. A value without 'x' or with non-numeric parts throws
                        // here, and the catch below leaves MediaTokenQty at its previous value.
                        int index = tempResolution.IndexOf('x');
                        int width = Int32.Parse(tempResolution.Substring(0, index));
                        int height = Int32.Parse(tempResolution.Substring(index + 1));
                        // Frame rate is snapped to 0, 30 or 60 before pricing: below 2 fps counts
                        // as 0, 25 fps as 30 and 50 fps as 60.
                        int frameRate = part.TxVideo.FrameRate < 2 ? 0 : part.TxVideo.FrameRate <= 30 ? 30 : 60;

                       part.MediaTokenQty = TokensFromResolution(width,height,frameRate);
                    }

                }
                catch (Exception)
                {
                    //sometime acano put N/A here.
                }

                // Only a participant passed in from an earlier poll can raise the signal. A
                // first-time query builds the object and never signals, even though its new
                // channels set changed.
                if (updateParticipant && changed && OnVmrChange != null)
                    OnVmrChange(vmrId);
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Failed to query Acano participant {0}", id);
            }
            return part;
        }


        /// <summary>
        /// Buckets the pixel rate width*height*frameRate into a token count. Each bound is
        /// exclusive, so a rate equal to a bound falls into the next tier. For example, 640x360 at
        /// 30 is 6,912,000 and gives 10; 1280x720 at 30 is 27,648,000 and gives 24; 1920x1080 at 30
        /// is 62,208,000 and gives 48. A frame rate of 0 gives a product of 0 and so 1 token.
        /// </summary>
        private int TokensFromResolution(int width, int height, int frameRate)
        {
            var product = width * height * frameRate;
            if (product < 2304000)
            {
                return 1;
            }

            if (product < 6912000)
            {
                return 3;
            }

            if (product < 9216000)
            {
                return 10;
            }

            if (product < 27648000)
            {
                return 12;
            }

            if (product < 62208000) //1080p30
            {
                return 24;
            }

            return 48; //1080p60
        }

        /// <summary>
        /// Parse rxTx Video into a Channel object. 
        /// </summary>
        /// <param name="node">XML node: rxTx Video</param>
        /// <param name="ch">existing of the stream(one-way)</param>
        /// <param name="audio">media type audio, true , false else</param>
        /// <param name="changed">if it has changed from the last value</param>
        /// <returns></returns>
        private Channel ParseChannel(XPathNavigator node, Channel ch, bool audio, ref bool changed)
        {
            var bitRate = node?.GetInt("bitRate");

            // A missing node or missing bitRate means the stream is absent now. It counts as a
            // change only if a channel existed before, and the channel is dropped by returning
            // null.
            if (bitRate == null)
            {
                if (ch != null)
                    changed = true;

                return null;
            }

            // A stream seen for the first time always counts as a change.
            if (ch == null)
            {
                ch = new Channel();
                changed = true;
            }
            var existingRate = ch.IsStatChanged;
            ch.BitRate = bitRate;
            if (ch.BitRate == null)
            {// sometimes anaco will give br, jt, lp as N/A
                changed = true;
                return null;
            }

            ch.Codec = node.GetString("codec");
            ch.Jitter = node.GetInt("jitter");
            // The API gives a percentage and the channel stores a fraction, so 2.5 becomes 0.025.
            ch.UpdatePacketLoss(node.GetDouble("packetLossPercentage") * .01);
            ch.Latency = node.GetInt("roundTripTime");

            if (!audio)
            {
                ch.FrameRate = node.GetDouble("frameRate");

                var width = node.GetString("width");
                ch.Resolution = width == null ? null : ch.Resolution = width + "x" + node.GetString("height");
            }

            if (ch.IsStatChanged)
                changed = true;

            return ch;
        }

        /// <summary>
        ///     Invoke a callback function to deal with paging.
        /// </summary>
        /// <param name="queryPath">Query path of the API</param>
        /// <param name="callBack">function to parse the API call</param>
        /// <returns></returns>
        public int PagedQuery(string queryPath, Func<XPathNavigator, int> callBack)
        {
            var nFetched = 0;
            var limit = PageSize;
            var nTries = 0;
            var done = false;

            while (!done)
            {
                // Pages of PageSize entries are requested by offset, which is the running count of
                // entries handled so far.
                var resp = Query(queryPath + "?limit=" + limit + "&offset=" + nFetched);
                var query = resp.GoTo("/*");
                // total comes from the root element's total attribute; if it is missing or not a
                // number, int.Parse throws out of the paged query.
                var total = int.Parse(query.GetString("@total"));

                // An empty result returns before the callback runs, so the proxy's result set
                // stays empty.
                if (total == 0)
                    return 0;

                // Deal with data in current blocks
                var fetchedInBlock = callBack.Invoke(resp);

                // Stopping on an empty page keeps the loop from requesting the same offset
                // forever; the returned count can then be lower than total.
                if (fetchedInBlock == 0)
                {
                    Logger.Error("Paged data fetch failed. Expecting {0} but only fetched {1}", total, nFetched);

                    break;
                }

                nFetched += fetchedInBlock;

                // Are we done with paging?
                done = nFetched >= total;

                nTries++;
                if (!done && nTries == 0)
                    limit = fetchedInBlock;
            }
            return nFetched;
        }


        /// <summary>
        ///     Query REST API and return resulted XML object
        /// </summary>
        /// <param name="queryPath"></param>
        /// <returns></returns>
        public XPathNavigator Query(string queryPath)
        {
            Logger.Trace("API call: {0}", queryPath);

            HttpStatusCode status;
            var url = _url + queryPath;


            var resp = _httpitf.Get(url, out status);
            // Any status other than 200 throws, with the URL and the response body in the message.
            if (status != HttpStatusCode.OK)
            {
                throw new Exception(string.Format("REST API call failed:  {0} returned #{1}\n{2}", url, status, resp));
            }

            return XPathUtil.Load(resp);
        }

        #region Nested types

        /// <summary>
        ///     Paged callLeg query function
        /// </summary>
        internal class CallLegsQueryProxy
        {
            private readonly HashSet<CallLeg> _result = new HashSet<CallLeg>();

            /// <summary>
            /// The whole paged query runs in the constructor, so Result is complete once
            /// construction returns.
            /// </summary>
            public CallLegsQueryProxy(AcanoAdapter parent)
            {
                parent.PagedQuery("/callLegs", OnCallLegsPagedQuery);
            }

            public HashSet<CallLeg> Result
            {
                get { return _result; }
            }

            private int OnCallLegsPagedQuery(XPathNavigator response)
            {
                var nodeIt = response.Select("/callLegs/callLeg");
                var nReturned = 0;

                while (nodeIt.MoveNext())
                {
                    var node = nodeIt.Current;
                    var parsed = new CallLeg();

                    parsed.Id = node.GetString("@id");
                    parsed.CallId = node.GetString("call");
                    parsed.RemoteParty = node.GetString("remoteParty");

                    // Counted before validation so rejected entries still advance the paging
                    // offset; otherwise the next page would start too early and return rows again.
                    nReturned++;

                    if (string.IsNullOrEmpty(parsed.Id) ||
                        string.IsNullOrEmpty(parsed.CallId))
                    {
                        Logger.Error("Empty callLeg ID or call ID in response: {0}", node.OuterXml);
                    }
                    else
                    {
                        Result.Add(parsed);
                    }
                }

                return nReturned;
            }
        }

        /// <summary>
        ///     Paged call query function
        /// </summary>
        internal class CallsQueryProxy
        {
            private readonly HashSet<CallRecord> _result = new HashSet<CallRecord>();

            /// <summary>
            /// The whole paged query runs in the constructor, so Result is complete once
            /// construction returns.
            /// </summary>
            public CallsQueryProxy(AcanoAdapter parent)
            {
                parent.PagedQuery("/calls", OnCallsPagedQuery);
            }

            public HashSet<CallRecord> Result
            {
                get { return _result; }
            }

            private int OnCallsPagedQuery(XPathNavigator response)
            {
                var nodeIt = response.Select("/calls/call");
                var nReturned = 0;

                while (nodeIt.MoveNext())
                {
                    var node = nodeIt.Current;
                    var parsed = new CallRecord();

                    parsed.Id = node.GetString("@id");

                    var tmpname = node.GetString("name");
                    parsed.Name = string.IsNullOrEmpty(tmpname) ? UnnamedCall : tmpname;

                    var coSpaceId = node.GetString("coSpace");
                    if (!string.IsNullOrEmpty(coSpaceId))
                    {
                        parsed.CoSpaceId = coSpaceId;
                    }

                    parsed.CallCorrelatorId = node.GetString("callCorrelator");

                    // Counted before validation, for the same paging-offset reason as in the
                    // call-leg proxy.
                    nReturned++;

                    if (string.IsNullOrEmpty(parsed.Id))
                    {
                        Logger.Error("Empty call ID of meeting in response: {0}", node.OuterXml);
                    }
                    else
                    {
                        Result.Add(parsed);
                    }
                }

                return nReturned;
            }
        }

        public class PsuedoCoSpaceIdException : Exception
        {
            public PsuedoCoSpaceIdException(){}
            public PsuedoCoSpaceIdException(string message): base(message){}
            public PsuedoCoSpaceIdException(string message, Exception inner) : base(message, inner){}
        }
        #endregion
    }

    internal class Call
    {
        public string CoSpaceId;
        public int Duration;

        public int NCallLegs;
        public int MaxCallLegs;
        public int NParticipants;

        public XPathNavigator Source;
    }

    internal class CoSpace
    {
        public string Id;
        public string Name;
        public bool AutoGenerated;
        public string Uri;
        public string CallId;
        public string Uri2;
    }

    /// <summary>
    ///     Acano CallLeg:
    ///     Multiple call legs may be associated with Call. ¡°Call Leg¡± represents an external device or application connecting
    ///     to the offered application service, such as an Acano X-series video conference, Lync client,
    ///     Telepresence Server API video conference, or Skype for Business application. Each single call
    ///     connection contains a unique call leg, each multipoint conference call contains a unique call leg,
    ///     each Lync endpoint connected to a multipoint conference call contains a unique call leg, etc.
    /// </summary>
    internal class CallLeg
    {
        public string Id;
        public string CallId;
        public string RemoteParty;

        /// <summary>
        /// Equality and hash use Id only, so the result HashSet keeps one entry per ID. Id must be
        /// non-null, which the paging proxy checks before Add.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is CallLeg) && Id.Equals(((CallLeg) obj).Id);
        }
    }

    /// <summary>
    ///     Acano call
    ///     Represents a conference being maintained by Acano¡¯s Call Bridge at this time. Persistent
    ///     calls are removed from this list when they have no active call legs (non- persistent
    ///     calls are removed once the last call legs disconnects). E.g. Callid - represents the interconnecting equipment on
    ///     Cisco side and Sellano called the Vmr.
    /// </summary>
    internal class CallRecord
    {
        public string Id;
        public string Name;
        public string CoSpaceId;
        public string CallCorrelatorId;

        /// <summary>
        /// Equality and hash use Id only, so the result HashSet keeps one entry per call ID. Id
        /// must be non-null, which the paging proxy checks before Add.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is CallRecord) && Id.Equals(((CallRecord) obj).Id);
        }
    }
}

/*
 * Base for real-time collectors that query an MCU through its XML-RPC remote management API. Each
 * Get method asks the McuStatusCollector's remote for raw responses and loads each one into an
 * XPathNavigator. The Select methods then pick the array entries of a named struct member, and the
 * GetApi helpers read single fields through CodianRemote. CalculatePortUsageFromParticipantData
 * uses these to turn participant listings into audio and video port counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Sellano.CodianRemoteManagement;
using Sellano.Common;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.RealTime
{
    public abstract class CodianRealTimeCollector : RealTimeCollector
    {
        protected readonly McuStatusCollector Collector;

        protected CodianRealTimeCollector(ViSystem system) : base(system)
        {
            DeltaTolerances["RestartTime"] = 2;
            Collector = new McuStatusCollector(system);
        }

        protected List<XPathNavigator> GetActiveConferences()
        {
            return Collector.Remote.ConferenceEnumerateRaw().Select(XPathUtil.Load).ToList();
        }

        protected List<XPathNavigator> GetFlexActiveConferences()
        {
            return Collector.Remote.FlexConferenceEnumerateRaw().Select(XPathUtil.Load).ToList();
        }

        protected List<XPathNavigator> GetActiveParticipants()
        {
            // Passes "connected" to the enumeration, while the flex participant call takes no
            // argument.
            return Collector.Remote.ParticipantEnumerateRaw("connected").Select(XPathUtil.Load).ToList();
        }

        protected List<XPathNavigator> GetFlexActiveParticipants()
        {
            return Collector.Remote.FlexParticipantEnumerateRaw().Select(XPathUtil.Load).ToList();
        }

        protected List<XPathNavigator> GetConferenceStatuses(string confGuid)
        {
            return Collector.Remote.ConferenceStatusRaw(confGuid).Select(XPathUtil.Load).ToList();
        }

        protected static XPathNodeIterator SelectConferences(XPathNavigator confsNav)
        {
            return SelectEntries(confsNav, "conferences");
        }

        protected static XPathNodeIterator SelectParticipants(XPathNavigator partsNav)
        {
            return SelectEntries(partsNav, "participants");
        }

        protected static XPathNodeIterator SelectParticipantList(XPathNavigator partsNav)
        {
            return SelectEntries(partsNav, "participantList");
        }

        protected static XPathNodeIterator SelectEntries(XPathNavigator nav, string groupName)
        {
            // Inside the top-level struct of the methodResponse, finds the member whose name
            // equals groupName and returns each value in its array. For example, "participants"
            // yields one node per participant.
            var xpath = string.Format("methodResponse/params/param/value/struct/member/name[text() = '{0}']/../value/array/data/value", groupName);
            return nav.Select(xpath);
        }

        protected static object GetApiResponseValue(XPathNavigator responseNav, string path, Type t)
        {
            return CodianRemote.GetApiResponseValue(responseNav, path, t);
        }

        protected static object GetApiConferenceValue(XPathNavigator confNav, string path, Type t)
        {
            return CodianRemote.GetApiConferenceValue(confNav, path, t);
        }

        protected static object GetApiParticipantValue(XPathNavigator partNav, string path, Type t)
        {
            return CodianRemote.GetApiParticipantValue(partNav, path, t);
        }

        protected void CalculatePortUsageFromParticipantData(IEnumerable<XPathNavigator> partsNavs, bool countContentPortsAsVideoPorts, IDictionary<string, object> outData)
        {
            var uniqueContentConferences = new HashSet<string>();

            var usedVideoPorts = 0;
            var usedAudioPorts = 0;

            foreach (var partsNav in partsNavs)
            {
                foreach (XPathNavigator partNav in SelectParticipants(partsNav))
                {
                    // A codec missing from the response counts as "none", so a participant with no
                    // codec fields in either direction counts toward neither total.
                    var videoRxCodec = (string) CodianRemote.GetApiParticipantValue(partNav, "videoRxCodec", typeof(string)) ?? "none";
                    var videoTxCodec = (string) CodianRemote.GetApiParticipantValue(partNav, "videoTxCodec", typeof(string)) ?? "none";
                    var anyVideoIn = !"none".Equals(videoRxCodec) || !"none".Equals(videoTxCodec);
                    var audioRxCodec = (string) CodianRemote.GetApiParticipantValue(partNav, "audioRxCodec", typeof(string)) ?? "none";
                    var audioTxCodec = (string) CodianRemote.GetApiParticipantValue(partNav, "audioTxCodec", typeof(string)) ?? "none";
                    var anyAudioIn = !"none".Equals(audioRxCodec) || !"none".Equals(audioTxCodec);

                    // Video takes precedence: a participant with video in either direction is a
                    // video port even if audio also flows. Only audio without video counts as
                    // audio-only.
                    if (!anyVideoIn && anyAudioIn)
                    {
                        usedAudioPorts++;
                    }
                    else if (anyVideoIn)
                    {
                        var confName = (string) CodianRemote.GetApiParticipantValue(partNav, "conferenceName", typeof(string));
                        // Names go into a set, so several video participants in one conference add
                        // at most one content port.
                        if (!string.IsNullOrEmpty(confName)) { uniqueContentConferences.Add(confName); }
                        usedVideoPorts++;
                    }
                }
            }

            if (countContentPortsAsVideoPorts)
            {
                // Example: video participants in conferences A, A and B plus one audio-only
                // participant give 3 video ports, which becomes 5 with content counted, and 1
                // audio port.
                usedVideoPorts += uniqueContentConferences.Count;
            }

            // These two keys are overwritten; other entries in outData are left alone.
            outData["AudioOnlyPortNow"] = usedAudioPorts;
            outData["VideoPortNow"] = usedVideoPorts;
        }
    }
}

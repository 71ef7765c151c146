/*
 * Tests CodianRemote's XML-RPC client against a local TestHttpServer whose handler builds each
 * methodResponse from the incoming request. The static helpers assemble response XML (structs,
 * members, arrays and faults) and read the sent requests back. This lets a test answer differently
 * for each page, index or cookie, then assert the method name and the typed members that went out.
 * The tests cover plain queries, fault handling, index-, ID- and cookie-based paging, participant
 * parsing, and the create and add calls.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using Sellano.CodianRemoteManagement;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Libraries
{
    /// <summary>
    /// CodianRemote against an XML-RPC listener on 127.0.0.1.
    /// </summary>
    public class CodianRemoteTests
    {
        /// <summary>
        /// Wraps the given member XML in a successful methodResponse whose single param is a
        /// struct.
        /// </summary>
        private static TestHttpServer.Response Rpc(string members) => new TestHttpServer.Response
        {
            Body = "<?xml version=\"1.0\"?><methodResponse><params><param><value><struct>" + members +
                   "</struct></value></param></params></methodResponse>"
        };

        /// <summary>
        /// Builds an XML-RPC fault whose struct has an int faultCode and a string faultString, as
        /// the fault tests need.
        /// </summary>
        private static TestHttpServer.Response Fault(int code, string text) => new TestHttpServer.Response
        {
            Body = "<?xml version=\"1.0\"?><methodResponse><fault><value><struct>" + M("faultCode", "int", code) +
                   M("faultString", "string", text) + "</struct></value></fault></methodResponse>"
        };

        /// <summary>
        /// Builds one struct member with an explicit XML-RPC type. The value is written in its
        /// default string form, so a call with int and 40 gives an int element whose text is 40.
        /// </summary>
        private static string M(string name, string type, object value) =>
            $"<member><name>{name}</name><value><{type}>{value}</{type}></value></member>";

        /// <summary>
        /// Builds a struct value for use inside an array, with its members concatenated in the
        /// given order.
        /// </summary>
        private static string Struct(params string[] members) =>
            "<value><struct>" + string.Concat(members) + "</struct></value>";

        /// <summary>
        /// Builds a named member whose value is an array; each value string becomes one entry of
        /// the array data.
        /// </summary>
        private static string Array(string name, params string[] values) =>
            $"<member><name>{name}</name><value><array><data>{string.Concat(values)}</data></array></value></member>";

        private static XPathNavigator Nav(TestHttpServer.Request r) => XPathUtil.Load(r.Body);

        /// <summary>The value element text and its XML-RPC type of a request member, e.g. "int:7".</summary>
        private static string Param(TestHttpServer.Request r, string name)
        {
            // The path takes only the first child element of the matching member's value. Param
            // returns null when the request has no member of that name, and the tests use this to
            // tell a first request from a follow-up.
            var node = Nav(r).SelectSingleNode($"/methodCall/params/param/value/struct/member[name='{name}']/value/*");
            return node == null ? null : node.LocalName + ":" + node.Value;
        }

        private static string Method(TestHttpServer.Request r) => Nav(r).GetString("/methodCall/methodName");

        [Fact]
        public void Query_SendsMethodAndAuthentication_ReturnsResponse()
        {
            using (var server = new TestHttpServer(r => Rpc(M("platform", "string", "MCU 4510") + M("portCount", "int", 40))))
            {
                var remote = new CodianRemote(server.Url + "/", "admin", "s3cret");

                // SystemInfo returns the raw response XML. GetApiResponseValue then converts each
                // field to the requested type, so portCount comes back as the number 40, not as
                // text.
                var nav = XPathUtil.Load(remote.SystemInfo());

                Assert.Equal("MCU 4510", CodianRemote.GetApiResponseValue(nav, "platform", typeof(string)));
                Assert.Equal(40, CodianRemote.GetApiResponseValue(nav, "portCount", typeof(int)));
                var request = server.Requests.Single();
                // A base URL with a trailing slash still posts to /RPC2 with a single slash.
                Assert.Equal("/RPC2", request.Path);
                Assert.Equal("system.info", Method(request));
                Assert.Equal("string:admin", Param(request, "authenticationUser"));
                Assert.Equal("string:s3cret", Param(request, "authenticationPassword"));
            }
        }

        [Fact]
        public void Query_FaultResponse_ThrowsFaultString()
        {
            using (var server = new TestHttpServer(r => Fault(34, "Authorization failed")))
            {
                var remote = new CodianRemote(server.Url, "admin", "wrong");

                // A fault makes DeviceQuery throw a plain Exception whose message is exactly the
                // faultString, without the code.
                var e = Assert.Throws<Exception>(() => remote.DeviceQuery());

                Assert.Equal("Authorization failed", e.Message);
            }
        }

        [Fact]
        public void CdrLogEnumerate_SendsIndexAndReturnsNextIndex()
        {
            // The first request has no index member and gets nextIndex 10 with events remaining.
            // Any later request gets nextIndex 12 with none remaining.
            using (var server = new TestHttpServer(r =>
                Rpc(M("nextIndex", "int", Param(r, "index") == null ? 10 : 12) +
                    M("eventsRemaining", "boolean", Param(r, "index") == null ? 1 : 0) +
                    Array("events", Struct(M("type", "string", "conferenceStarted"))))))
            {
                var remote = new CodianRemote(server.Url, "admin", "pw");
                // Starting from -1 makes the client send no index member, as the assertion on the
                // first request confirms.
                int index = -1;

                // Trace: -1 produces a request without an index, and the answer sets index to 10
                // and remaining to true.
                remote.CdrLogEnumerate(ref index, out var remaining, out var success);
                Assert.True(success && remaining);
                Assert.Equal(10, index);

                // The second call sends int 10, then moves index to 12 with remaining false. Its
                // return value is the response XML containing the events.
                var xml = remote.CdrLogEnumerate(ref index, out remaining, out success);
                Assert.True(success);
                Assert.False(remaining);
                Assert.Equal(12, index);
                Assert.Contains("conferenceStarted", xml);
                Assert.Equal("cdrlog.enumerate", Method(server.Requests[1]));
                Assert.Null(Param(server.Requests[0], "index"));
                Assert.Equal("int:10", Param(server.Requests[1], "index"));
            }
        }

        [Fact]
        public void ConferenceEnumerate_PagesAndParsesConferences()
        {
            // The first page carries enumerateID 7 as a string and two conferences. A request that
            // sends the ID back gets a last page with no enumerateID, which ends the paging.
            using (var server = new TestHttpServer(r => Param(r, "enumerateID") == null
                ? Rpc(M("enumerateID", "string", 7) + Array("conferences",
                    Struct(M("conferenceName", "string", "Board"), M("numericId", "string", "8001")),
                    Struct(M("conferenceName", "string", "Sales"), M("numericId", "string", "8002"))))
                : Rpc(Array("conferences", Struct(M("conferenceName", "string", "Support"))))))
            {
                var remote = new CodianRemote(server.Url, "admin", "pw");

                // ToList forces every page to be fetched. The conferences of both pages come back
                // in page order: two from the first page, one from the second.
                var conferences = remote.ConferenceEnumerate(Conference.FilterActive).ToList();

                Assert.Equal(new[] { "Board", "Sales", "Support" }, conferences.Select(c => c.Name));
                Assert.Equal("8002", conferences[1].NumericId);
                // There are exactly two requests, because the second answer has no enumerateID to
                // follow.
                Assert.Equal(2, server.Requests.Count);
                Assert.Equal("string:active", Param(server.Requests[0], "enumerateFilter"));
                Assert.Equal("string:7", Param(server.Requests[1], "enumerateID"));
            }
        }

        [Fact]
        public void ConferenceEnumerate_CtpsPagesOnIntEnumerateId()
        {
            using (var server = new TestHttpServer(r => Param(r, "enumerateID") == null
                ? Rpc(M("enumerateID", "int", 7) + Array("conferences", Struct(M("conferenceName", "string", "Board"))))
                : Rpc(Array("conferences", Struct(M("conferenceName", "string", "Support"))))))
            {
                // With IsCtps set, the same paging runs on an int enumerateID, and the follow-up
                // request sends it back as an int rather than a string.
                var remote = new CodianRemote(server.Url, "admin", "pw") { IsCtps = true };

                var conferences = remote.ConferenceEnumerate(Conference.FilterActive).ToList();

                Assert.Equal(new[] { "Board", "Support" }, conferences.Select(c => c.Name));
                Assert.Equal("int:7", Param(server.Requests[1], "enumerateID"));
            }
        }

        [Fact]
        public void ParticipantEnumerate_ParsesParticipants()
        {
            // One participant struct with every field the assertions read. connectTime uses the
            // XML-RPC dateTime.iso8601 type.
            using (var server = new TestHttpServer(r => Rpc(Array("participants", Struct(
                M("conferenceName", "string", "Board"), M("participantName", "string", "p1"),
                M("participantProtocol", "string", "sip"), M("callState", "string", "connected"),
                M("callDirection", "string", "outgoing"), M("address", "string", "room@example.org"),
                M("videoTxCodec", "string", "h264"), M("connectTime", "dateTime.iso8601", "20240102T03:04:05"))))))
            {
                var remote = new CodianRemote(server.Url, "admin", "pw");

                var p = remote.ParticipantEnumerate("all").Single();

                // ConnectTime is kept as the raw text of the dateTime value, not parsed into a
                // date.
                Assert.Equal(new[] { "Board", "p1", "sip", "room@example.org", "20240102T03:04:05" },
                             new[] { p.ConferenceName, p.Name, p.Protocol, p.Address, p.ConnectTime });
                // The flags match the connected call state, the outgoing direction and the video
                // transmit codec sent above.
                Assert.True(p.IsConnected && p.IsOutgoing && !p.IsAudioOnly);
                Assert.Equal("participant.enumerate", Method(server.Requests[0]));
            }
        }

        [Fact]
        public void FlexConferenceEnumerateRaw_FollowsCookieWhileMoreAvailable()
        {
            // The first request has no cookie and gets cookie c1 with moreAvailable 1. A request
            // that sends a cookie gets moreAvailable 0, which ends the enumeration.
            using (var server = new TestHttpServer(r => Param(r, "cookie") == null
                ? Rpc(M("cookie", "string", "c1") + M("moreAvailable", "boolean", 1))
                : Rpc(M("moreAvailable", "boolean", 0))))
            {
                var remote = new CodianRemote(server.Url, "admin", "pw");

                // Each page's raw response is yielded, so two answers give two pages, and the
                // second request carries the first page's cookie.
                var pages = remote.FlexConferenceEnumerateRaw().ToList();

                Assert.Equal(2, pages.Count);
                Assert.Equal("flex.conference.enumerate", Method(server.Requests[1]));
                Assert.Equal("string:c1", Param(server.Requests[1], "cookie"));
            }
        }

        [Fact]
        public void ConferenceCreate_SendsConferenceMembers()
        {
            using (var server = new TestHttpServer(r => Rpc(M("status", "string", "operation successful"))))
            {
                var remote = new CodianRemote(server.Url, "admin", "pw");

                // A response whose status reports success makes ConferenceCreate return 0.
                Assert.Equal(0, remote.ConferenceCreate("Board", true, "8001"));

                var request = server.Requests.Single();
                Assert.Equal("conference.create", Method(request));
                Assert.Equal("string:Board", Param(request, "conferenceName"));
                Assert.Equal("string:8001", Param(request, "numericId"));
                Assert.Equal("boolean:1", Param(request, "private"));
                Assert.Equal("boolean:1", Param(request, "h239Enabled"));
                // maximumVideoPorts is left out of the call entirely rather than sent with a
                // default value.
                Assert.Null(Param(request, "maximumVideoPorts"));
            }
        }

        [Fact]
        public void ParticipantAdd_Fault_ReturnsFaultCodeAndMessage()
        {
            using (var server = new TestHttpServer(r => Fault(4, "no such conference")))
            {
                var remote = new CodianRemote(server.Url, "admin", "pw");

                // Unlike DeviceQuery, this call does not throw on a fault. It returns the fault
                // code 4 and keeps the fault text in LastFaultString.
                Assert.Equal(4, remote.ParticipantAdd("Gone", "p1", null, "by_address", "room2@example.org"));

                Assert.Equal("no such conference", remote.LastFaultString);
                var request = server.Requests.Single();
                Assert.Equal("participant.add", Method(request));
                // The protocol argument is null, and the request carries h323 as
                // participantProtocol.
                Assert.Equal("string:h323", Param(request, "participantProtocol"));
                Assert.Equal("string:room2@example.org", Param(request, "address"));
            }
        }
    }
}

/*
 * Wraps a conference unit's HTTP XML transaction interface. Each public method fills an XML
 * request template, sends it through SubmitApiCall, and checks the reply's RETURN_STATUS with
 * CheckResponse before it returns an ID or the raw XML. SubmitApiCall runs every call under one
 * static lock. It logs in when no session fragment is held yet, probes the session with a
 * GET_STATE request, logs in again if that probe is rejected, and then splices the session
 * fragment into the template. Login stores the tokens the device returns and builds that fragment.
 * SubmitXml is the single place that posts to the endpoint and trace-logs the traffic.
 */
using System;
using System.Security;
using System.Text;
using System.Xml.XPath;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector {
    /// <summary>
    /// An adapter for the Polycom RMX HTTP XML remote control API
    /// </summary>
    public class RmxAdapter {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Being static, this lock serializes API calls across every adapter instance in the
        /// process, not just within one adapter.
        /// </summary>
        private static readonly object ApiCallLock = new object();

        /// <summary>
        /// Appended to the trimmed base URL to form the one endpoint that every request in this
        /// class is posted to.
        /// </summary>
        private const string ApiPath = "/XTransactionSubmit.asp";
        private readonly string _apiUrl;
        private readonly string _username;
        private readonly string _password;

        private readonly HttpInterface _httpInterface;

        /// <summary>
        /// Both tokens come from the most recent successful login and are only read again when
        /// Login rebuilds _commonParam.
        /// </summary>
        private string _mcuToken;
        private string _userToken;
        /// <summary>
        /// Null until the first login; SubmitApiCall treats null or empty as the signal to log in
        /// before doing anything else.
        /// </summary>
        private string _commonParam;

        /// <summary>
        /// Create a new adapter for RMX HTTP interface to a given address, username and password.
        /// </summary>
        /// <param name="url">URL base of the RMX interface</param>
        /// <param name="user">Administrators username</param>
        /// <param name="pass">Administrators password</param>
        public RmxAdapter(string url, string user, string pass) {
            // Trailing slashes are trimmed so a base given with or without a final "/" yields the
            // same single-slash endpoint; a null URL leaves just the path.
            _apiUrl = (url != null ? url.TrimEnd('/') : "") + ApiPath;
            _httpInterface = new HttpInterface();
            _username = user;
            _password = pass;
        }

        private void Login() {
            /* First lets login.
            Before the MCU Token and MCU User Token TRANS_COMMON_PARAMS are obtained, these fields of the COMMON parameter must be used in the Get message:
            MCU_Token=-1
            MCU_User_Token=-1
            If you do not present these parameters, the Get Message will not be processed.*/
            string loginMessage =
                $@"<TRANS_MCU>
 <TRANS_COMMON_PARAMS>
  <MCU_TOKEN>-1</MCU_TOKEN>
  <MCU_USER_TOKEN>-1</MCU_USER_TOKEN>
 </TRANS_COMMON_PARAMS>
 <ACTION>
  <LOGIN>
   <USER_NAME>{_username}</USER_NAME>
   <PASSWORD>{_password}</PASSWORD>
  </LOGIN>
 </ACTION>
</TRANS_MCU>";
            // The login request is posted directly rather than through SubmitApiCall, because that
            // method would try to log in first.
            string response = SubmitXml(loginMessage);
            // Status IDs 0 and 7000 are both accepted here; any other ID makes CheckResponse throw
            // RmxException, which leaves the stored tokens and fragment unchanged.
            var document = CheckResponse(response, "0,7000");
            // We don't really care about the version string (i.e. Gateway version)
            _mcuToken = document.GetString("//MCU_TOKEN") ?? _mcuToken;
            // If the reply lacks a token element, the previously held token is kept instead of
            // being overwritten with null; on a first login that previous value is still null.
            _userToken = document.GetString("//MCU_USER_TOKEN") ?? _userToken;
            // The fragment is placed directly after each request's opening root tag, so every
            // later request carries the tokens from this login.
            _commonParam =
                $@"  <TRANS_COMMON_PARAMS>
    <MCU_TOKEN>{_mcuToken}</MCU_TOKEN>
    <MCU_USER_TOKEN>{_userToken}</MCU_USER_TOKEN>
  </TRANS_COMMON_PARAMS>";
        }

        /// <summary>
        /// Used only as a session probe: CheckResponse throws RmxException on any status other than
        /// 0 or 7000, and SubmitApiCall ignores the returned reply.
        /// </summary>
        private string GetState() {
            string stateRequest =
                $@"<TRANS_MCU>{_commonParam}
  <ACTION>
    <GET_STATE/>
  </ACTION>
</TRANS_MCU>";
            string response = SubmitXml(stateRequest);
            CheckResponse(response, "0,7000");
            return response;
        }

        /// <summary>
        /// Extract XML from API response
        /// </summary>
        /// <param name="validStatus">Comma-seperate set of valid status codes (match on any is success)</param>
        private static XPathNavigator CheckResponse(string response, string validStatus) {
            // A null list is rejected up front because the comma-wrapping test below would
            // otherwise match against ",,".
            if (validStatus == null) throw new ArgumentNullException(nameof(validStatus));
            var document = XPathUtil.Load(response);
            var status = XPathUtil.GoTo(document, "//RETURN_STATUS");
            var id = XPathUtil.GetString(status, "ID");
            // Both the list and the ID are wrapped in commas so that only whole entries match.
            // With "0,1", ID "1" is found in ",0,1," as ",1,", but ID "10" is not, because ",10,"
            // does not occur.
            if (!("," + validStatus + ",").Contains("," + id + ",")) {
                // The exception message takes the form "ID: DESCRIPTION", built from the reply's
                // RETURN_STATUS element.
                throw new RmxException(string.Format("{0}: {1}", id, XPathUtil.GetString(status, "DESCRIPTION")));
            }
            return document;
        }

        /// <summary>
        /// Handle authentication and token expiry to the device automatically.
        /// </summary>
        private string SubmitApiCall(string xml) {
            // The lock spans the probe, any re-login and the real request, so another thread
            // cannot replace the session fragment between the check and its use. Each API call
            // therefore costs one extra GET_STATE round trip.
            lock (ApiCallLock) {
                if (string.IsNullOrEmpty(_commonParam)) Login();
                try {
                    // The probe can only trigger a re-login through RmxException. Other exceptions
                    // raised while posting, such as transport or parse errors, leave this method
                    // without sending the request.
                    GetState();
                }
                catch (RmxException) {
                    // If this second login is also rejected, its RmxException propagates to the
                    // caller and the request is not sent.
                    Login();
                }
                // The first {0} in the payload is replaced with the common parameters. Other
                // braces and values substituted earlier are left as they are.
                int at = xml.IndexOf("{0}", StringComparison.Ordinal);
                // Adding 3 skips the three characters of the "{0}" marker. For example,
                // VmrDestroy's payload becomes "<TRANS_CONF_2>", then the fragment, then the rest
                // of the template.
                return SubmitXml(xml.Substring(0, at) + _commonParam + xml.Substring(at + 3));
            }
        }

        /// <summary>
        /// Call the API with a prepared API-format XML payload
        /// </summary>
        private string SubmitXml(string xml) {
            // Every occurrence of the password text is masked in the logged copy only; the request
            // actually posted is unchanged. An empty or null password skips the masking, because
            // string.Replace throws on an empty or null search value.
            Logger.Trace("Request: {0}", string.IsNullOrEmpty(_password) ? xml : xml.Replace(_password, "********"));
            var reply = _httpInterface.Post(_apiUrl, xml);
            Logger.Trace("Response: {0}", reply);
            return reply;
        }

        /// <summary>
        /// Produces the lower-case xsd:boolean forms, whereas bool.ToString() would give "True" or
        /// "False".
        /// </summary>
        private static string XsdBooleanString(bool value) {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Create a new VMR
        /// </summary>
        /// <param name="name">Name for the conference</param>
        /// <param name="extension"></param>
        /// <param name="confProfileId"></param>
        /// <param name="vmrId"></param>
        public void VmrCreate(string name, string extension, string confProfileId, out string vmrId) {
            const string ackRequest = @"<TRANS_RES_1>{0}
  <ACTION>
    <START>
      <RESERVATION>
        <NAME>{1}</NAME>
        <NUMERIC_ID>{2}</NUMERIC_ID>
        <AD_HOC_PROFILE_ID>{3}</AD_HOC_PROFILE_ID>
        <PERMANENT>true</PERMANENT>
      </RESERVATION>
    </START>
  </ACTION>
</TRANS_RES_1>";
            // "{0}" is passed back in as argument 0 so that the marker survives formatting and
            // SubmitApiCall can splice in the session fragment. Only the name is XML-escaped;
            // extension and profile ID are inserted as given.
            string request = string.Format(ackRequest, "{0}", SecurityElement.Escape(name), extension, confProfileId);
            var response = SubmitApiCall(request);
            // Only status 0 counts as success here. The new reservation's ID is read from
            // //RESERVATION/ID.
            var resultXml = CheckResponse(response, "0");
            vmrId = resultXml.GetString("//RESERVATION/ID");
            Logger.Debug("Created conference '{0}', and returned ID#{1}", name, vmrId);
        }

        public void VmrDestroy(string vmrId) {
            const string ackRequest = @"<TRANS_CONF_2>{0}
  <ACTION>
    <TERMINATE_CONF><ID>{1}</ID></TERMINATE_CONF>
  </ACTION>
</TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId);
            var response = SubmitApiCall(request);
            // Status IDs 0 and 1 are both accepted as success for this call.
            CheckResponse(response, "0,1");
        }

        public void VmrMessage(string vmrId, string message) {
            // A null, empty or whitespace-only message gives msgOn false, so the request sends
            // ON=false and the overlay is switched off.
            var msgOn = message != null && !string.IsNullOrEmpty(message.Trim());
            const string ackRequest =
                @"<TRANS_CONF_2>{0}<ACTION>
  <SET_MESSAGE_OVERLAY>
    <ID>{1}</ID>
    <MESSAGE_OVERLAY>
      <ON>{2}</ON>
      <MESSAGE_TEXT>{3}</MESSAGE_TEXT>
      <!--NUM_OF_REPETITIONS></NUM_OF_REPETITIONS-->
    </MESSAGE_OVERLAY>
  </SET_MESSAGE_OVERLAY>
</ACTION>
</TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId, XsdBooleanString(msgOn), SecurityElement.Escape(message));
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        public void ParticipantAdd(string vmrId, string name, string address, out string partId) {
            const string ackRequest =
                @"<TRANS_CONF_1>{0}<ACTION>
  <ADD_PARTY>
    <ID>{1}</ID>
    <PARTY>
      <NAME>{2}</NAME><ID>0</ID>
      <INTERFACE>sip</INTERFACE>
      <CONNECTION>dial_out</CONNECTION>
      <ALIAS>
        <NAME>{3}</NAME>
      </ALIAS>
      <SIP_ADDRESS>{3}</SIP_ADDRESS>
      <SIP_ADDRESS_TYPE>uri_type</SIP_ADDRESS_TYPE>
    </PARTY>
  </ADD_PARTY>
</ACTION></TRANS_CONF_1>";
            // Placeholder {3} appears twice in the template, so the escaped address fills both
            // ALIAS/NAME and SIP_ADDRESS.
            string request = string.Format(ackRequest, "{0}", vmrId, SecurityElement.Escape(name), SecurityElement.Escape(address));
            var response = SubmitApiCall(request);
            var doc = CheckResponse(response, "0,1");
            // The new participant's ID is read from //ADD_PARTY/ID in the checked reply.
            partId = doc.GetString("//ADD_PARTY/ID");
        }

        public void ParticipantRemove(string vmrId, string partId) {
            const string ackRequest = @"<TRANS_CONF_2>{0}<ACTION>
<DELETE_PARTY><ID>{1}</ID><PARTY_ID>{2}</PARTY_ID></DELETE_PARTY>
</ACTION></TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId, partId);
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        public void ParticipantMove(string vmrId, string partId, string tgtVmrId) {
            const string ackRequest = @"<TRANS_CONF_2>{0}<ACTION>
  <MOVE_PARTY>
    <ID>{1}</ID>
    <PARTY_ID>{2}</PARTY_ID>
    <TARGET_ID>{3}</TARGET_ID>
  </MOVE_PARTY>
</ACTION></TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId, partId, tgtVmrId);
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        /// <summary>
        /// Set audio mute for participant
        /// </summary>
        public void SetAudioMute(string vmrId, string partId, bool mute) {
            // The template uses {3} for the mute value and {2} for the party ID; string.Format
            // maps by index, so their order in the text does not matter.
            const string ackRequest = @"<TRANS_CONF_2>{0}<ACTION>
<SET_AUDIO_VIDEO_MUTE>
  <ID>{1}</ID><AUDIO_MUTE>{3}</AUDIO_MUTE><PARTY_ID>{2}</PARTY_ID>
</SET_AUDIO_VIDEO_MUTE>
</ACTION></TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId, partId, XsdBooleanString(mute));
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        /// <summary>
        /// Set video mute for participant
        /// </summary>
        public void SetVideoMute(string vmrId, string partId, bool mute) {
            const string ackRequest = @"<TRANS_CONF_2>{0}<ACTION>
<SET_AUDIO_VIDEO_MUTE>
  <ID>{1}</ID><VIDEO_MUTE>{3}</VIDEO_MUTE><PARTY_ID>{2}</PARTY_ID>
</SET_AUDIO_VIDEO_MUTE>
</ACTION></TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId, partId, XsdBooleanString(mute));
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        public void SetAudioVideoMute(string vmrId, string partId, bool mute) {
            const string ackRequest =
@"<TRANS_CONF_2>{0}<ACTION>
<SET_AUDIO_VIDEO_MUTE>
  <ID>{1}</ID><AUDIO_MUTE>{3}</AUDIO_MUTE><VIDEO_MUTE>{3}</VIDEO_MUTE><PARTY_ID>{2}</PARTY_ID>
</SET_AUDIO_VIDEO_MUTE>
</ACTION></TRANS_CONF_2>";
            // The same {3} fills both AUDIO_MUTE and VIDEO_MUTE, so one request sets audio and
            // video to the same state.
            string request = string.Format(ackRequest, "{0}", vmrId, partId, XsdBooleanString(mute));
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        /// <summary>
        /// Set audio incomming mute for participant
        /// </summary>
        public void SetAudioBlock(string vmrId, string partId, bool block) {
            const string ackRequest = @"<TRANS_CONF_2>{0}<ACTION>
<SET_AUDIO_BLOCK>
  <ID>{1}</ID><AUDIO_BLOCK>{3}</AUDIO_BLOCK><PARTY_ID>{2}</PARTY_ID>
</SET_AUDIO_BLOCK>
</ACTION>
</TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId, partId, XsdBooleanString(block));
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        /// <summary>
        /// Post a message overlay for the participant in the vmr
        /// </summary>
        public void ParticipantMessage(string vmrId, string partId, string message) {
            const string ackRequest =
                @"<TRANS_CONF_2>{0}<ACTION>
  <SET_MESSAGE_OVERLAY>
    <ID>{1}</ID>
    <PARTY_ID>{2}</PARTY_ID>
    <MESSAGE_OVERLAY>
      <MESSAGE_TEXT>{3}</MESSAGE_TEXT>
      <!--NUM_OF_REPETITIONS></NUM_OF_REPETITIONS-->
    </MESSAGE_OVERLAY>
  </SET_MESSAGE_OVERLAY>
</ACTION>
</TRANS_CONF_2>";
            // Unlike VmrMessage, this template has no ON element; only the escaped text is sent.
            string request = string.Format(ackRequest, "{0}", vmrId, partId, SecurityElement.Escape(message));
            var response = SubmitApiCall(request);
            CheckResponse(response, "0,1");
        }

        /// <summary>
        /// Get all Conferences from MCU
        /// </summary>
        /// <returns>Returns XML Document regarding to all conferences MCU.</returns>
        public string FindAllVmrs() {
            const string ackRequest =
                @"<TRANS_CONF_LIST>{0}
  <ACTION>
    <GET_LS><OBJ_TOKEN>-1</OBJ_TOKEN></GET_LS>
  </ACTION>
</TRANS_CONF_LIST>";
            // With no other placeholders, the template goes straight to SubmitApiCall, which
            // replaces its "{0}". The unparsed reply is returned for the caller to read.
            var response = SubmitApiCall(ackRequest);
            CheckResponse(response, "0");
            return response;
        }

        public string FindParticipants(string vmrId) {
            const string ackRequest = @"<TRANS_CONF_2>{0}
  <ACTION>
    <GET>
      <ID>{1}</ID>
    </GET>
  </ACTION>
</TRANS_CONF_2>";
            string request = string.Format(ackRequest, "{0}", vmrId);
            var response = SubmitApiCall(request);
            // The raw getters that follow accept only status 0 and return the whole reply string.
            CheckResponse(response, "0");
            return response;
        }

        public string ParticipantInfoRaw(string vmrId, string partId) {
            const string ackRequest = @"<TRANS_PARTY>{0}
  <ACTION>
    <GET>
      <CONF_ID>{1}</CONF_ID>
      <PARTY_ID>{2}</PARTY_ID>
    </GET>
  </ACTION>
</TRANS_PARTY>";
            string request = string.Format(ackRequest, "{0}", vmrId, partId);
            var response = SubmitApiCall(request);
            CheckResponse(response, "0");
            return response;
        }

        public string PortLicenseRaw() {
            const string ackRequest = @"<TRANS_MCU>{0}
  <ACTION>
    <GET_CFS/>
  </ACTION>
</TRANS_MCU>";
            var response = SubmitApiCall(ackRequest);
            CheckResponse(response, "0");
            return response;
        }

        public string PortConsumptionRaw() {
            const string ackRequest = @"<TRANS_RSRC_REPORT>{0}
  <ACTION>
    <GET_CARMEL_REPORT/>
  </ACTION>
</TRANS_RSRC_REPORT>";
            var response = SubmitApiCall(ackRequest);
            CheckResponse(response, "0");
            return response;
        }

        public string PortConfigurationRaw() {
            const string ackRequest = @"<TRANS_MCU>{0}
	<ACTION>
		<GET_PORT_CONFIGURATION/>
	</ACTION>
</TRANS_MCU>";
            var response = SubmitApiCall(ackRequest);
            CheckResponse(response, "0");
            return response;
        }

        public string CdrListRaw() {
            const string ackRequest = @"<TRANS_CDR_LIST>{0}
    <ACTION>
        <GET></GET>
    </ACTION>
</TRANS_CDR_LIST>";
            var response = SubmitApiCall(ackRequest);
            CheckResponse(response, "0");
            return response;
        }

        public string CdrFullRaw(string cdrId) {
            const string ackRequest =
                @"<TRANS_CDR_FULL>{0}
    <ACTION>
        <GET>
            <ID>{1}</ID>
            <FILE_PART_INDEX>1</FILE_PART_INDEX>
        </GET>
    </ACTION>
</TRANS_CDR_FULL>";
            // Only file part index 1 of the requested CDR is asked for.
            string request = string.Format(ackRequest, "{0}", cdrId);
            var response = SubmitApiCall(request);
            CheckResponse(response, "0");
            return response;
        }

        public DateTime GetSystemTime()
        {
            const string ackRequest = @"<TRANS_MCU>{0}
  <ACTION>
    <GET_TIME><OBJ_TOKEN>-1</OBJ_TOKEN></GET_TIME>
  </ACTION>
</TRANS_MCU>";
            var response = SubmitApiCall(ackRequest);
            var document = CheckResponse(response, "0");
            var dateTimeString = document.GetString("//MCU_BASE_TIME");
            // DateTime.Parse returns Unspecified kind when the string has no offset, and
            // ToLocalTime then treats that value as UTC. A missing MCU_BASE_TIME passes null to
            // Parse, which throws to the caller.
            return DateTime.Parse(dateTimeString).ToLocalTime();
        }

    }
}

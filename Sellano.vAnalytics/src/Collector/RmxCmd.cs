/*
 * Holds XML request templates for an MCU XML API as composite format strings for string.Format.
 * Most templates put {0} right after the root tag. That slot is filled with CommonParams formatted
 * with the MCU token and the user token, so every request carries the session. Login instead
 * carries fixed -1 tokens and takes the user name and password in {0} and {1}, because it is the
 * request that opens the session. The higher-numbered placeholders hold conference ids, party ids,
 * names, addresses and flag values. Several templates share one root, such as TRANS_CONF_2, and
 * differ only in the ACTION body.
 */
using System.Xml.XPath;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
  /// <summary>
  /// These are plain constants with no logic. string.Format inserts arguments as they are, so any
  /// XML escaping of names, addresses or message text is left to the caller. Any literal brace
  /// added to a template must be doubled, or formatting will throw.
  /// </summary>
  public class RmxCmd
  {
    /// <summary>
    /// {0} is the MCU token and {1} is the user token. The formatted block is then passed as {0} of
    /// another template, for example string.Format(GetState, string.Format(CommonParams, mcuToken,
    /// userToken)).
    /// </summary>
    public const string CommonParams = "  <TRANS_COMMON_PARAMS>\r\n" +
           "    <MCU_TOKEN>{0}</MCU_TOKEN>\r\n" +
           "    <MCU_USER_TOKEN>{1}</MCU_USER_TOKEN>\r\n" +
           "  </TRANS_COMMON_PARAMS>";

    // login using user name and password
    public const string Login = "<TRANS_MCU>\r\n" +
           " <TRANS_COMMON_PARAMS>\r\n" +
           "  <MCU_TOKEN>-1</MCU_TOKEN>\r\n" +
           "  <MCU_USER_TOKEN>-1</MCU_USER_TOKEN>\r\n" +
           " </TRANS_COMMON_PARAMS>\r\n" +
           " <ACTION>\r\n" +
           "  <LOGIN>\r\n" +
           "   <USER_NAME>{0}</USER_NAME>\r\n" +
           "   <PASSWORD>{1}</PASSWORD>\r\n" +
           "  </LOGIN>\r\n" +
           " </ACTION>\r\n" +
           "</TRANS_MCU>";

    // get the MCU state
    public const string GetState =
      "<TRANS_MCU>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET_STATE/>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_MCU>";

    // Create a new ad-hoc conference
    public const string ConfCreate = "<TRANS_RES_1>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <START>\r\n" +
      "      <RESERVATION>\r\n" +
      "        <NAME>{1}</NAME>\r\n" +
      "        <NUMERIC_ID>{2}</NUMERIC_ID>\r\n" +
      "        <AD_HOC_PROFILE_ID>{3}</AD_HOC_PROFILE_ID>\r\n" +
      "        <PERMANENT>true</PERMANENT>\r\n" +
      "      </RESERVATION>\r\n" +
      "    </START>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_RES_1>";

    // destroy a conference
    public const string ConfDestroy = "<TRANS_CONF_2>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <TERMINATE_CONF><ID>{1}</ID></TERMINATE_CONF>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_CONF_2>";

    // get info on existing conference
    public const string ConfGet = "<TRANS_CONF_2>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET>\r\n" +
      "      <ID>{1}</ID>\r\n" +
      "    </GET>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_CONF_2>";

    // get info on existing endpoints
    public const string PartyGet = "<TRANS_PARTY>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET>\r\n" +
      "      <CONF_ID>{1}</CONF_ID>\r\n" +
      "      <PARTY_ID>{2}</PARTY_ID>\r\n" +
      "    </GET>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_PARTY>";

    // get the MCU licenced port capacity
    public const string PortLicenseGet = "<TRANS_MCU>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET_CFS/>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_MCU>";

    // get the MCU port usage
    public const string PortConsumptionGet = "<TRANS_RSRC_REPORT>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET_CARMEL_REPORT/>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_RSRC_REPORT>";

    // get info on existing conference using obj_token and id
    public const string ConfGetObjToken = "<TRANS_CONF_2>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET>\r\n" +
      "      <OBJ_TOKEN>{1}</OBJ_TOKEN>\r\n" +
      "      <ID>{2}</ID>\r\n" +
      "    </GET>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_CONF_2>";

    // dial out a new party to this conference
    public const string PartAdd = "<TRANS_CONF_1>{0}<ACTION>\r\n" +
      "  <ADD_PARTY>\r\n" +
      "    <ID>{1}</ID>\r\n" +
      "    <PARTY>\r\n" +
      "      <NAME>{2}</NAME><ID>0</ID>\r\n" +
      "      <INTERFACE>sip</INTERFACE>\r\n" +
      "      <CONNECTION>dial_out</CONNECTION>\r\n" +
      "      <ALIAS>\r\n" +
      "        <NAME>{3}</NAME>\r\n" +
      "      </ALIAS>\r\n" +
      "      <SIP_ADDRESS>{3}</SIP_ADDRESS>\r\n" +
      "      <SIP_ADDRESS_TYPE>uri_type</SIP_ADDRESS_TYPE>\r\n" +
      "    </PARTY>\r\n" +
      "  </ADD_PARTY>\r\n" +
      "</ACTION></TRANS_CONF_1>";


    /// <summary>
    /// {1} fills the conference ID, {2} the PARTY_ID and {3} the TARGET_ID of the move.
    /// </summary>
    public const string PartMove = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "  <MOVE_PARTY>\r\n" +
      "    <ID>{1}</ID>\r\n" +
      "    <PARTY_ID>{2}</PARTY_ID>\r\n" +
      "    <TARGET_ID>{3}</TARGET_ID>\r\n" +
      "  </MOVE_PARTY>\r\n" +
      "</ACTION></TRANS_CONF_2>";

    /// <summary>
    /// {1} is the conference ID and {2} is the PARTY_ID of the party to delete.
    /// </summary>
    public const string PartRemove = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "<DELETE_PARTY><ID>{1}</ID><PARTY_ID>{2}</PARTY_ID></DELETE_PARTY>\r\n" +
      "</ACTION></TRANS_CONF_2>";

    // mute/unmute audio/video of an endpoint
    public const string PartMuteAudio = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "<SET_AUDIO_VIDEO_MUTE>\r\n" +
      "  <ID>{1}</ID><AUDIO_MUTE>{3}</AUDIO_MUTE><PARTY_ID>{2}</PARTY_ID>\r\n" +
      "</SET_AUDIO_VIDEO_MUTE>\r\n" +
      "</ACTION></TRANS_CONF_2>";


    /// <summary>
    /// This matches PartMuteAudio but writes {3} into VIDEO_MUTE. {3} appears before {2} in the
    /// text, but string.Format matches arguments by index, not by position.
    /// </summary>
    public const string PartMuteVideo = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "<SET_AUDIO_VIDEO_MUTE>\r\n" +
      "  <ID>{1}</ID><VIDEO_MUTE>{3}</VIDEO_MUTE><PARTY_ID>{2}</PARTY_ID>\r\n" +
      "</SET_AUDIO_VIDEO_MUTE>\r\n" +
      "</ACTION></TRANS_CONF_2>";

    /// <summary>
    /// {3} is used twice, so one value sets audio and video mute together.
    /// </summary>
    public const string PartMuteBoth = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "<SET_AUDIO_VIDEO_MUTE>\r\n" +
      "  <ID>{1}</ID><AUDIO_MUTE>{3}</AUDIO_MUTE><VIDEO_MUTE>{3}</VIDEO_MUTE><PARTY_ID>{2}</PARTY_ID>\r\n" +
      "</SET_AUDIO_VIDEO_MUTE>\r\n" +
      "</ACTION></TRANS_CONF_2>";

    /// <summary>
    /// {1} is the conference ID, {2} the PARTY_ID and {3} the AUDIO_BLOCK value.
    /// </summary>
    public const string PartBlockAudio = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "<SET_AUDIO_BLOCK>\r\n" +
      "  <ID>{1}</ID><AUDIO_BLOCK>{3}</AUDIO_BLOCK><PARTY_ID>{2}</PARTY_ID>\r\n" +
      "</SET_AUDIO_BLOCK>\r\n" +
      "</ACTION>\r\n" +
      "</TRANS_CONF_2>";

    // Sets a single conference message overlay (denoting a conference code)
    public const string ConfMessage = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "  <SET_MESSAGE_OVERLAY>\r\n" +
      "    <ID>{1}</ID>\r\n" +
      "    <MESSAGE_OVERLAY>\r\n" +
      "      <ON>{2}</ON>\r\n" +
      "      <MESSAGE_TEXT>{3}</MESSAGE_TEXT>\r\n" +
      "      <!--NUM_OF_REPETITIONS></NUM_OF_REPETITIONS-->\r\n" +
      "    </MESSAGE_OVERLAY>\r\n" +
      "  </SET_MESSAGE_OVERLAY>\r\n" +
      "</ACTION>\r\n" +
      "</TRANS_CONF_2>";

    // Sets a single participant message overlay (denoting a participant code)
    public const string PartMessage = "<TRANS_CONF_2>{0}<ACTION>\r\n" +
      "  <SET_MESSAGE_OVERLAY>\r\n" +
      "    <ID>{1}</ID>\r\n" +
      "    <PARTY_ID>{2}</PARTY_ID>\r\n" +
      "    <MESSAGE_OVERLAY>\r\n" +
      "      <MESSAGE_TEXT>{3}</MESSAGE_TEXT>\r\n" +
      "      <!--NUM_OF_REPETITIONS></NUM_OF_REPETITIONS-->\r\n" +
      "    </MESSAGE_OVERLAY>\r\n" +
      "  </SET_MESSAGE_OVERLAY>\r\n" +
      "</ACTION>\r\n" +
      "</TRANS_CONF_2>";

    // get list of all conferences
    public const string ConfList = "<TRANS_CONF_LIST>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET_LS><OBJ_TOKEN>-1</OBJ_TOKEN></GET_LS>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_CONF_LIST>";

    // get MCU time
    public const string GetTime = "<TRANS_MCU>{0}\r\n" +
      "  <ACTION>\r\n" +
      "    <GET_TIME><OBJ_TOKEN>-1</OBJ_TOKEN></GET_TIME>\r\n" +
      "  </ACTION>\r\n" +
      "</TRANS_MCU>";

    // get cfg_type=user configuration settings
    public const string GetGlobalConfigurations = 
       "<TRANS_CFG>{0}\r\n" +
       "\t<ACTION>\r\n" +
       "\t\t<GET_CFG>\r\n" +
       "\t\t\t<CFG_TYPE>user</CFG_TYPE>\r\n" +
       "\t\t</GET_CFG>\r\n" +
       "\t</ACTION>\r\n" +
       "</TRANS_CFG>";

    // Port_Configuration <int> command gets total licensed audio/video ports
    public const string GetPortConfiguration =
           "<TRANS_MCU>{0}\r\n" +
           "\t<ACTION>\r\n" +
           "\t\t<GET_PORT_CONFIGURATION/>\r\n" +
           "\t</ACTION>\r\n" +
           "</TRANS_MCU>";

    /// <summary>
    /// The only placeholder is {0}, and the GET element carries no filter.
    /// </summary>
    public const string GetCdrList = "<TRANS_CDR_LIST>{0}\r\n" +
           "    <ACTION>\r\n" +
           "        <GET></GET>\r\n" +
           "    </ACTION>\r\n" +
           "</TRANS_CDR_LIST>";

    /// <summary>
    /// {1} is the CDR ID. FILE_PART_INDEX is fixed at 1, so this template only ever requests the
    /// first file part.
    /// </summary>
    public const string TransCdrFull = "<TRANS_CDR_FULL>{0}\r\n" +
           "    <ACTION>\r\n" +
           "        <GET>\r\n" +
           "            <ID>{1}</ID>\r\n" +
           "            <FILE_PART_INDEX>1</FILE_PART_INDEX>\r\n" +
           "        </GET>\r\n" +
           "    </ACTION>\r\n" +
           "</TRANS_CDR_FULL>";
  }
}

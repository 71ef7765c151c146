/*
 * Talks to RPRM SOAP web services by HTTP POST. Login sends the escaped user name and the Base64
 * password and stores the returned user token in _userToken. Each API call formats that token into
 * its request body, logs in first when no token is held, and on a failed check logs in again and
 * retries once. A response passes only if it is not blank, does not start with "<html>", and has a
 * //return/status of SUCCESS.
 */
using System;
using System.Net;
using System.Security;
using System.Xml.XPath;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector
{
  internal class RprmConnector : IDisposable
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// {0} takes the XML-escaped user name and {1} the Base64 password. Each is placed between
    /// literal double quotes inside its element.
    /// </summary>
    private const string CmdLogin = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><aa:Login xmlns:aa=\"http://polycom.com/WebServices\"><userName>\"{0}\"</userName><password>\"{1}\"</password><domain>LOCAL</domain></aa:Login></soap:Body></soap:Envelope>";
    /// <summary>
    /// The only placeholder, {0}, is the user token. The query condition and paging token are
    /// fixed.
    /// </summary>
    private const string CmdDeviceList = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><aa:getEndpointsForList4Dashboard xmlns:aa=\"http://polycom.com/WebServices\"><credentials xsi:type=\"aa:JCredentials\"><userToken>{0}</userToken></credentials><token>0</token><queryCondition xsi:type=\"aa:JQueryCondition\"><attributeName>1</attributeName><attributeValue>1</attributeValue><hasNoCondition>false</hasNoCondition><isAsc>false</isAsc><isRelation>false</isRelation><operator>EQUAL</operator><orderBy/></queryCondition></aa:getEndpointsForList4Dashboard></soap:Body></soap:Envelope>";

    private readonly string _url;
    private readonly string _username;
    private readonly string _passwordBase64;
    private readonly PolycomHttpInterface _httpIntf;
    private string _userToken;

    public RprmConnector(string url, string username, string password)
    {
      _url = url.TrimEnd('/');
      _username = username;
      _passwordBase64 = StringUtil.Base64Encode(password);
      _httpIntf = new PolycomHttpInterface {ContentType = "text/xml; charset=utf-8"};
    }

    public string GetDevicesRaw()
    {
      var apiUrl = string.Format("{0}/PlcmRmWeb/JDeviceManager", _url);
      return ApiCommandRaw(apiUrl, "getEndpointsForList4Dashboard", CmdDeviceList);
    }

    private string ApiCommandRaw(string apiUrl, string apiName, string cmdBody)
    {
      // The first call on a new or disposed connector logs in before sending.
      if (string.IsNullOrEmpty(_userToken))
      {
        Login();
      }
      var apiResponse = SendRprmRequest(apiUrl, apiName, string.Format(cmdBody, _userToken));
      try
      {
        ValidateApiResponseData(apiName, apiResponse);
      }
      catch (Exception)
      {
        // the userToken is sometimes invalidated, which results in an error response;
        // log in again and retry the API request once.
        Login();
        // The retry's check is not inside a catch, so a second failure, or a failing Login, goes
        // to the caller.
        apiResponse = SendRprmRequest(apiUrl, apiName, string.Format(cmdBody, _userToken));
        ValidateApiResponseData(apiName, apiResponse);
      }
      return apiResponse;
    }

    private string SendRprmRequest(string apiUrl, string apiName, string cmdBody)
    {
      var headers = new[]
                      {
                        string.Format("Origin:{0}", _url),
                        "X-Requested-With:ShockwaveFlash/19.0.0.185",
                        string.Format("SOAPAction:http://polycom.com/WebServices/aa:{0}", apiName),
                        "UserAgent:Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/45.0.2454.101 Safari/537.36",
                        "Accept-Encoding:gzip, deflate",
                        "Accept-Language:en-US,en;q=0.8"
                      };
      return _httpIntf.Post(apiUrl, cmdBody, headers);
    }

    private void Login()
    {
      var xmlResponse = SendLoginCommand();
      ValidateApiResponseData("Login", xmlResponse);
      var nav = XPathUtil.Load(xmlResponse);
      // The token is stored only after the login response passed ValidateApiResponseData.
      _userToken = XPathUtil.GetString(nav, "//credentials/userToken");
    }

    private string SendLoginCommand()
    {
      try
      {
        var apiUrl = string.Format("{0}/PlcmRmWeb/JUserManager", _url);
        return SendRprmRequest(apiUrl, "Login", string.Format(CmdLogin, SecurityElement.Escape(_username), _passwordBase64));
      }
      catch (WebException ex)
      {
        // On an HTTP error status, the response body is returned rather than thrown, so Login's
        // check reports the server's status and messages.
        if (ex.Status == WebExceptionStatus.ProtocolError)
          return HttpInterface.ParseWebResponse((HttpWebResponse)ex.Response);

        // unknown exception - propagate to caller
        Logger.Error(ex, "Unable to login to RPRM system at URL {0}", _url);
        throw;
      }
      catch (Exception e)
      {
        // unknown exception - propagate to caller
        Logger.Error(e, "Unable to login to RPRM system at URL {0}", _url);
        throw;
      }
    }

    private void ValidateApiResponseData(string type, string xmlResponse)
    {
      if (string.IsNullOrWhiteSpace(xmlResponse))
      {
        var errorMessage = string.Format("Trivial response for {0} data from system at URL {1}", type, _url);
        throw new Exception(errorMessage);
      }
      if (xmlResponse.StartsWith("<html>"))
      {
        // The HTML body is cut to at most 500 characters to keep the exception message short.
        var errorMessage = string.Format("HTML response for {0} data from system at URL {1}: {2}", type, _url, xmlResponse.Substring(0, Math.Min(500, xmlResponse.Length)));
        throw new Exception(errorMessage);
      }
      var nav = XPathUtil.Load(xmlResponse);
      var status = XPathUtil.GetString(nav, "//return/status");
      // The match is exact and case-sensitive. Any other status, including an empty one, throws
      // with the status and any messages.
      if ("SUCCESS".Equals(status)) return;

      var messages = XPathUtil.GetString(nav, "//return/messages");
      var message = string.Format("Error response for {0} data from system at URL {1}, status of {2}", type, _url, status);
      if (!string.IsNullOrWhiteSpace(messages))
      {
        message = string.Format("{0}, message: {1}", message, messages);
      }
      throw new Exception(message);
    }

    /// <summary>
    /// Clearing the token makes the next ApiCommandRaw call log in again.
    /// </summary>
    public void Dispose()
    {
      // for now until we have to expire
      _userToken = null;
    }
  }
}

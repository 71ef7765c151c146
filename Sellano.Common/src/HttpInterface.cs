using System;
using System.IO;
using System.Net;
using System.Text;
using NLog;

namespace Sellano.Common
{
    /// <summary>
    /// Small synchronous HTTP client returning response bodies as strings. Credentials, when set,
    /// go out as a pre-emptive Basic Authorization header. Extra headers are given as
    /// "Name:Value" strings.
    /// </summary>
    public class HttpInterface
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private CookieContainer _cookies;

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Content type of the bodies that Post sends.
        /// </summary>
        public string ContentType { get; set; } = "text/xml";

        /// <summary>
        /// Request timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>
        /// Shares the cookies of another client (e.g. a SOAP proxy's session cookies).
        /// </summary>
        public void UseCookieContainer(CookieContainer cookies)
        {
            _cookies = cookies;
        }

        /// <summary>
        /// GETs the URL and returns the body; an HTTP error status throws WebException.
        /// </summary>
        public string Get(string url)
        {
            using (var response = GetWebResponse(url, "GET", null, null))
            {
                return ParseWebResponse(response);
            }
        }

        /// <summary>
        /// GETs the URL and returns the body whatever the status; the status is given back.
        /// </summary>
        public string Get(string url, out HttpStatusCode status)
        {
            try
            {
                using (var response = GetWebResponse(url, "GET", null, null))
                {
                    status = response.StatusCode;
                    return ParseWebResponse(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)e.Response)
                {
                    status = response.StatusCode;
                    return ParseWebResponse(response);
                }
            }
        }

        public string Post(string url, string body)
        {
            return Post(url, body, null);
        }

        /// <summary>
        /// POSTs the body with ContentType and the extra headers; an HTTP error status throws WebException.
        /// </summary>
        public string Post(string url, string body, string[] headers)
        {
            using (var response = GetWebResponse(url, "POST", body, headers))
            {
                return ParseWebResponse(response);
            }
        }

        /// <summary>
        /// Sends one request and hands back the response, which the caller disposes.
        /// </summary>
        public HttpWebResponse GetWebResponse(string url, string method, string body, string[] headers)
        {
            var request = CreateRequest(url, method, headers);
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = request.ContentType ?? ContentType;
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            Logger.Trace("HTTP {0} {1}", method, url);
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Reads the body of a response (also of an error response taken from a WebException).
        /// </summary>
        public static string ParseWebResponse(HttpWebResponse response)
        {
            if (response == null)
            {
                return null;
            }
            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }
                Encoding encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(response.CharacterSet))
                {
                    try
                    {
                        encoding = Encoding.GetEncoding(response.CharacterSet);
                    }
                    catch (ArgumentException)
                    {
                        // unknown charset names fall back to UTF-8
                    }
                }
                using (var reader = new StreamReader(stream, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        protected virtual HttpWebRequest CreateRequest(string url, string method, string[] headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            if (_cookies != null)
            {
                request.CookieContainer = _cookies;
            }
            if (!string.IsNullOrEmpty(Username))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + StringUtil.Base64Encode(Username + ":" + Password);
            }
            foreach (string header in headers ?? new string[0])
            {
                int colon = header.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                SetHeader(request, header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
            }
            return request;
        }

        /// <summary>
        /// Sets one header; the restricted ones go through their request properties.
        /// </summary>
        private static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "useragent":
                case "user-agent":
                    request.UserAgent = value;
                    break;
                case "accept":
                    request.Accept = value;
                    break;
                case "content-type":
                    request.ContentType = value;
                    break;
                case "accept-encoding":
                    if (value.Contains("gzip"))
                    {
                        request.AutomaticDecompression |= DecompressionMethods.GZip;
                    }
                    if (value.Contains("deflate"))
                    {
                        request.AutomaticDecompression |= DecompressionMethods.Deflate;
                    }
                    break;
                default:
                    request.Headers[name] = value;
                    break;
            }
        }
    }
}

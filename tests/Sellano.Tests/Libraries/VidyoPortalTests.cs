/*
 * Tests the tenant listing of VidyoPortalSuperServiceWithAuthentication against a local
 * TestHttpServer that returns a fixed SOAP envelope. It checks both the parsed tenants and the
 * outgoing request: the path, the Basic authorization header, SOAPAction, and the filter, limit
 * and sort elements in the Ns namespace.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Sellano.VidyoRemoteManagement;
using Sellano.VidyoRemoteManagement.VidyoPortalSuper;
using Xunit;

namespace Sellano.Tests.Libraries
{
    /// <summary>
    /// VidyoPortalSuperServiceWithAuthentication against a SOAP listener on 127.0.0.1.
    /// </summary>
    public class VidyoPortalTests
    {
        /// <summary>
        /// The namespace of the request and response elements; Call and the element lookups below
        /// search in it.
        /// </summary>
        private const string Ns = "http://portal.vidyo.com/superapi/";

        private static TestHttpServer.Response Soap(string body) => new TestHttpServer.Response
        {
            Body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                   "<soapenv:Body>" + body + "</soapenv:Body></soapenv:Envelope>"
        };

        /// <summary>
        /// Parses the request body and returns the first element with the given local name in Ns.
        /// It returns null when there is none, because the node list indexer gives null past its
        /// end.
        /// </summary>
        private static XmlElement Call(TestHttpServer.Request request, string name)
        {
            var doc = new XmlDocument();
            doc.LoadXml(request.Body);
            return (XmlElement)doc.GetElementsByTagName(name, Ns)[0];
        }

        [Fact]
        public void GetListOfTenants_SendsFilterAndParsesTenants()
        {
            // The first tenant has a URL but no mobile flag. The second has no URL but sets
            // vidyoMobileAllowed, so the parsing of optional elements is covered both ways.
            using (var server = new TestHttpServer(r => Soap($"<ListTenantsResponse xmlns=\"{Ns}\">" +
                "<tenant><tenantId>1</tenantId><tenantName>Default</tenantName><tenantURL>portal.example.org</tenantURL></tenant>" +
                "<tenant><tenantId>7</tenantId><tenantName>Sales</tenantName><vidyoMobileAllowed>1</vidyoMobileAllowed></tenant></ListTenantsResponse>")))
            {
                var service = new VidyoPortalSuperServiceWithAuthentication(server.Url + "/", "super", "pw");

                // The name filter S, the limit 50 and the tenantName sort field are the values
                // checked in the request below.
                var tenants = service.getListOfTenants("S", null, 0, true, 50, true, TenantSortingField.tenantName, true, SortingDirection.ASC, true);

                Assert.Equal(new[] { 1, 7 }, tenants.Select(t => t.tenantId));
                Assert.Equal("portal.example.org", tenants[0].tenantURL);
                Assert.Equal(1, tenants[1].vidyoMobileAllowed);
                var request = server.Requests.Single();
                Assert.Equal("/services/VidyoPortalSuperService/", request.Path);
                // The expected header is Basic followed by the base64 of the user and password
                // joined with a colon.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("super:pw")), request.Headers["Authorization"]);
                Assert.Contains("getListOfTenants", request.Headers["SOAPAction"]);
                var call = Call(request, "ListTenantsRequest");
                Assert.Equal("S", call["tenantName", Ns].InnerText);
                Assert.Equal("50", call["limit", Ns].InnerText);
                Assert.Equal("tenantName", call["sortBy", Ns].InnerText);
            }
        }
    }
}

/*
 * Checks that the WebProxy of each proxy-server kind answers the HostNameGet, HostPortGet and
 * NetworkCredentialGet getters with the values it was built from, and that the empty kind has no
 * host and bypasses the sample address.
 */
using System;
using System.Net;
using ELDERIA;
using Xunit;

namespace Nornevik.Tests.Elderia
{
    public class ProxyServerTests
    {
        [Fact]
        public void WebProxyGivesHostPortAndCredentialsAsOpenVpnClientReadsThem()
        {
            var uri = new Uri("https://www.google.com");
            // Authentication is on for the HTTP proxy, so the user and password given to the
            // constructor come back from NetworkCredentialGet.
            IWebProxy http = new ProxyServerHttp("proxy.test", 3128, true, "user", "pw").WebProxy;
            IWebProxy socks = new ProxyServerSocks("127.0.0.1", 1080, false, "user", "pw").WebProxy;
            IWebProxy none = new ProxyServerEmpty().WebProxy;

            Assert.Equal(("proxy.test", 3128, "user", "pw"),
                (http.HostNameGet(), http.HostPortGet(), http.NetworkCredentialGet(uri, "basic").UserName, http.NetworkCredentialGet(uri, "basic").Password));
            // Without authentication no credentials go with the proxy.
            Assert.Equal(("127.0.0.1", 1080, ""), (socks.HostNameGet(), socks.HostPortGet(), socks.NetworkCredentialGet(uri, "basic").UserName));
            // The empty proxy gives an empty host and port 0 rather than null, and IsBypassed is
            // true, so requests to the address go without a proxy.
            Assert.Equal(("", 0), (none.HostNameGet(), none.HostPortGet()));
            Assert.True(none.IsBypassed(uri));
        }
    }
}

/*
 * Tests WebURL parsing. The constructor yields a stored url and a display form. SplitUri breaks an
 * address into a lower-cased url, scheme plus host, and port. ValidUri rebuilds an address from
 * host, port and path, and GetHostNameFromUrl pulls out the bare host. Input without a scheme is
 * stored with a leading "//".
 */
using System;
using PwdMgrCsCore.Data;
using Xunit;

namespace Security.Tests.PwdMgrCsCore
{
    public class WebURLTests
    {
        [Theory]
        [InlineData("site.org/login", "//site.org/login", "site.org/login")]
        [InlineData("HTTPS://site.org", "HTTPS://site.org", "HTTPS://site.org")]
        [InlineData("//*.site.org/a", "//*.site.org/a", "*.site.org/a")]
        public void KeepsTheAddress(string input, string url, string display)
        {
            var web = new WebURL(input);
            Assert.Equal((url, display), (web.url, web.GetDisplayUrl()));
        }

        [Theory]
        [InlineData("")]
        [InlineData("ftp://site.org")]
        [InlineData("https://*.si te.org")]
        public void RejectsTheAddress(string input)
        {
            // Empty input, a non-http scheme and a host containing a space all throw; Throws
            // requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new WebURL(input));
        }

        [Theory]
        [InlineData("*.Site.org/path?q=1", "//*.site.org/path?q=1", "*.site.org", "")]
        [InlineData("http://Site.org:8080/a", "http://site.org:8080/a", "http://site.org", "8080")]
        [InlineData("https://site.org/", "https://site.org/", "https://site.org", "443")]
        [InlineData("https://*.Site.org:8080/a", "https://*.site.org:8080/a", "https://*.site.org", "8080")]
        public void SplitUri(string input, string url, string host, string port)
        {
            var parsed = WebURL.SplitUri(input);
            Assert.Equal((url, host, port), (parsed.Url, parsed.Host, parsed.Port));
        }

        [Fact]
        public void SplitUriRejectsAPortWithoutScheme()
        {
            // A port with no scheme is refused; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => WebURL.SplitUri("site.org:80"));
        }

        [Theory]
        [InlineData("site.org", "80", "/a", "http://site.org/a")]
        [InlineData("site.org", "8443", "/a", "https://site.org:8443/a")]
        [InlineData("site.org", "0", "/a", "//site.org/a")]
        public void ValidUriPicksTheScheme(string host, string port, string path, string url)
        {
            Assert.Equal(url, WebURL.ValidUri(host, port, path).Url);
        }

        [Theory]
        [InlineData("https://a.site.org:8080/x", "a.site.org")]
        [InlineData("//*.site.org:8080/x", "*.site.org")]
        [InlineData("*.site.org/x", "*.site.org")]
        public void GetHostNameFromUrl(string url, string host)
        {
            // The host comes back without scheme, port or path, with the wildcard label kept.
            Assert.Equal(host, WebURL.GetHostNameFromUrl(url, true));
        }
    }
}

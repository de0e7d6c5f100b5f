/*
 * Validates and stores web addresses whose host may contain '*' wildcards, keeping the accepted
 * text in url and, for addresses without wildcards, a parsed Uri in uri. Because System.Uri
 * rejects '*', the static helpers temporarily replace each '*' between "://" and the next '/' with
 * 'a' before parsing. SplitUri also records where those wildcards were and writes them back into
 * the parsed host. ValidUri assembles host, port and path into one string and hands it to
 * SplitUri, which returns a ParsedUri. Scheme-less input is stored with a leading "//", which
 * GetDisplayUrl removes again.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PwdMgrCsCore.Data
{
    public class WebURL
    {
        /// <summary>
        /// A public static field that is not readonly, so any change applies to every later Valid
        /// call on every instance.
        /// </summary>
        public static int MAX_LENGTH = 1024;
        private Uri? uri;
        public string url { get; set; }
        public WebURL()
        {
            Clear();
        }
        public WebURL(string urlString)
        {
            // Valid either sets url and uri or throws, so construction fails on an address it
            // rejects.
            Valid(urlString);
        }
        /// <summary>
        /// The copy shares the same Uri instance as rhs rather than parsing again.
        /// </summary>
        public WebURL(WebURL rhs)
        {
            if (this != rhs)
            {
                url = rhs.url;
                uri = rhs.uri;
            }
        }
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(url);
        }
        public void Clear()
        {
            url = string.Empty;
            uri = null;
        }
        /// <summary>
        /// A shallow copy: the clone refers to the same Uri object, and url is an immutable string.
        /// </summary>
        public WebURL Clone()
        {
            return (WebURL)MemberwiseClone();
        }
        public void Valid(string urlString)
        {
            if (string.IsNullOrEmpty(urlString))
            {
                throw new Exception("URL is empty");
            }
            if (urlString.Length > MAX_LENGTH)
            {
                throw new Exception("URL is too long (max length " + MAX_LENGTH + ")");
            }
            if (HasUrlScheme(urlString))
            {
                // For a wildcard address the helper leaves uri null, so uri is set only when
                // urlString has no '*'.
                IsValidUriAcceptMaltidomainHost(urlString, out uri!);
                url = urlString;
            }
            else if (UrlStartsWithDoubleSash(urlString))
            {
                IsValidUriAcceptMaltidomainHost("scheme:" + urlString, out uri!);
                url = urlString;
            }
            else if (urlString.IndexOf("//") < 0)
            {
                IsValidUriAcceptMaltidomainHost("scheme://" + urlString, out uri!);
                url = "//" + urlString;
            }
            else
            {
                throw new Exception("Unsupported URL scheme");
            }
        }
        /// <summary>
        /// For example, "//a.com/x" is shown as "a.com/x"; a url with a scheme is returned
        /// unchanged.
        /// </summary>
        public string GetDisplayUrl()
        {
            if (!UrlStartsWithDoubleSash(url))
            {
                return url;
            }
            return url[2..];
        }
        /// <summary>
        /// Without '*', a bad address throws straight from the Uri constructor rather than the
        /// message below. With '*', a string lacking "://" leaves num at -1, IndexOf then throws on
        /// the negative start, and the catch reports it as an incorrect multi-domain host.
        /// </summary>
        public static void IsValidUriAcceptMaltidomainHost(string url, out Uri? parsedUri)
        {
            parsedUri = null;
            if (!url.Contains('*'))
            {
                parsedUri = new Uri(url);
            }
            else
            {
                try
                {
                    int num = url.IndexOf("://");
                    if (num >= 0)
                    {
                        num += 3;
                    }
                    int num2 = url.IndexOf("/", num);
                    if (num2 < 0)
                    {
                        num2 = url.Length;
                    }
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int i = 0; i < url.Length; i++)
                    {
                        if (url[i] == '*' && num <= i && i < num2)
                        {
                            stringBuilder.Append('a');
                        }
                        else
                        {
                            stringBuilder.Append(url[i]);
                        }
                    }
                    // The parsed result is discarded; parsing only serves as the check.
                    _ = new Uri(stringBuilder.ToString());
                }
                catch
                {
                    throw new Exception("Incorrect URL for multi-domain host.");
                }
            }
        }
        public static string GetHostNameFromUrl(string url, bool throwException)
        {
            try
            {
                if (!url.Contains('*'))
                {
                    Uri uri = new Uri(url);
                    return uri.Host;
                }
                string text = string.Empty;
                text = ((!UrlStartsWithDoubleSash(url)) ? (url.Contains("://") ? url : ("scheme://" + url)) : ("scheme:" + url));
                int num = text.IndexOf("://");
                if (num >= 0)
                {
                    num += 3;
                }
                int num2 = text.IndexOf("/", num);
                if (num2 < 0)
                {
                    num2 = text.Length;
                }
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    if (i < num)
                    {
                        continue;
                    }
                    if (i >= num2 || text[i] == ':')
                    {
                        break;
                    }
                    stringBuilder.Append(text[i]);
                }
                return stringBuilder.ToString();
            }
            catch
            {
                if (throwException)
                {
                    throw new Exception("Invalid url.");
                }
                return url;
            }
        }
        public static ParsedUri ValidUri(string host, string port, string path)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new Exception("Incorrect hostname.");
            }
            StringBuilder stringBuilder = new StringBuilder();
            if (string.IsNullOrEmpty(port) || port == "0")
            {
                stringBuilder.Append(host).Append(path);
                return SplitUri(stringBuilder.ToString());
            }
            if (UrlStartsWithDoubleSash(host))
            {
                if (port == "80")
                {
                    stringBuilder.Append("http:");
                }
                else
                {
                    stringBuilder.Append("https:");
                }

                stringBuilder.Append(host);
            }
            else if (!host.Contains("://"))
            {
                if (port == "80")
                {
                    stringBuilder.Append("http://");
                }
                else
                {
                    stringBuilder.Append("https://");
                }

                stringBuilder.Append(host);
            }
            else
            {
                stringBuilder.Append(host);
            }

            if (!string.IsNullOrEmpty(port))
            {
                stringBuilder.Append(":").Append(port);
            }

            if (!string.IsNullOrEmpty(path))
            {
                stringBuilder.Append(path);
            }

            return SplitUri(stringBuilder.ToString());
        }
        /// <summary>
        /// flag marks input without an explicit scheme; such input is parsed as https but reported
        /// without a scheme or port.
        /// </summary>
        public static ParsedUri SplitUri(string url)
        {
            ParsedUri parsedUri = new ParsedUri();
            Uri? uri = null;
            List<int> list = new List<int>();
            bool flag = false;
            try
            {
                string arg = string.Empty;
                if (UrlStartsWithDoubleSash(url))
                {
                    arg = "https:" + url;
                    flag = true;
                }
                else if (!url.Contains("://"))
                {
                    arg = "https://" + url;
                    flag = true;
                }
                else
                {
                    arg = url;
                }
                if (!arg.Contains('*'))
                {
                    uri = new Uri(arg);
                }
                else
                {
                    int num = arg.IndexOf("://");
                    if (num >= 0)
                    {
                        num += 3;
                    }
                    int num2 = arg.IndexOf("/", num);
                    if (num2 < 0)
                    {
                        num2 = arg.Length;
                    }
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int i = 0; i < arg.Length; i++)
                    {
                        if (arg[i] == '*' && num <= i && i < num2)
                        {
                            stringBuilder.Append('a');
                            // The stored offset is relative to the start of the host, so the '*'
                            // can later be restored at the same index in uri.Host.
                            list.Add(i - num);
                        }
                        else
                        {
                            stringBuilder.Append(arg[i]);
                        }
                    }
                    uri = new Uri(stringBuilder.ToString());
                }
            }
            catch (UriFormatException ex)
            {
                throw ex;
            }
            catch
            {
                throw new Exception("Incorrect URL.");
            }
            StringBuilder stringBuilder2 = new StringBuilder();
            stringBuilder2.Append(uri.Host!);
            foreach (int item in list)
            {
                stringBuilder2[item] = '*';
            }
            // Scheme-less input may not name a non-default port. For example, "a.com:8080" is
            // parsed as https on port 8080, which is not default, so it throws; "a.com:443" is
            // accepted with an empty Port.
            if (flag)
            {
                parsedUri.Host = stringBuilder2.ToString().ToLower();
                if (!uri.IsDefaultPort)
                {
                    throw new Exception("Incorrect URL.");
                }
                parsedUri.Port = string.Empty;
            }
            else
            {
                parsedUri.Host = (uri.Scheme + "://" + stringBuilder2).ToLower();
                parsedUri.Port = uri.Port.ToString();
            }
            parsedUri.PathAndQuery = uri.PathAndQuery!;
            if (!parsedUri.PathAndQuery.StartsWith('/'))
            {
                parsedUri.PathAndQuery.Insert(0, "/");
            }
            // Scheme-less input becomes "//" + host + path, e.g. "a.com/p?q" gives "//a.com/p?q".
            // Otherwise the else branch keeps whatever uri.ToString() has after the scheme, "://"
            // and host, such as the port, path and query.
            if (flag && string.IsNullOrEmpty(parsedUri.Port))
            {
                parsedUri.Url = "//" + parsedUri.Host;
                parsedUri.Url += parsedUri.PathAndQuery;
            }
            else
            {
                // The host's wildcards are put back in the address as well.
                parsedUri.Url = uri.Scheme + "://" + stringBuilder2 + uri.ToString().Substring(uri.Scheme.Length + 3 + uri.Host.Length);
            }
            return parsedUri;
        }
        /// <summary>
        /// The comparison ignores case, and only http and https count as a scheme here.
        /// </summary>
        public static bool HasUrlScheme(string url)
        {
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        public static bool UrlStartsWithDoubleSash(string url)
        {
            return url.StartsWith("//");
        }
        /// <summary>
        /// Empty, "0", "80" and "443" count as default here, but the int overload below accepts
        /// only 80 and 443, so 0 is not default there.
        /// </summary>
        public static bool IsDefaultPort(string port)
        {
            if (string.IsNullOrEmpty(port))
            {
                return true;
            }
            if (port == "0" || port == "80" || port == "443")
            {
                return true;
            }
            return false;
        }
        public static bool IsDefaultPort(int port)
        {
            if (port == 80 || port == 443)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every property starts as an empty string, so none is null even before SplitUri fills it.
        /// </summary>
        public class ParsedUri
        {
            public string Url { get; set; } = string.Empty;

            public string Host { get; set; } = string.Empty;
            public string Port { get; set; } = string.Empty;
            public string PathAndQuery { get; set; } = string.Empty;
        }
    }
}

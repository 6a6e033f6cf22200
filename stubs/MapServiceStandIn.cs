// Stand-in for the map service's IP-location API (https://api.map.baidu.com/location/ip), which
// these machines can't reach. Registered with WebRequest.RegisterPrefix, it answers requests in
// process as the service does: it checks the ak and the sn signature, then reports the location
// it was made with. No network is used.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Evritra.Voice.Stubs
{
    public class MapServiceStandIn : IWebRequestCreate
    {
        public const string Prefix = "https://api.map.baidu.com/";

        private readonly IDictionary<string, string> _keys;
        private readonly object _location;
        private int _requestCount;

        /// <param name="keys">the key pairs it knows, ak to sk</param>
        public MapServiceStandIn(IDictionary<string, string> keys, string province, string city, string district)
        {
            _keys = keys;
            _location = new { address_detail = new { province, city, district } };
        }

        /// <summary>
        /// How many requests it has answered.
        /// </summary>
        public int RequestCount
        {
            get { return _requestCount; }
        }

        public WebRequest Create(Uri uri)
        {
            return new Request(this, uri);
        }

        /// <summary>
        /// The service's answer: the location for a known ak with a good sn, else a non-zero
        /// status and a message.
        /// </summary>
        private string Answer(Uri uri)
        {
            Interlocked.Increment(ref _requestCount);
            var parameters = uri.Query.TrimStart('?').Split('&').Where(p => p.Length > 0).ToList();
            string ak = Value(parameters, "ak"), sn = Value(parameters, "sn");

            string sk;
            if (ak == null || !_keys.TryGetValue(ak, out sk))
            {
                return JsonConvert.SerializeObject(new { status = 200, message = "APP does not exist, AK is wrong" });
            }
            string query = string.Join("&", parameters.Where(p => !p.StartsWith("sn=")));
            if (sn != Md5Hex(Encode(uri.AbsolutePath + "?" + query + sk)))
            {
                return JsonConvert.SerializeObject(new { status = 211, message = "APP SN check failed" });
            }
            return JsonConvert.SerializeObject(new { status = 0, content = _location });
        }

        private static string Value(IEnumerable<string> parameters, string name)
        {
            string pair = parameters.FirstOrDefault(p => p.StartsWith(name + "="));
            return pair == null ? null : Uri.UnescapeDataString(pair.Substring(name.Length + 1));
        }

        /// <summary>
        /// The service's URL encoding: letters, digits and "-_." stay, a space becomes '+', every
        /// other UTF-8 byte becomes %XX in uppercase.
        /// </summary>
        private static string Encode(string text)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        private static string Md5Hex(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private class Request : WebRequest
        {
            private readonly MapServiceStandIn _service;
            private readonly Uri _uri;

            public Request(MapServiceStandIn service, Uri uri)
            {
                _service = service;
                _uri = uri;
            }

            public override string Method { get; set; } = "GET";
            public override int Timeout { get; set; }
            public override Uri RequestUri => _uri;

            public override WebResponse GetResponse()
            {
                return new Response(_uri, Encoding.UTF8.GetBytes(_service.Answer(_uri)));
            }
        }

        private class Response : WebResponse
        {
            private readonly Uri _uri;
            private readonly byte[] _body;

            public Response(Uri uri, byte[] body)
            {
                _uri = uri;
                _body = body;
            }

            public override Uri ResponseUri => _uri;
            public override long ContentLength { get => _body.Length; set { } }
            public override string ContentType { get => "application/json"; set { } }
            public override Stream GetResponseStream() => new MemoryStream(_body, false);
            public override void Close() { }
        }
    }
}

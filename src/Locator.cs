/*
 * Looks up the machine's province, city and district by IP through a signed HTTP location service,
 * and keeps the first good answer for the life of the process. GetCurrentLocation answers from
 * that cache when it is set. Otherwise GetLocation starts a task that tries each ak/sk pair in
 * turn and signs each request with CaculateAKSN, which builds the query with HttpBuildQuery,
 * escapes it with UrlEncodeBaidu and hashes it with MD5. The task parses the JSON reply and calls
 * the callback once, with the found location or, when no pair succeeds, with an empty
 * LocationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System.Threading;
using System.Net;
using System.Net.Http;

using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using Evritra.VoiceClientPlugin;

namespace Evritra.Voice.Common
{

    public class Locator
    {
        /// <summary>
        /// Double-checked lock on _lock: the outer test skips locking once the instance exists, and
        /// the inner one stops two threads that both saw null from each building a Locator.
        /// </summary>
        public static Locator Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new Locator();
                    }
                }

                return _instance;
            }
        }

        private Locator()
        {
        }


        private ManualResetEvent allDone = new ManualResetEvent(false);

        /// <summary>
        /// Each entry is an ak (key) with its sk (value); GetLocation tries them in enumeration
        /// order and stops at the first that yields a location.
        /// </summary>
        private Dictionary<string, string> AKSNMap = new Dictionary<string, string>
        {
             {"YOUR_MAP_SERVICE_AK", "YOUR_MAP_SERVICE_SK"} 
        };

        /// <summary>
        /// Nothing guards _location, so calls made before the first lookup finishes each start
        /// their own request; after a success, later calls get the cached value on the caller's own
        /// thread.
        /// </summary>
        public void GetCurrentLocation(Action<LocationInfo> callback)
        {
            if (_location == null)
            {
                GetLocation(callback);
            }
            else
            {
                if (callback != null)
                {
                    callback((LocationInfo)_location);
                }
            }
        }

        private void GetLocation(Action<LocationInfo> callback)
        {
            Logger.Instance.Info("Locator", "GetLocation", "GetLocation begin.");

            // The task is started only at the end, so GetLocation returns at once and the callback
            // runs inside the task.
            Task t = new Task(() =>
            {
                // Set once the callback has the location, so that an exception it throws is not
                // taken for a failed lookup and the callback is not called again.
                bool answered = false;
                // A key whose request throws, or whose reply has a nonzero status, falls through
                // to the next key; only thrown exceptions are logged.
                foreach (var aksn in AKSNMap)
                {
                    try
                    {
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Add("ak", aksn.Key);

                        string result = "";
                        JObject jObj = null;

                        // The signed query holds the same single ak parameter the URL carries; a
                        // new URL parameter must also go into dic, in the same order.
                        string sn = CaculateAKSN(aksn.Key, aksn.Value, "/location/ip", dic);
                        string url = GetLocationURL + "?ak=" + aksn.Key + "&sn=" + sn;
                        var request = WebRequest.Create(url);
                        request.Method = "GET";
                        request.Timeout = 10000;
                        using (WebResponse wr = request.GetResponse())
                        {
                            using (StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.Default))
                            {
                                result = sr.ReadToEnd();
                                sr.Close();
                            }

                            jObj = JObject.Parse(result);
                            wr.Close();
                        }

                        if (jObj != null && (int)(jObj["status"]) == 0)
                        {
                            LocationInfo info = new LocationInfo();
                            // Missing content or address_detail nodes make these lookups throw,
                            // which the catch treats like any other failed key.
                            info.Province = jObj["content"]["address_detail"]["province"].ToString();
                            info.City = jObj["content"]["address_detail"]["city"].ToString();
                            info.Area = jObj["content"]["address_detail"]["district"].ToString();

                            // Cached before the callback, so a GetCurrentLocation call made from
                            // inside the callback already sees it.
                            _location = info;
                            Logger.Instance.Info("Locator", "GetLocation", "Province is {0} City is {1}, area is {2}.", info.Province, info.City, info.Area);

                            if (callback != null)
                            {
                                answered = true;
                                callback(info);
                            }
                            return;
                        }
                    }
                    catch (Exception e) when (!answered)
                    {
                        Logger.Instance.Error("Locator", "GetLocation", "GetLocation with {0} failed for {1}.", aksn.Key, e.Message);
                    }
                }

                // Reached only when no key succeeded; this empty result is not cached, so the next
                // GetCurrentLocation asks the service again.
                if(callback != null)
                {
                    callback(new LocationInfo());
                }
            });

            t.Start();

            return;
        }

        // 获取AKSN值
        /// <param name="url">不用带域名，比如：/direction/v1/routematrix</param>
        /// <param name="querystring_arrays">所有需要传递的参数，拼接成url的时候，顺序按照参数的传进去的顺序，如果有ak的话，ak也放在第一</param>
        public string CaculateAKSN(string ak, string sk, string url, IDictionary<string, string> querystring_arrays)
        {

            // With ak A, sk S and url /location/ip, the query is ak=A. The string
            // /location/ip?ak=AS has sk appended with no separator, is escaped to
            // %2Flocation%2Fip%3Fak%3DAS, and its lowercase MD5 hex is the sn. Keys and values are
            // escaped here and again inside the whole string, so a space becomes + and then %2B.
            string querystring = HttpBuildQuery(querystring_arrays);
            string sn = UrlEncodeBaidu(url + "?" + querystring + sk);
            return MD5(sn);
        }


        private string UrlEncodeBaidu(string str)
        {
            // 先使用系统的编码，这样会造成部分特殊字符不编码的问题
            str = HttpUtility.UrlEncode(str);
            // 将原来小写的转换为大写的
            var bytes = Encoding.ASCII.GetBytes(str);
            // HttpUtility.UrlEncode writes escapes in lowercase hex, and this loop raises the two
            // characters after each % to uppercase, so %2f becomes %2F. Digits lie below 0x61 and
            // stay unchanged.
            for (var i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 0x25)
                {
                    if (bytes[i + 1] >= 0x61)
                    {
                        bytes[i + 1] = (byte)(bytes[i + 1] - 0x20);
                    }

                    if (bytes[i + 2] >= 0x61)
                    {
                        bytes[i + 2] = (byte)(bytes[i + 2] - 0x20);
                    }
                    // Skips the two escape characters so they are not examined again as a possible
                    // %.
                    i = i + 2;
                }
            }
            return Encoding.ASCII.GetString(bytes);
        }

        private string HttpBuildQuery(IDictionary<string, string> querystring_arrays)
        {
            StringBuilder sb = new StringBuilder();
            // Pairs come out in the dictionary's enumeration order as key=value&, and the last &
            // is removed below, so {ak: A} gives ak=A.
            foreach (KeyValuePair<string, string> item in querystring_arrays)
            {
                sb.Append(UrlEncodeBaidu(item.Key));
                sb.Append("=");
                sb.Append(UrlEncodeBaidu(item.Value));
                sb.Append("&");
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        private static object _lock = new object();

        /// <summary>
        /// Hashes the UTF-8 bytes; BitConverter gives AB-0C-…, and removing the dashes and lowering
        /// gives ab0c…, 32 characters in all.
        /// </summary>
        string MD5(string queryString)
        {
            var data = Encoding.UTF8.GetBytes(queryString);
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(data);
                String sn = BitConverter.ToString(hash).Replace("-", "");
                md5.Dispose();
                return sn.ToLower();
            }
            catch
            {
                throw;
            }

        }

        private static Locator _instance;
        /// <summary>
        /// Null until a lookup succeeds; only a successful lookup sets it.
        /// </summary>
        private LocationInfo? _location;

        private const string GetLocationURL = "https://api.map.baidu.com/location/ip";
    }

}

/*
 * Gives collection and dictionary extension methods plus a Json.NET reader for the UI layer. The
 * ToObservableCollection overloads and Add copy items into an ObservableCollection, skipping null
 * items and treating a null source as empty. ToJson and ToUrlParameters turn a string-keyed
 * dictionary into a JSON or query-style string, and DeserializeByJsonNet parses JSON with
 * DateTimeConverter, which reads integer tokens as epoch milliseconds.
 */
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace Evritra.Voice.Common
{
    public static class ExtendMethods
    {
        /// <summary>
        /// A null source gives an empty collection, and null elements are dropped, so the count can
        /// be smaller than the source.
        /// </summary>
        public static ObservableCollection<TSource> ToObservableCollection<TSource>(this IEnumerable<TSource> sources)
        {
            var observableSources = new ObservableCollection<TSource>();
            if (sources != null)
            {
                foreach (var source in sources)
                {
                    if (source != null)
                    {
                        observableSources.Add(source);
                    }
                }
            }
            return observableSources;
        }

        /// <summary>
        /// Same copy as the general overload, for a single LINQ group keyed by string; the key is
        /// not kept.
        /// </summary>
        public static ObservableCollection<TSource> ToObservableCollection<TSource>(this IGrouping<string, TSource> sources)
        {
            var observableSources = new ObservableCollection<TSource>();
            if (sources != null)
            {
                foreach (var source in sources)
                {
                    if (source != null)
                    {
                        observableSources.Add(source);
                    }
                }
            }
            return observableSources;
        }

        /// <summary>
        /// Same copy as the general overload; the ordering of the sorted source is kept.
        /// </summary>
        public static ObservableCollection<TSource> ToObservableCollection<TSource>(this IOrderedEnumerable<TSource> sources)
        {
            var observableSources = new ObservableCollection<TSource>();
            if (sources != null)
            {
                foreach (var source in sources)
                {
                    if (source != null)
                    {
                        observableSources.Add(source);
                    }
                }
            }
            return observableSources;
        }

        /// <summary>
        /// Same copy as the general overload, for lists.
        /// </summary>
        public static ObservableCollection<TSource> ToObservableCollection<TSource>(this IList<TSource> sources)
        {
            var observableSources = new ObservableCollection<TSource>();
            if (sources != null)
            {
                foreach (var source in sources)
                {
                    if (source != null)
                    {
                        observableSources.Add(source);
                    }
                }
            }
            return observableSources;
        }

        /// <summary>
        /// Appends non-null items from addSources in order and returns the same collection so calls
        /// can be chained; each item raises its own change notification.
        /// </summary>
        public static ObservableCollection<TSource> Add<TSource>(this ObservableCollection<TSource> sources, ObservableCollection<TSource> addSources)
        {
            if (addSources != null)
            {
                foreach (var s in addSources)
                {
                    if (s != null)
                    {
                        sources.Add(s);
                    }
                }
            }
            return sources;
        }

        public static string ToJson(this IDictionary<string, object> dictionary)
        {
            return JsonConvert.SerializeObject(dictionary);
        }

        /// <summary>
        /// Joins entries as key=value pairs separated by "&amp;", with no URL escaping; for example
        /// {a: 1, b: null} gives "a=1&amp;b=", since a null value becomes an empty text.
        /// </summary>
        public static string ToUrlParameters(this IDictionary<string, object> dictionary)
        {
            if (dictionary.Count <= 0)
            {
                return "";
            }
            string result = "";
            foreach (var item in dictionary)
            {
                // The result is empty only before the first entry, because every entry adds at
                // least "=", so this branch runs once.
                if (string.IsNullOrWhiteSpace(result))
                {
                    result = result + item.Key + "=" + item.Value?.ToString();
                }
                else
                {
                    result = result + "&" + item.Key + "=" + item.Value?.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Null or empty input and any parse failure both return default(T), so a caller cannot
        /// tell them apart by the result.
        /// </summary>
        public static T DeserializeByJsonNet<T>(this string json)
        {
            T result = default(T);
            if (string.IsNullOrEmpty(json)) return result;

            try
            {
                // Parses with the shared DateTimeConverter so epoch-millisecond numbers can fill
                // DateTime members.
                return JsonConvert.DeserializeObject<T>(json, DateTimeConverter.Default);
            }
            catch (Exception)
            {
                Logger.Instance.Info("HttpRequest.cs", "DeserializeByJsonNet<T>", "Http response deserialize failed for {0}", result);
            }
            return result;
        }
    }

    internal class DateTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// One shared instance, passed by DeserializeByJsonNet.
        /// </summary>
        public static readonly DateTimeConverter Default = new DateTimeConverter();

        /// <summary>
        /// The epoch in UTC; each value is converted to local time with the offset of its own date.
        /// For example, 86400000 becomes 1970-01-02 00:00 UTC in local time.
        /// </summary>
        private static readonly DateTime _BeginTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Json.NET reports JSON integers as long, so any integer token is read as milliseconds
            // since the epoch; strings and other tokens go to the ISO date parsing of the base
            // class.
            if (reader.ValueType == typeof(long))
            {
                return _BeginTime.AddMilliseconds((long)reader.Value).ToLocalTime();
            }
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}

/*
 * Turns time markers of the form #-#time:...#-# inside message text into the current culture's
 * short date and short time. GetTimeProtocolFormatText runs three passes, HH:mm, then month and
 * day, then year, month and day, each replacing only matches of its own pattern through a
 * MatchEvaluator. A marker that fails to parse is left as written, and blank input comes back as
 * an empty string. IsTimeProtocol only tests for any #-#key:value#-# marker, time or not.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Evritra.Voice.Common
{
    public static class LocalDateTimeHelper
    {
        private const string _ClassName = "LocalDateTimeHelper";
        /// <summary>
        /// Accepts any lowercase key with 1 to 16 value characters, so non-time markers match too.
        /// </summary>
        private const string _HintProtocolTimePattern = @"(#-#[a-z]{1,}:[\w\W]{1,16}#-#)";
        private const string _HHmmTimePattern = @"(#-#time:[\d]{2}[:][\d]{2}#-#)";
        private const string _MMDDHHmmPattern = @"(#-#time:[\d]{1,2}月[\d]{1,2}日[\d]{2}[:][\d]{2}#-#)";
        private const string _YYYYMMDDHHmmPattern = @"#-#time:[\d]{4}年[\d]{1,2}月[\d]{1,2}日[\d]{2}[:][\d]{2}#-#";

        public static bool IsTimeProtocol(string message)
        {
            if (message == null)
            {
                return false;
            }

            return Regex.IsMatch(message, _HintProtocolTimePattern);
        }

        public static string GetTimeProtocolFormatText(string message)
        {
            // Each pass returns "" for blank text, so null or whitespace input gives an empty
            // string from the whole chain.
            return GetYYYYMMDDHHMMTimeFormatText(GetMMDDHHMMTimeFormatText(GetHHMMTimeFormatText(message)));
        }

        public static string GetHHMMTimeFormatText(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "";
            }
            MatchEvaluator me = new MatchEvaluator(HHMMTimeFormat);
            return Regex.Replace(message, _HHmmTimePattern, me);
        }

        public static string GetMMDDHHMMTimeFormatText(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "";
            }
            MatchEvaluator me = new MatchEvaluator(MMDDHHMMTimeFormat);
            return Regex.Replace(message, _MMDDHHmmPattern, me);
        }

        public static string GetYYYYMMDDHHMMTimeFormatText(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "";
            }
            MatchEvaluator me = new MatchEvaluator(YYYYMMDDHHMMTimeFormat);
            return Regex.Replace(message, _YYYYMMDDHHmmPattern, me);
        }

        private static string HHMMTimeFormat(Match match)
        {
            // Skips the three-character #-# prefix to read the four-letter key; the patterns
            // already require "time".
            string timeKey = match.Value.Substring(3, 4);
            string timeText = string.Empty;
            if ("time" == timeKey)
            {
                try
                {
                    // Offset 8 skips "#-#time:"; for #-#time:09:30#-# the five characters are
                    // 09:30.
                    string time = match.Value.Substring(8, 5);
                    // A bare HH:mm is parsed as today's date, so the output shows today's date
                    // along with the time. The marker holds local time, so nothing is shifted.
                    DateTime dt = DateTime.Parse(time, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal);
                    // Two spaces separate date and time, both in the current culture's short
                    // formats; a bare HH:mm takes today's date.
                    timeText = (dt.ToShortDateString() + "  " + dt.ToShortTimeString());
                }
                catch
                {
                    // Keeps the raw marker in the text when parsing fails, for example 25:99.
                    timeText = match.Value;
                    Logger.Instance.Error(_ClassName, "HHMMTimeFormat parser error");
                }
            }
            return timeText;
        }

        private static string MMDDHHMMTimeFormat(Match match)
        {
            string timeKey = match.Value.Substring(3, 4);
            string timeText = string.Empty;
            if ("time" == timeKey)
            {
                try
                {
                    // Length minus the 8-character prefix and 3-character suffix;
                    // #-#time:5月6日09:30#-# is 20 long, giving the 9 characters 5月6日09:30.
                    int targetLength = match.Value.Length - 11;
                    string time = match.Value.Substring(8, targetLength);
                    // Whether the 月 and 日 text parses depends on the current culture; where it
                    // does not, the catch keeps the marker.
                    DateTime dt = DateTime.Parse(time, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal);
                    timeText = (dt.ToShortDateString() + "  " + dt.ToShortTimeString());
                }
                catch
                {
                    timeText = match.Value;
                    Logger.Instance.Error(_ClassName, "MMDDHHMMTimeFormat parser error");
                }
            }
            return timeText;
        }

        private static string YYYYMMDDHHMMTimeFormat(Match match)
        {
            string timeKey = match.Value.Substring(3, 4);
            string timeText = string.Empty;
            if ("time" == timeKey)
            {
                try
                {
                    // #-#time:2024年5月6日09:30#-# is 25 long, so 14 characters, 2024年5月6日09:30, are
                    // parsed.
                    int targetLength = match.Value.Length - 11;
                    string time = match.Value.Substring(8, targetLength);
                    DateTime dt = DateTime.Parse(time, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal);
                    timeText = (dt.ToShortDateString() + "  " + dt.ToShortTimeString());
                }
                catch
                {
                    timeText = match.Value;
                    Logger.Instance.Error(_ClassName, "YYYYMMDDHHMMTimeFormat parser error");
                }
            }
            return timeText;
        }
    }
}

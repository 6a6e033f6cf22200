using System.Globalization;

namespace Evritra.Voice.Localization
{
    public static class CultureInfoManager
    {
        private static CultureInfo _currentUICulture;

        /// <summary>
        /// The culture the assistant shows its texts in: the thread's UI culture until one is set.
        /// </summary>
        public static CultureInfo CurrentUICulture
        {
            get { return _currentUICulture ?? CultureInfo.CurrentUICulture; }
            set { _currentUICulture = value; }
        }
    }
}

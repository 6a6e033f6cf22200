/*
 * Holds one process-wide configuration front end that forwards section and key reads and writes,
 * including a separate notification store, to a ClientConfigureBase backend. Init installs the
 * backend. Until Init runs, every read returns the caller's default, writes are dropped and
 * SectionExists reports false.
 */
namespace Evritra.Voice.Common
{
    public class ClientConfigManager
    {
        private static readonly string ClassName = "ClientConfigManager";
        static readonly object _sLock = new object();
        /// <summary>
        /// Created lazily by Instance; the lock object serializes that first creation.
        /// </summary>
        static ClientConfigManager _sInstance;

        /// <summary>
        /// Null until Init; every forwarding method checks it before use.
        /// </summary>
        private ClientConfigureBase _clientConfigure;

        public string ClientChannel { get; set; }

        private ClientConfigManager()
        {

        }

        public static ClientConfigManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        // Checked again under the lock so two threads that both saw null outside
                        // it do not each build an instance.
                        if (_sInstance == null)
                        {
                            _sInstance = new ClientConfigManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Each call builds and initializes a fresh ClientConfigureWin32 and replaces whatever
        /// backend was set before.
        /// </summary>
        public void Init()
        {
            _clientConfigure = new ClientConfigureWin32();
            _clientConfigure.Init();
            Logger.Instance.Info(ClassName, "Init", "ClientConfigureWin32");
        }

        public string Read(string section, string key, string defaultVal = null, bool isRegistry = false)
        {
            if (_clientConfigure != null)
            {
                return _clientConfigure.Read(section, key, defaultVal, isRegistry);
            }
            else
            {
                return defaultVal;
            }
        }

        public void Write(string section, string key, string value, bool isRegistry = false)
        {
            if (_clientConfigure != null)
            {
                _clientConfigure.Write(section, key, value, isRegistry);
            }
        }

        public string ReadNotification(string section, string key, string defaultVal = null)
        {
            if (_clientConfigure != null)
            {
                defaultVal = _clientConfigure.ReadNotification(section, key, defaultVal);
            }
            return defaultVal;

        }
        public void WriteNotification(string section, string key, string value)
        {
            if (_clientConfigure != null)
            {
                _clientConfigure.WriteNotification(section, key,  value);
            }

        }

        public bool SectionExists(string section)
        {
            // Short-circuits so a missing backend yields false instead of a null dereference.
            return _clientConfigure != null && _clientConfigure.SectionExists(section);
        }
    }
}

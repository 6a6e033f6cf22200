/*
 * Defines the storage contract that ClientConfigManager forwards to: general keyed values, an
 * optional registry route, and a separate notification store grouped into sections.
 */
namespace Evritra.Voice.Common
{
    public abstract class ClientConfigureBase
    {
        public abstract void Init();
        public abstract string Read(string section, string key, string defaultVal = null, bool isRegistry = false);
        public abstract void Write(string section, string key, string value, bool isRegistry = false);
        public abstract string ReadNotification(string section, string key, string defaultVal = null);
        public abstract void WriteNotification(string section, string key, string value);
        public abstract bool SectionExists(string section);
    }
}

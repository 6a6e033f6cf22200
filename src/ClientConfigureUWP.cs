/*
 * Stores client settings in the app's local application data. Ordinary values go in the root
 * settings container under a name built from section and key. Values flagged as registry go
 * through RegistryManager's auto-startup calls. Notification values live in a Notification
 * sub-container that holds one child container per section. Init creates that sub-container and
 * must run before any notification method or SectionExists.
 */
using System;
using Windows.Storage;

namespace Evritra.Voice.Common
{
    public class ClientConfigureUWP : ClientConfigureBase
    {
        /// <summary>
        /// Taken from the current application's data when the instance is constructed.
        /// </summary>
        ApplicationDataContainer _localSettings = ApplicationData.Current.LocalSettings;
        ApplicationDataContainer _notificationContainer;

        public override void Init()
        {
            _notificationContainer = _localSettings.CreateContainer("Notification", ApplicationDataCreateDisposition.Always);
        }

        public override string Read(string section, string key, string defaultVal = null, bool isRegistry = false)
        {
            if (isRegistry)
            {
                // The section is ignored on this route; only the key and the default reach
                // RegistryManager.
                return RegistryManager.GetAutoStartup(key, defaultVal);
            }
            else
            {
                // Section and key are joined with no separator, so section setting and key
                // AutoStartup share the single name settingAutoStartup. A stored null returns
                // null, not the default.
                if (_localSettings.Values.ContainsKey(section+key))
                {
                    return _localSettings.Values[section + key] == null ? null : _localSettings.Values[section + key].ToString();
                }
                else
                {
                    return defaultVal;
                }

            }
        }

        public override void Write(string section, string key, string value, bool isRegistry = false)
        {
            if (isRegistry)
            {
                RegistryManager.SetAutoStartup(key, value);
            }
            else
            {
                _localSettings.Values[section+key] = value;
            }

        }
        public override void WriteNotification(string section, string key,  string value)
        {

            try
            {
                if (_notificationContainer.Containers.ContainsKey(section))
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        _notificationContainer.Containers[section].Values[key] = value;
                    }
                    else
                    {
                        // An empty or null key deletes the whole section container together with
                        // all its values.
                        _notificationContainer.DeleteContainer(section);
                    }
                }
                else if (!string.IsNullOrEmpty(key))
                {
                    // A missing section is created only when there is a key to store; a missing
                    // section with no key leaves the store unchanged.
                    var containerMachine = _notificationContainer.CreateContainer(section,
                    ApplicationDataCreateDisposition.Always);
                    containerMachine.Values[key] = value;
                }

            }
            catch (Exception exp)
            {
                Logger.Instance.Error("ClientConfigManager", "WriteNotification", "Failed for " + exp.Message);
            }
        }
        public override string ReadNotification(string section, string key, string defaultVal = null)
        {
            if (string.IsNullOrEmpty(section))
            {
                // With no section, every section name is appended to the default, each followed by
                // a NUL character; with sections A and B and a null default the result is A\0B\0.
                foreach (string containerName in _notificationContainer.Containers.Keys)
                {
                    defaultVal += containerName + "\0";
                }
            }
            else
            {
                if (_notificationContainer.Containers.ContainsKey(section))
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (_notificationContainer.Containers[section].Values.ContainsKey(key))
                        {
                            defaultVal = _notificationContainer.Containers[section].Values[key].ToString();
                        }
                    }
                }
            }
            
           return defaultVal;
        }
        public override bool SectionExists(string section)
        {
            return _notificationContainer.Containers.ContainsKey(section);
        }
    }
}

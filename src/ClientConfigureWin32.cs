using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Desktop backend: settings and notifications in two INI files ([section], key=value) under
    /// LocalApplicationData\Evritra, so they are kept across runs. Section and key names are
    /// matched ignoring case, as in Windows' profile files.
    /// </summary>
    public class ClientConfigureWin32 : ClientConfigureBase
    {
        private static readonly object _fileLock = new object();
        private string _settingFile;
        private string _notificationFile;

        public override void Init()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra");
            Directory.CreateDirectory(folder);
            _settingFile = Path.Combine(folder, "ClientConfig.ini");
            _notificationFile = Path.Combine(folder, "Notification.ini");
        }

        public override string Read(string section, string key, string defaultVal = null, bool isRegistry = false)
        {
            if (isRegistry)
            {
                // As in the UWP backend, registry mode reads only the auto-startup entry named by
                // key.
                return RegistryManager.GetAutoStartup(key, defaultVal);
            }
            return ReadValue(_settingFile, section, key, defaultVal);
        }

        public override void Write(string section, string key, string value, bool isRegistry = false)
        {
            if (isRegistry)
            {
                RegistryManager.SetAutoStartup(key, value);
            }
            else
            {
                WriteValue(_settingFile, section, key, value);
            }
        }

        public override string ReadNotification(string section, string key, string defaultVal = null)
        {
            // An empty section appends every section name plus "\0" to defaultVal.
            if (string.IsNullOrEmpty(section))
            {
                foreach (string sectionName in Load(_notificationFile).Keys)
                {
                    defaultVal += sectionName + "\0";
                }
                return defaultVal;
            }
            return string.IsNullOrEmpty(key) ? defaultVal : ReadValue(_notificationFile, section, key, defaultVal);
        }

        public override void WriteNotification(string section, string key, string value)
        {
            // An empty key deletes the whole section.
            WriteValue(_notificationFile, section, key, value);
        }

        public override bool SectionExists(string section)
        {
            return section != null && Load(_notificationFile).ContainsKey(section);
        }

        private string ReadValue(string file, string section, string key, string defaultVal)
        {
            Dictionary<string, string> keys;
            string value;
            if (section != null && key != null && Load(file).TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultVal;
        }

        private void WriteValue(string file, string section, string key, string value)
        {
            try
            {
                lock (_fileLock)
                {
                    var sections = Load(file);
                    if (string.IsNullOrEmpty(key))
                    {
                        sections.Remove(section);
                    }
                    else
                    {
                        Dictionary<string, string> keys;
                        if (!sections.TryGetValue(section, out keys))
                        {
                            keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            sections.Add(section, keys);
                        }
                        keys[key] = value;
                    }

                    var text = new StringBuilder();
                    foreach (var item in sections)
                    {
                        text.Append("[" + item.Key + "]\r\n");
                        foreach (var pair in item.Value)
                        {
                            text.Append(pair.Key + "=" + pair.Value + "\r\n");
                        }
                    }
                    File.WriteAllText(file, text.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception exp)
            {
                // As in the UWP backend, errors are logged and the caller is not told.
                Logger.Instance.Error("ClientConfigureWin32", "WriteValue", "Failed for " + exp.Message);
            }
        }

        /// <summary>
        /// The file's sections in file order; a missing or unreadable file has none.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> Load(string file)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                lock (_fileLock)
                {
                    if (!File.Exists(file))
                    {
                        return sections;
                    }

                    Dictionary<string, string> keys = null;
                    foreach (string line in File.ReadAllLines(file, Encoding.UTF8).Select(l => l.Trim()))
                    {
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            string name = line.Substring(1, line.Length - 2);
                            if (!sections.TryGetValue(name, out keys))
                            {
                                keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                sections.Add(name, keys);
                            }
                        }
                        else if (keys != null && line.IndexOf('=') > 0)
                        {
                            int pos = line.IndexOf('=');
                            keys[line.Substring(0, pos)] = line.Substring(pos + 1);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.Error("ClientConfigureWin32", "Load", "Failed for " + exp.Message);
            }
            return sections;
        }
    }
}

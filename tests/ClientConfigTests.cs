using Evritra.Voice.Common;
using System;
using Xunit;

namespace Evritra.Voice.Common.Tests
{
    public class ClientConfigTests
    {
        /// <summary>
        /// The contract both backends keep, run through the manager that the assistant uses.
        /// </summary>
        private static void CheckContract(Func<string, string, string, bool, string> read, Action<string, string, string, bool> write,
            Func<string, string, string, string> readNotification, Action<string, string, string> writeNotification, Func<string, bool> sectionExists)
        {
            string unique = Guid.NewGuid().ToString("N");
            string section = "s" + unique;

            write(section, ConfigStrings.Key_Language, "zh-CN", false);
            Assert.Equal("zh-CN", read(section, ConfigStrings.Key_Language, "en-US", false));
            Assert.Equal("en-US", read(section, "missing" + unique, "en-US", false));

            write(section, "reg" + unique, "1", true);
            Assert.Equal("1", read("any section", "reg" + unique, "0", true));
            Assert.Equal("0", read(section, "regmissing" + unique, "0", true));

            string first = "n1" + unique, second = "n2" + unique;
            writeNotification(first, "title", "Meeting");
            writeNotification(second, "title", "Update");
            Assert.Equal("Meeting", readNotification(first, "title", null));
            Assert.Equal("none", readNotification(first, "body", "none"));
            Assert.Contains(first + "\0", readNotification("", null, null));
            Assert.Contains(second + "\0", readNotification("", null, null));
            Assert.True(sectionExists(first));

            writeNotification(first, "", null);
            Assert.False(sectionExists(first));
            Assert.True(sectionExists(second));
            Assert.Equal("gone", readNotification(first, "title", "gone"));
            writeNotification(second, null, null);
        }

        [Fact]
        public void ManagerKeepsSettingsAndNotificationsInTheDesktopBackend()
        {
            var manager = ClientConfigManager.Instance;
            manager.Init();
            CheckContract(manager.Read, manager.Write, manager.ReadNotification, manager.WriteNotification, manager.SectionExists);

            // A new backend reads what an earlier one wrote.
            string section = ConfigStrings.SettingSection + Guid.NewGuid().ToString("N");
            manager.Write(section, ConfigStrings.Key_AutoSaveRecording, "true");
            manager.Init();
            Assert.Equal("true", manager.Read(section, ConfigStrings.Key_AutoSaveRecording, "false"));
        }

        [Fact]
        public void UwpBackendKeepsTheSameContract()
        {
            var uwp = new ClientConfigureUWP();
            uwp.Init();
            CheckContract(uwp.Read, uwp.Write, uwp.ReadNotification, uwp.WriteNotification, uwp.SectionExists);
        }
    }
}

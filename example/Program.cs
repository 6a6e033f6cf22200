using Evritra.Voice.Common;
using Evritra.Voice.Stubs;
using Evritra.VoiceClientPlugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Evritra.Voice.Common.Example
{
    /// <summary>
    /// Uses the library as the assistant does: log, settings, a time marker, the audio devices and
    /// the location (over the map-service stand-in).
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            string logFile = Path.Combine(Path.GetTempPath(), "evritra-example.log");
            Logger.Instance.LoadConfig2(logFile, "Example", "INFO");
            Logger.Instance.Info("Program", "Main", "Example started");
            Console.WriteLine("Log: " + logFile);

            ClientConfigManager.Instance.Init();
            ClientConfigManager.Instance.Write(ConfigStrings.SettingSection, ConfigStrings.Key_Language, "en-US");
            Console.WriteLine("Setting {0}/{1}: {2}", ConfigStrings.SettingSection, ConfigStrings.Key_Language,
                ClientConfigManager.Instance.Read(ConfigStrings.SettingSection, ConfigStrings.Key_Language));

            Console.WriteLine("Reminder: " + LocalDateTimeHelper.GetTimeProtocolFormatText("Team meeting at #-#time:09:30#-#"));

            foreach (var device in CoreAudioWrapper.GetLoopbackDeviceList())
            {
                Console.WriteLine("Speaker: {0}{1}", device.DeviceName, device.IsDefaultDevice ? " (default)" : "");
            }
            foreach (var device in CoreAudioWrapper.GetCaptureDeviceList())
            {
                Console.WriteLine("Microphone: {0}{1}", device.DeviceName, device.IsDefaultDevice ? " (default)" : "");
            }
            Console.WriteLine("Master volume: " + CoreAudioWrapper.GetVolume());

            WebRequest.RegisterPrefix(MapServiceStandIn.Prefix, new MapServiceStandIn(
                new Dictionary<string, string> { { "YOUR_MAP_SERVICE_AK", "YOUR_MAP_SERVICE_SK" } }, "Guangdong", "Shenzhen", "Nanshan"));
            var location = new TaskCompletionSource<LocationInfo>();
            Locator.Instance.GetCurrentLocation(info => location.SetResult(info));
            if (!location.Task.Wait(TimeSpan.FromSeconds(30)) || location.Task.Result.City == null)
            {
                Console.WriteLine("Location: not found");
                return 1;
            }
            Console.WriteLine("Location: {0}, {1}, {2}", location.Task.Result.Province, location.Task.Result.City, location.Task.Result.Area);
            return 0;
        }
    }
}

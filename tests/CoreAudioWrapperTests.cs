using Evritra.Voice.DataModels.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Evritra.Voice.Common.Tests
{
    /// <summary>
    /// CoreAudioWrapper over the native Core Audio stand-in and its device file
    /// (stubs/native/coreaudio-devices.txt). The wrapper's state is static, so these tests run one
    /// at a time, and each puts back what it changes.
    /// </summary>
    public class CoreAudioWrapperTests
    {
        private const string Speakers = "{0.0.0.00000000}.{5d1c9e2a-6b7f-4c3d-8e9f-0a1b2c3d4e01}";
        private const string Headphones = "{0.0.0.00000000}.{5d1c9e2a-6b7f-4c3d-8e9f-0a1b2c3d4e02}";
        private const string DigitalOutput = "{0.0.0.00000000}.{5d1c9e2a-6b7f-4c3d-8e9f-0a1b2c3d4e03}";
        private const string Microphone = "{0.0.1.00000000}.{7a2b3c4d-5e6f-4a7b-8c9d-0e1f2a3b4c01}";
        private const string LineIn = "{0.0.1.00000000}.{7a2b3c4d-5e6f-4a7b-8c9d-0e1f2a3b4c02}";
        private const string OwnSession = "Evritra Voice Tests";
        private const string SystemSounds = @"@%SystemRoot%\System32\AudioSrv.Dll,-202";

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CoreAudioStandIn_SetEndpointState(string deviceId, uint state);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CoreAudioStandIn_AddSession(string endpointId, uint pid, string displayName, string identifier, bool active);

        private readonly BlockingCollection<KeyValuePair<uint, JObject>> _events = new BlockingCollection<KeyValuePair<uint, JObject>>();

        /// <summary>
        /// This process starts playing on the speakers, as the assistant does when it speaks.
        /// </summary>
        static CoreAudioWrapperTests()
        {
            var process = Process.GetCurrentProcess();
            string identifier = Speakers + @"|\Device\HarddiskVolume3\Program Files\Evritra\" + process.MainModule.ModuleName + "%b{00000000-0000-0000-0000-000000000000}";
            Assert.Equal(0, CoreAudioStandIn_AddSession(Speakers, (uint)process.Id, OwnSession, identifier, true));
        }

        private void OnAudioEvent(uint eventHandle, string data)
        {
            _events.Add(new KeyValuePair<uint, JObject>(eventHandle, JObject.Parse(data)));
        }

        /// <summary>
        /// Waits for an event of the kind whose data passes match, passing over others.
        /// </summary>
        private JObject WaitForEvent(uint eventHandle, Func<JObject, bool> match)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (_events.TryTake(out var item, TimeSpan.FromSeconds(Math.Max(0, (deadline - DateTime.UtcNow).TotalSeconds))))
            {
                if (item.Key == eventHandle && match(item.Value))
                {
                    return item.Value;
                }
            }
            throw new TimeoutException("no event " + eventHandle);
        }

        private static JObject DeviceEvent(string deviceId, string status)
        {
            return new JObject { ["device_id"] = deviceId, ["device_status"] = status };
        }

        private void WaitForDeviceEvent(string deviceId, string status)
        {
            Assert.Equal(DeviceEvent(deviceId, status), WaitForEvent(1, e => (string)e["device_id"] == deviceId), JToken.EqualityComparer);
        }

        [Fact]
        public void ListsTheActiveEndpointsWithIconsAndTheDefault()
        {
            var speakers = CoreAudioWrapper.GetLoopbackDeviceList();
            Assert.Equal(new[] { Speakers, Headphones }, speakers.Select(d => d.DeviceID));
            Assert.Equal(new[] { "Speakers (Stand-in High Definition Audio)", "Headphones (Stand-in USB Audio)" }, speakers.Select(d => d.DeviceName));
            Assert.Equal(new[] { "3010", "3051" }, speakers.Select(d => d.DeviceIcon));
            Assert.Equal(new[] { true, false }, speakers.Select(d => d.IsDefaultDevice));

            List<SoundDevice> mics = CoreAudioWrapper.GetCaptureDeviceList();
            Assert.Equal(new[] { Microphone, LineIn }, mics.Select(d => d.DeviceID));
            Assert.Equal(new[] { "3020", "0" }, mics.Select(d => d.DeviceIcon));
            Assert.Equal(new[] { true, false }, mics.Select(d => d.IsDefaultDevice));

            Assert.Equal(Speakers, CoreAudioWrapper.GetDefaultLoopbackDevice());
            Assert.True(CoreAudioWrapper.IsFindSpeakerDevice(Headphones));
            Assert.False(CoreAudioWrapper.IsFindSpeakerDevice(DigitalOutput));
            Assert.True(CoreAudioWrapper.IsFindMicDevice(LineIn));
            Assert.False(CoreAudioWrapper.IsFindMicDevice(Speakers));
            Assert.True(CoreAudioWrapper.IsMicAvailable());
            Assert.True(CoreAudioWrapper.IsSpeakerAvailable());
            CoreAudioWrapper.QueryCaptureSession();
        }

        [Fact]
        public void SetsAndReadsVolumesAndMutes()
        {
            int volume = CoreAudioWrapper.GetVolume(), micVolume = CoreAudioWrapper.GetMicVolume();
            try
            {
                CoreAudioWrapper.SetVolume(150);
                Assert.Equal(100, CoreAudioWrapper.GetVolume());
                CoreAudioWrapper.SetVolume(37);
                Assert.Equal(37, CoreAudioWrapper.GetVolume());
                CoreAudioWrapper.SetMicVolume(-5);
                Assert.Equal(0, CoreAudioWrapper.GetMicVolume());
                CoreAudioWrapper.SetMicVolume(64);
                Assert.Equal(64, CoreAudioWrapper.GetMicVolume());

                CoreAudioWrapper.SetMute(true);
                Assert.True(CoreAudioWrapper.GetMute());
                CoreAudioWrapper.SetMicMute(true);
                Assert.True(CoreAudioWrapper.GetMicMute());
                CoreAudioWrapper.SetMicMute(false);
                Assert.False(CoreAudioWrapper.GetMicMute());
            }
            finally
            {
                CoreAudioWrapper.SetMute(false);
                CoreAudioWrapper.SetVolume(volume);
                CoreAudioWrapper.SetMicVolume(micVolume);
            }
            Assert.False(CoreAudioWrapper.GetMute());
        }

        [Fact]
        public void SetsAndReadsEachProgramsVolumeAndMute()
        {
            Assert.Equal(80, Math.Round(CoreAudioWrapper.GetApplicationVolume("Music Player").Value));
            CoreAudioWrapper.SetApplicationVolume("music player", 25);
            Assert.Equal(25, Math.Round(CoreAudioWrapper.GetApplicationVolume("Music Player").Value));
            CoreAudioWrapper.SetApplicationVolume("Music Player", 80);

            Assert.False(CoreAudioWrapper.GetApplicationMute("Video Call"));
            CoreAudioWrapper.SetApplicationMute("Video Call", true);
            Assert.True(CoreAudioWrapper.GetApplicationMute("Video Call"));
            CoreAudioWrapper.SetApplicationMute("Video Call", false);

            Assert.Null(CoreAudioWrapper.GetApplicationVolume("No Such Program"));
            Assert.Null(CoreAudioWrapper.GetApplicationMute("No Such Program"));
        }

        [Fact]
        public void DucksOtherProgramsAndLeavesSystemSoundsAlone()
        {
            Func<string, double> volumeOf = name => Math.Round(CoreAudioWrapper.GetApplicationVolume(name).Value);
            CoreAudioWrapper.SetApplicationVolume(OwnSession, 50);
            try
            {
                Assert.True(CoreAudioWrapper.LowerAppsAudio());
                Assert.Equal(5, volumeOf("Music Player"));
                Assert.Equal(5, volumeOf("Video Call"));
                Assert.Equal(100, volumeOf(OwnSession));
                Assert.Equal(90, volumeOf(SystemSounds));
                // Only the default speakers' sessions are ducked.
                Assert.Equal(100, Math.Round(GetHeadphonesBrowserVolume()));

                Assert.True(CoreAudioWrapper.MuteAllVolume(true));
                Assert.True(CoreAudioWrapper.GetApplicationMute("Music Player"));
                Assert.True(CoreAudioWrapper.GetApplicationMute(OwnSession));
                Assert.False(CoreAudioWrapper.GetApplicationMute(SystemSounds));
                Assert.True(CoreAudioWrapper.MuteAllVolume(false));
                Assert.False(CoreAudioWrapper.GetApplicationMute("Music Player"));
            }
            finally
            {
                Assert.True(CoreAudioWrapper.ResumeAppsAudio());
            }
            Assert.Equal(100, volumeOf("Music Player"));
            Assert.Equal(100, volumeOf("Video Call"));
            Assert.Equal(90, volumeOf(SystemSounds));
            CoreAudioWrapper.SetApplicationVolume("Music Player", 80);
            CoreAudioWrapper.SetApplicationVolume("Video Call", 60);
        }

        /// <summary>
        /// GetApplicationVolume looks only at the default speakers, so the headphones' session is
        /// read with the speakers made the default for a moment.
        /// </summary>
        private static float GetHeadphonesBrowserVolume()
        {
            Assert.Equal(0, CoreAudioWrapper.SetDefaultEndpoint(Headphones));
            try
            {
                return CoreAudioWrapper.GetApplicationVolume("Browser").Value;
            }
            finally
            {
                Assert.Equal(0, CoreAudioWrapper.SetDefaultEndpoint(Speakers));
            }
        }

        [Fact]
        public void TellsWhetherAProgramIsPlaying()
        {
            Assert.True(CoreAudioWrapper.IsAudioActivity(null));
            Assert.True(CoreAudioWrapper.IsAudioActivity(new List<string> { "Evritra.NoSuchProgram", Process.GetCurrentProcess().ProcessName }));
            Assert.False(CoreAudioWrapper.IsAudioActivity(new List<string> { "Evritra.NoSuchProgram" }));
            Assert.False(CoreAudioWrapper.IsAudioActivity(new List<string>()));
        }

        [Fact]
        public void DeliversDeviceAndVolumeEvents()
        {
            var changes = new BlockingCollection<KeyValuePair<string, int>>();
            Action<string, int> onChange = (name, value) => changes.Add(new KeyValuePair<string, int>(name, value));
            SystemPropertyChangedRiser.SystemPropertyChangedEvent += onChange;
            int volume = CoreAudioWrapper.GetVolume();
            Assert.True(CoreAudioWrapper.RegisterAudioEvent(1, OnAudioEvent));
            try
            {
                // The stand-in calls the volume listeners before the setter returns.
                KeyValuePair<string, int> change;
                CoreAudioWrapper.SetVolume(37);
                Assert.True(changes.TryTake(out change) && change.Key == "speaker" && change.Value == 37);
                CoreAudioWrapper.RefreshAudioVolume();
                Assert.True(changes.TryTake(out change) && change.Key == "speaker" && change.Value == 37);
                CoreAudioWrapper.SetMicMute(true);
                Assert.True(changes.TryTake(out change) && change.Key == "mic" && change.Value == 1);
                CoreAudioWrapper.SetMicMute(false);

                Assert.Equal(0, CoreAudioWrapper.SetDefaultEndpoint(Headphones));
                WaitForDeviceEvent(Headphones, "default_speakerdevice");
                Assert.Equal(Headphones, CoreAudioWrapper.GetDefaultLoopbackDevice());
                // A new default microphone leaves the default speakers as they are.
                Assert.Equal(0, CoreAudioWrapper.SetDefaultEndpoint(LineIn));
                WaitForDeviceEvent(LineIn, "default_micdevice");
                Assert.Equal(Headphones, CoreAudioWrapper.GetDefaultLoopbackDevice());

                Assert.Equal(0, CoreAudioStandIn_SetEndpointState(DigitalOutput, (uint)DeviceState.Unplugged));
                WaitForDeviceEvent(DigitalOutput, "unplugged_deivce");
                Assert.Equal(0, CoreAudioStandIn_SetEndpointState(DigitalOutput, (uint)DeviceState.Disabled));
                WaitForDeviceEvent(DigitalOutput, "disable_device");
            }
            finally
            {
                CoreAudioWrapper.SetDefaultEndpoint(Speakers);
                WaitForDeviceEvent(Speakers, "default_speakerdevice");
                CoreAudioWrapper.SetDefaultEndpoint(Microphone);
                WaitForDeviceEvent(Microphone, "default_micdevice");
                CoreAudioWrapper.UnRegisterAudioEvent(3);
                SystemPropertyChangedRiser.SystemPropertyChangedEvent -= onChange;
                CoreAudioWrapper.SetVolume(volume);
            }
        }

        [Fact]
        public void UnregisteringLevelEventsKeepsDeviceEvents()
        {
            Assert.True(CoreAudioWrapper.RegisterAudioEvent(1, OnAudioEvent));
            Assert.True(CoreAudioWrapper.RegisterAudioEvent(2, OnAudioEvent));
            try
            {
                Assert.True(CoreAudioWrapper.UnRegisterAudioEvent(2));
                Assert.Equal(0, CoreAudioWrapper.SetDefaultEndpoint(Headphones));
                WaitForDeviceEvent(Headphones, "default_speakerdevice");
            }
            finally
            {
                CoreAudioWrapper.SetDefaultEndpoint(Speakers);
                WaitForDeviceEvent(Speakers, "default_speakerdevice");
                CoreAudioWrapper.UnRegisterAudioEvent(3);
            }
        }

        [Fact]
        public void MonitorsThePlayingSpeakersLevel()
        {
            Assert.True(CoreAudioWrapper.RegisterAudioEvent(2, OnAudioEvent));
            var monitor = new Thread(() => CoreAudioWrapper.StartMonitorVoiceSync(Speakers));
            monitor.Start();
            try
            {
                JObject level = WaitForEvent(2, e => true);
                Assert.Equal(Speakers, (string)level["device_id"]);
                Assert.True((int)level["voice_intensity"] > 0);
            }
            finally
            {
                CoreAudioWrapper.StopMonitorVoice();
                Assert.True(monitor.Join(TimeSpan.FromSeconds(10)));
                CoreAudioWrapper.UnRegisterAudioEvent(2);
            }

            Assert.True(CoreAudioWrapper.GetLoopbackDeviceWorkingStatusSync(Speakers));
            Assert.False(CoreAudioWrapper.GetLoopbackDeviceWorkingStatusSync(Headphones));
        }
    }
}

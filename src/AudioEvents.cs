using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Receives CoreAudioWrapper's events: 1 for device changes (a DEVICECHANGE), 2 for live
    /// levels (a DEVICEREALTIMEDATA), each serialized as JSON.
    /// </summary>
    public delegate void AudioHandleCallback(uint event_handle, string data_handle);

    public class DEVICECHANGE
    {
        public string device_id { get; set; }
        public string device_status { get; set; }
    }

    public class DEVICEREALTIMEDATA
    {
        public string device_id { get; set; }
        public int voice_intensity { get; set; }
    }

    public static class SystemPropertyChangedRiser
    {
        /// <summary>
        /// Raised with "speaker" and the master volume (0..100), or "mic" and 1 when the microphone
        /// is muted, else 0.
        /// </summary>
        public static Action<string, int> SystemPropertyChangedEvent;
    }
}

namespace Evritra.Voice.DataModels.UI
{
    /// <summary>
    /// One audio endpoint as CoreAudioWrapper lists it.
    /// </summary>
    public class SoundDevice
    {
        public string DeviceName { get; set; }
        /// <summary>
        /// The icon number from the endpoint's icon path, or "0" for an unknown one.
        /// </summary>
        public string DeviceIcon { get; set; }
        public string DeviceID { get; set; }
        public bool IsDefaultDevice { get; set; }
    }
}

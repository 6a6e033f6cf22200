using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Endpoint changes, handed on to CoreAudioWrapper's handlers.
    /// </summary>
    public class NotificationClientImplementation : IMMNotificationClient
    {
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            CoreAudioWrapper.DeviceStatusChangeHandleProc(deviceId, newState);
        }

        public void OnDeviceAdded(string deviceId)
        {
            CoreAudioWrapper.DeviceChangeHandleProc(deviceId, true);
        }

        public void OnDeviceRemoved(string deviceId)
        {
            CoreAudioWrapper.DeviceChangeHandleProc(deviceId, false);
        }

        /// <summary>
        /// Only the multimedia role counts; the volume listener moves to the new default.
        /// </summary>
        public void OnDefaultDeviceChanged(EDataFlow flow, ERole role, string defaultDeviceId)
        {
            if (role != ERole.eMultimedia)
            {
                return;
            }

            if (flow == EDataFlow.eRender)
            {
                CoreAudioWrapper.DefaultDeviceChangeHandleProc(defaultDeviceId, "default_speakerdevice");
                CoreAudioWrapper.UpdateLoopbackEndpointVolumeDevice();
            }
            else if (flow == EDataFlow.eCapture)
            {
                CoreAudioWrapper.DefaultDeviceChangeHandleProc(defaultDeviceId, "default_micdevice");
                CoreAudioWrapper.UpdateCaptureEndpointVolumeDevice();
            }
        }

        public void OnPropertyValueChanged(string deviceId, PROPERTYKEY key)
        {
        }
    }

    /// <summary>
    /// Master volume changes of the default speaker, raised as "speaker" with the 0..100 volume.
    /// </summary>
    public class AudioEndpointVolumeCallback : IAudioEndpointVolumeCallback
    {
        private readonly IAudioEndpointVolume _endpointVolume;

        public AudioEndpointVolumeCallback(IAudioEndpointVolume endpointVolume)
        {
            _endpointVolume = endpointVolume;
        }

        public int OnNotify(IntPtr notifyData)
        {
            float level = -1;
            _endpointVolume.GetMasterVolumeLevelScalar(ref level);
            // The same rounding as RefreshAudioVolume.
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("speaker", (int)((level + 0.001) * 100));
            return 0;
        }
    }

    /// <summary>
    /// Mute changes of the default microphone, raised as "mic" with 1 when muted, else 0.
    /// </summary>
    public class AudioEndpointCaptureCallback : IAudioEndpointVolumeCallback
    {
        private readonly IAudioEndpointVolume _endpointVolume;

        public AudioEndpointCaptureCallback(IAudioEndpointVolume endpointVolume)
        {
            _endpointVolume = endpointVolume;
        }

        public int OnNotify(IntPtr notifyData)
        {
            int mute = 0;
            _endpointVolume.GetMute(ref mute);
            SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("mic", mute != 0 ? 1 : 0);
            return 0;
        }
    }

    /// <summary>
    /// Logs each new capture session's identifier.
    /// </summary>
    public class AudioSessionNotification : IAudioSessionNotification
    {
        public int OnSessionCreated(IAudioSessionControl newSession)
        {
            if (newSession is IAudioSessionControl2 session2)
            {
                session2.GetSessionIdentifier(out string sessionIdentifier);
                Logger.Instance.Info("AudioSessionNotification", "OnSessionCreated", sessionIdentifier);
            }
            Marshal.ReleaseComObject(newSession);
            return 0;
        }
    }
}

/*
 * Wraps the Windows Core Audio COM interfaces in static methods. They read and set master volume
 * and mute on the default render and capture endpoints, adjust or mute other programs' audio
 * sessions, list active devices, and measure loudness by capturing the render stream in loopback
 * mode. One enumerator, created in the static constructor, serves most calls, and most endpoint,
 * session-manager and volume objects are fetched per call and released with
 * Marshal.ReleaseComObject before returning. Device notifications enter through the *HandleProc
 * methods and are filtered by the bit mask set in RegisterAudioEvent (bit 1 for device events, bit
 * 2 for real-time intensity). Those that pass are serialized to JSON and handed to the single
 * stored callback on a task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Voice.DataModels.UI;
using Newtonsoft.Json;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// All state is static and shared by every caller and thread. Only the event-mask checks and
    /// updates in the *HandleProc and UnRegisterAudioEvent methods take _EventLock; the
    /// notification objects, the cached device ids and the monitor flag are read and written
    /// without a lock.
    /// </summary>
    public class CoreAudioWrapper
    {

        //设备枚举对象
        private static IMMDeviceEnumerator deviceEnumerator = null;
        //设备变更通知对象
        private static NotificationClientImplementation _audioDeviceChangeClient;
        //音量调节对象
        private static IAudioEndpointVolume _epVolume;
        //音量回调对象
        private static AudioEndpointVolumeCallback _volumeCallback;
        //静音对象
        private static IAudioEndpointVolume _epCapture;
        //静音回调对象
        private static AudioEndpointCaptureCallback _CaptureCallback;
        //会话管理
        private static IAudioSessionManager2 _sessionManager;
        //会话通知
        private static AudioSessionNotification _sessionNotification;
        //REFERENCE_TIME time units per second
        private const long REFTIMES_PER_SEC = 10000000;
        //开启声音监测标志
        private static bool _isStartMonitorDevice = false;
        //5s后开启监测标志
        private static bool _isStartMonitorDevice_5s = false;

        //事件
        private static uint _events = 0;
        //回调
        private static AudioHandleCallback _audioHandleCallback = null;
        //数据列表锁
        static object _AddDeviceDataListLock = new object();

        /// <summary>
        /// Guards _events and the callback null checks in the *HandleProc methods and
        /// UnRegisterAudioEvent, so a handler sees a consistent mask while another thread changes
        /// it.
        /// </summary>
        static object _EventLock = new object();

        //当前默认输入输出 device_ID
        private static string current_default_device = "";
        /// <summary>
        /// An empty string means no id is known yet. DefaultDeviceChangeHandleProc sets both ids,
        /// and GetDefaultLoopbackDevice fills the speaker id lazily by enumeration.
        /// </summary>
        private static string current_default_mic_device = "";


        //构造函数，完成必要初始化
        static CoreAudioWrapper()
        {
            // Runs once, before any static member is used. Every later call that goes through
            // deviceEnumerator depends on this single instance, which is never released.
            deviceEnumerator = MMDeviceEnumeratorFactory.CreateInstance();
        }

        #region  音频功能有效性
        /// <summary>
        /// Checks that a volume object can be obtained for the default multimedia capture endpoint,
        /// then releases it at once. Returns true only when one can.
        /// </summary>
        public static bool IsMicAvailable()
        {
            IAudioEndpointVolume ep = GetCaptureEndpointVolumeObject();
            if (ep != null)
            {
                Marshal.ReleaseComObject(ep);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same check for the default multimedia render endpoint, through
        /// GetLoopbackEndpointVolumeObject.
        /// </summary>
        public static bool IsSpeakerAvailable()
        {
            IAudioEndpointVolume ep = GetLoopbackEndpointVolumeObject();
            if (ep != null)
            {
                Marshal.ReleaseComObject(ep);
                return true;
            }
            else
                return false;
        }

        #endregion

        #region 音频设备监测
        //监测系统声音输入设备
        public static void QueryCaptureSession()
        {
            // Only writes each session identifier on the default multimedia capture endpoint to
            // the log. The display name and state are read but not used, and nothing is returned.
            IMMDevice endpoint = null;
            deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eCapture, ERole.eMultimedia, out endpoint);
            if (endpoint == null)
            {
                return;
            }
            IAudioSessionManager2 sessionManager = null;
            endpoint.Activate(ref IIDs.IID_IAudioSessionManager2, 0, IntPtr.Zero, out object o);
            sessionManager = (IAudioSessionManager2)o;
            // Releasing the device right after Activate is enough, because the session manager
            // keeps its own reference to the endpoint.
            Marshal.ReleaseComObject(endpoint);

            IAudioSessionEnumerator sessionEnum = null;
            sessionManager.GetSessionEnumerator(out sessionEnum);
            Marshal.ReleaseComObject(sessionManager);
            if (sessionEnum == null)
            {
                return;
            }
            sessionEnum.GetCount(out int count);

            for (int i = 0; i < count; i++)
            {
                sessionEnum.GetSession(i, out IAudioSessionControl sessionControl);
                // Sessions that do not expose IAudioSessionControl2 are skipped, but their base
                // control is still released below, so no reference is leaked.
                if (sessionControl is IAudioSessionControl2 audioSessionControl2)
                {
                    audioSessionControl2.GetSessionIdentifier(out string sessionIdentifier);
                    audioSessionControl2.GetDisplayName(out string displayName);
                    audioSessionControl2.GetState(out AudioSessionState state);
                    Marshal.ReleaseComObject(audioSessionControl2);
                    Logger.Instance.Info("CoreAudioWrapper", "QueryCaptureSession", sessionIdentifier);
                }

                //必须释放
                if (sessionControl != null)
                    Marshal.ReleaseComObject(sessionControl);
            }
            Marshal.ReleaseComObject(sessionEnum);
        }

        //注册系统设备地企业监听
        public static bool RegisterCoreAudioNotify()
        {
            // Registers four kinds of system notification: endpoint add, remove, state and default
            // changes on the enumerator; session creation on the default capture endpoint; master
            // volume changes on the default render endpoint; and volume and mute changes on the
            // default capture endpoint. Returns false if the enumerator is missing or any step
            // throws.
            if (deviceEnumerator == null)
            {
                return false;
            }

            // Once a device-notification client exists, the call returns true at once without
            // touching the session or volume registrations. Those are refreshed only after
            // UnregisterCoreAudioNotify has cleared the client.
            if (_audioDeviceChangeClient != null)
                return true;

            try
            {
                //设备状态监听
                _audioDeviceChangeClient = new NotificationClientImplementation();
                // The client is stored before it is registered, so it stays set if this call
                // throws. A later call then takes the early return above.
                deviceEnumerator.RegisterEndpointNotificationCallback(_audioDeviceChangeClient);

                //注册会话变更
                if (_sessionManager != null && _sessionNotification != null)
                {
                    // Any earlier session registration is dropped and its manager released before
                    // a new one is made, so only one session callback is ever registered.
                    _sessionManager.UnregisterSessionNotification(_sessionNotification);
                    Marshal.ReleaseComObject(_sessionManager);

                    _sessionManager = null;
                    _sessionNotification = null;
                }

                IMMDevice endpoint = null;
                deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eCapture, ERole.eMultimedia, out endpoint);
                if (endpoint != null)
                {
                    endpoint.Activate(ref IIDs.IID_IAudioSessionManager2, 0, IntPtr.Zero, out object o);
                    _sessionManager = (IAudioSessionManager2)o;
                    _sessionNotification = new AudioSessionNotification();
                    // The HRESULT is only logged. The manager and notification fields stay set
                    // even if registration fails, and UnregisterCoreAudioNotify will later try to
                    // unregister them.
                    int result = _sessionManager.RegisterSessionNotification(_sessionNotification);
                    Logger.Instance.Info("CoreAudioWrapper", "RegisterCoreAudioNotify", string.Format("RegisterSessionNotification return {0}", result));

                    IAudioSessionEnumerator sessionEnum = null;
                    _sessionManager.GetSessionEnumerator(out sessionEnum);
                    if (sessionEnum != null)
                    {
                        sessionEnum.GetCount(out int count);
                        Logger.Instance.Info("CoreAudioWrapper", "RegisterCoreAudioNotify", string.Format("get Session count {0}", count));
                        Marshal.ReleaseComObject(sessionEnum);
                    }

                    // The endpoint is released here, but _sessionManager is kept in its field,
                    // because the session notification lives only as long as that manager is
                    // registered.
                    Marshal.ReleaseComObject(endpoint);
                }

                //监听音量变更
                if (_epVolume != null && _volumeCallback != null)
                {
                    _epVolume.UnregisterControlChangeNotify(_volumeCallback);
                    Marshal.ReleaseComObject(_epVolume);

                    _epVolume = null;
                    _volumeCallback = null;
                }

                // The volume object is fetched for whichever render device is the default right
                // now. If the default changes, UpdateLoopbackEndpointVolumeDevice must be called
                // to follow it.
                _epVolume = GetLoopbackEndpointVolumeObject();
                if (_epVolume != null)
                {
                    _volumeCallback = new AudioEndpointVolumeCallback(_epVolume);
                    _epVolume.RegisterControlChangeNotify(_volumeCallback);
                }

                //监听静音变更
                if (_epCapture != null && _CaptureCallback != null)
                {
                    _epCapture.UnregisterControlChangeNotify(_CaptureCallback);
                    Marshal.ReleaseComObject(_epCapture);

                    _epCapture = null;
                    _CaptureCallback = null;
                }

                // Mirrors the render branch for the default capture device;
                // AudioEndpointCaptureCallback receives its volume and mute changes.
                _epCapture = GetCaptureEndpointVolumeObject();
                if (_epCapture != null)
                {
                    _CaptureCallback = new AudioEndpointCaptureCallback(_epCapture);
                    _epCapture.RegisterControlChangeNotify(_CaptureCallback);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. Any objects registered before the failure
                // stay registered in their fields.
                Logger.Instance.Error("CoreAudioWrapper", "RegisterCoreAudioNotify", "Failed for {0}", e.Message);
                return false;
            }

            Logger.Instance.Info("CoreAudioWrapper", "RegisterCoreAudioNotify", "SUCCESS");
            return true;
        }

        //注销系统设备事件监听
        public static void UnregisterCoreAudioNotify()
        {

            //音量监听
            if (_epVolume != null && _volumeCallback != null)
            {
                // Undoes the registrations in reverse order of RegisterCoreAudioNotify. Each block
                // runs only when both the COM object and its callback are set, and it clears both
                // fields so a later registration starts fresh.
                _epVolume.UnregisterControlChangeNotify(_volumeCallback);
                Marshal.ReleaseComObject(_epVolume);

                _epVolume = null;
                _volumeCallback = null;
            }

            //静音监听
            if (_epCapture != null && _CaptureCallback != null)
            {
                _epCapture.UnregisterControlChangeNotify(_CaptureCallback);
                Marshal.ReleaseComObject(_epCapture);

                _epCapture = null;
                _CaptureCallback = null;
            }

            //会话监听
            if (_sessionManager != null && _sessionNotification != null)
            {
                _sessionManager.UnregisterSessionNotification(_sessionNotification);
                Marshal.ReleaseComObject(_sessionManager);

                _sessionManager = null;
                _sessionNotification = null;
            }

            //设备状态监听
            if (deviceEnumerator != null && _audioDeviceChangeClient != null)
            {
                // Only the callback is unregistered. The shared enumerator stays alive for the
                // other methods, and clearing _audioDeviceChangeClient lets
                // RegisterCoreAudioNotify register everything again.
                deviceEnumerator.UnregisterEndpointNotificationCallback(_audioDeviceChangeClient);
                _audioDeviceChangeClient = null;
            }

            Logger.Instance.Info("CoreAudioWrapper", "UnregisterCoreAudioNotify", "SUCCESS");
        }

        //更换默认输出对应的音量监听
        public static void UpdateLoopbackEndpointVolumeDevice()
        {
            try
            {
                //音量监听
                if (_epVolume != null && _volumeCallback != null)
                {
                    // Unregisters the callback from the old default render endpoint before
                    // releasing it. The new volume object is then fetched for the current default,
                    // so volume changes on a newly chosen output are reported.
                    _epVolume.UnregisterControlChangeNotify(_volumeCallback);
                    Marshal.ReleaseComObject(_epVolume);
                }

                _epVolume = GetLoopbackEndpointVolumeObject();
                if (_epVolume != null)
                {
                    _volumeCallback = new AudioEndpointVolumeCallback(_epVolume);
                    _epVolume.RegisterControlChangeNotify(_volumeCallback);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("CoreAudioWrapper", "UpdateAudioEndPointVolumeDevice", "Failed for {0}", e.Message);
            }
            // This success line is written on every call, including after the catch above has
            // logged a failure.
            Logger.Instance.Info("CoreAudioWrapper", "UpdateAudioEndPointVolumeDevice", "SUCCESS");
        }

        //更换默认输入对应的音量监听
        public static void UpdateCaptureEndpointVolumeDevice()
        {
            try
            {
                //静音监听
                if (_epCapture != null && _CaptureCallback != null)
                {
                    _epCapture.UnregisterControlChangeNotify(_CaptureCallback);
                    Marshal.ReleaseComObject(_epCapture);
                }

                // Same swap for the default capture endpoint, so mute and volume callbacks follow
                // a new default microphone.
                _epCapture = GetCaptureEndpointVolumeObject();
                if (_epCapture != null)
                {
                    _CaptureCallback = new AudioEndpointCaptureCallback(_epCapture);
                    _epCapture.RegisterControlChangeNotify(_CaptureCallback);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("CoreAudioWrapper", "UpdateAudioEndPointVolumeDevice", "Failed for {0}", e.Message);
            }

            Logger.Instance.Info("CoreAudioWrapper", "UpdateAudioEndPointVolumeCaptureDevice", "SUCCESS");
        }
        #endregion

        #region 音频调节
        //刷新音量
        public static void RefreshAudioVolume()
        {
            // Reads the master volume as a scalar from 0.0 to 1.0 and converts it to 0–100. The
            // 0.001 offset keeps float error from truncating one step low: a stored 0.56999
            // becomes 0.57099, then 57.099, then 57, where without the offset it would become 56.
            IAudioEndpointVolume ep = CoreAudioWrapper.GetLoopbackEndpointVolumeObject();
            if (ep != null)
            {
                float f = -1;
                ep.GetMasterVolumeLevelScalar(ref f);

                int volume = (int)((f + 0.001) * 100);
                // Raised with the key "speaker" only when a render endpoint exists. The log line
                // below is written in both cases.
                SystemPropertyChangedRiser.SystemPropertyChangedEvent?.Invoke("speaker", volume);
                Marshal.ReleaseComObject(ep);
            }

            Logger.Instance.Info("CoreAudioWrapper", "RefreshAudioVolume", "SUCCESS");
        }

        //降低除语音助手外的声音
        public static bool LowerAppsAudio()
        {
            // Passes 5, so every other program's session on the default render device is set to
            // 0.05 of its level, while this process's own sessions are set to 1.0.
            return CoreAudioWrapper.ChangeAppMasterVolume(5);
        }

        //语音助手使用完成，恢复除语音助手外的声音
        public static bool ResumeAppsAudio()
        {
            // Passes 100, so other programs return to full session volume (1.0). A level they had
            // before LowerAppsAudio is not restored.
            return CoreAudioWrapper.ChangeAppMasterVolume(100);
        }

        //调节除语音助手外的声音
        public static bool ChangeAppMasterVolume(int vol)
        {
            // The value is not clamped: 5 becomes 0.05 and 100 becomes 1.0. Values outside 0–100
            // are passed through to SetMasterVolume as they are.
            float fVol = vol / 100f;

            try
            {
                if (deviceEnumerator == null)
                {
                    return false;
                }

                IMMDevice endpoint = null;
                deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out endpoint);
                if (endpoint == null)
                {
                    return false;
                }

                IAudioSessionManager2 sessionManager = null;
                endpoint.Activate(ref IIDs.IID_IAudioSessionManager2, 0, IntPtr.Zero, out object o);
                sessionManager = (IAudioSessionManager2)o;
                if (sessionManager == null)
                {
                    return false;
                }

                IAudioSessionEnumerator sessionEnum = null;
                sessionManager.GetSessionEnumerator(out sessionEnum);
                if (sessionEnum == null)
                {
                    return false;
                }
                sessionEnum.GetCount(out int count);

                //当前进程名
                string name = Process.GetCurrentProcess().MainModule.ModuleName;
                // A session counts as this program's own when its identifier contains the current
                // process's main module file name. Every session on the default multimedia render
                // endpoint is visited.
                for (int i = 0; i < count; i++)
                {
                    sessionEnum.GetSession(i, out IAudioSessionControl sessionControl);
                    if (sessionControl != null)
                    {
                        if (sessionControl is IAudioSessionControl2 audioSessionControl2)
                        {
                            audioSessionControl2.GetSessionIdentifier(out string sessionIdentifier);
                            audioSessionControl2.GetDisplayName(out string displayName);
                            audioSessionControl2.GetState(out AudioSessionState state);

                            ISimpleAudioVolume simpleAudioVolume = sessionControl as ISimpleAudioVolume;//simpleAudio

                            // In the Core Audio API, IsSystemSoundsSession returns S_OK (0) for
                            // the system-sounds session and S_FALSE otherwise, so a non-zero
                            // result selects ordinary application sessions and leaves system
                            // sounds alone.
                            if (simpleAudioVolume != null && audioSessionControl2.IsSystemSoundsSession() != 0)
                            {
                                // Own sessions always get 1.0, whatever vol is, so lowering other
                                // programs never lowers this program's output.
                                if (name != null && sessionIdentifier.Contains(name))
                                {
                                    //调大智能助手的音量
                                    Guid guid = Guid.Empty;
                                    simpleAudioVolume.SetMasterVolume(1f, ref guid);
                                    Marshal.ReleaseComObject(simpleAudioVolume);
                                }
                                else
                                {
                                    //调低其它程序的音量
                                    Guid guid = Guid.Empty;
                                    simpleAudioVolume.SetMasterVolume(fVol, ref guid);
                                    Marshal.ReleaseComObject(simpleAudioVolume);
                                }
                            }

                            Marshal.ReleaseComObject(audioSessionControl2);
                        }

                        //必须释放
                        if (sessionControl != null)
                            Marshal.ReleaseComObject(sessionControl);
                    }
                }
                // Released on the success path only. When an early return or an exception happens,
                // the objects already obtained are not released here.
                Marshal.ReleaseComObject(sessionEnum);
                Marshal.ReleaseComObject(sessionManager);
                Marshal.ReleaseComObject(endpoint);
                return true;
            }
            catch (Exception ex)
            {
                // Any COM or process-access exception is logged as a warning, and the method
                // returns false.
                Logger.Instance.Warn("CoreAudioWrapper", "ChangeAppMasterVolume", "Exception {0}", ex.Message);
            }
            return false;
        }

        //静音所有
        public static bool MuteAllVolume(bool isMute)
        {
            // Sets the mute state of every ordinary session on the default multimedia render
            // endpoint, including this process's own, so true silences everything except system
            // sounds. The endpoint's master mute is not touched; SetMute does that.
            try
            {
                if (deviceEnumerator == null)
                {
                    return false;
                }

                IMMDevice endpoint = null;
                deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out endpoint);
                if (endpoint == null)
                {
                    return false;
                }

                IAudioSessionManager2 sessionManager = null;
                endpoint.Activate(ref IIDs.IID_IAudioSessionManager2, 0, IntPtr.Zero, out object o);
                sessionManager = (IAudioSessionManager2)o;
                if (sessionManager == null)
                {
                    return false;
                }

                IAudioSessionEnumerator sessionEnum = null;
                sessionManager.GetSessionEnumerator(out sessionEnum);
                if (sessionEnum == null)
                {
                    return false;
                }
                sessionEnum.GetCount(out int count);

                //当前进程名
                string name = Process.GetCurrentProcess().MainModule.ModuleName;
                for (int i = 0; i < count; i++)
                {
                    sessionEnum.GetSession(i, out IAudioSessionControl sessionControl);
                    if (sessionControl != null)
                    {
                        if (sessionControl is IAudioSessionControl2 audioSessionControl2)
                        {
                            audioSessionControl2.GetSessionIdentifier(out string sessionIdentifier);
                            audioSessionControl2.GetDisplayName(out string displayName);

                            ISimpleAudioVolume simpleAudioVolume = sessionControl as ISimpleAudioVolume;//simpleAudio

                            // The same non-zero IsSystemSoundsSession test as in
                            // ChangeAppMasterVolume skips the system-sounds session.
                            if (simpleAudioVolume != null && audioSessionControl2.IsSystemSoundsSession() != 0)
                            {
                                Guid guid = Guid.Empty;
                                simpleAudioVolume.SetMute(isMute, ref guid);
                            }

                            Marshal.ReleaseComObject(audioSessionControl2);
                        }

                        //必须释放
                        if (sessionControl != null)
                            Marshal.ReleaseComObject(sessionControl);
                    }
                }
                Marshal.ReleaseComObject(sessionEnum);
                Marshal.ReleaseComObject(sessionManager);
                Marshal.ReleaseComObject(endpoint);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("CoreAudioWrapper", "ChangeAppMasterVolume", "Exception {0}", ex.Message);
            }
            return false;
        }

        //获取应用软件音量
        public static float? GetApplicationVolume(string name)
        {
            // The session is found through GetVolumeObject by case-insensitive display-name match,
            // and the 0.0–1.0 level is scaled to 0–100. Returns null when no session has that
            // display name.
            ISimpleAudioVolume volume = GetVolumeObject(name);
            if (volume == null)
                return null;
            volume.GetMasterVolume(out float level);
            Marshal.ReleaseComObject(volume);
            return level * 100;
        }



        /// <summary>
        /// level is on a 0–100 scale and divided by 100 without clamping, so 50 sets 0.5. Nothing
        /// happens when no session matches the name.
        /// </summary>
        public static void SetApplicationVolume(string name, float level)
        {
            ISimpleAudioVolume volume = GetVolumeObject(name);
            if (volume == null)
                return;

            Guid guid = Guid.Empty;
            volume.SetMasterVolume(level / 100, ref guid);
            Marshal.ReleaseComObject(volume);
        }

        /// <summary>
        /// Returns null when no session matches, so a missing session can be told apart from an
        /// unmuted one.
        /// </summary>
        public static bool? GetApplicationMute(string name)
        {
            ISimpleAudioVolume volume = GetVolumeObject(name);
            if (volume == null)
                return null;

            volume.GetMute(out bool mute);
            Marshal.ReleaseComObject(volume);
            return mute;
        }

        /// <summary>
        /// Sets the mute state of the first session whose display name matches; nothing happens
        /// when none does.
        /// </summary>
        public static void SetApplicationMute(string name, bool mute)
        {
            ISimpleAudioVolume volume = GetVolumeObject(name);
            if (volume == null)
                return;

            Guid guid = Guid.Empty;
            volume.SetMute(mute, ref guid);
            Marshal.ReleaseComObject(volume);
        }

        /// <summary>
        /// Returns -1 when there is no default render endpoint; otherwise returns 0–100, rounded
        /// with the same +0.001 offset as RefreshAudioVolume.
        /// </summary>
        public static int GetVolume()
        {
            IAudioEndpointVolume ep = GetLoopbackEndpointVolumeObject();
            if (ep == null)
                return -1;

            float level = -1;

            ep.GetMasterVolumeLevelScalar(ref level);
            Marshal.ReleaseComObject(ep);
            return (int)((level + 0.001) * 100);
        }

        //设置音量
        public static void SetVolume(int level)
        {
            IAudioEndpointVolume ep = GetLoopbackEndpointVolumeObject();
            if (ep == null)
                return;

            // Out-of-range input is clamped rather than rejected: 150 sets 1.0 and -5 sets 0.0.
            if (level > 100)
                level = 100;
            else if (level < 0)
                level = 0;

            ep.SetMasterVolumeLevelScalar(level / 100f, Guid.Empty);
            Marshal.ReleaseComObject(ep);
        }

        /// <summary>
        /// Capture counterpart of GetVolume; -1 means no default multimedia capture endpoint.
        /// </summary>
        public static int GetMicVolume()
        {
            IAudioEndpointVolume ep = GetCaptureEndpointVolumeObject();
            if (ep == null)
                return -1;

            float level = -1;

            ep.GetMasterVolumeLevelScalar(ref level);
            Marshal.ReleaseComObject(ep);
            return (int)((level + 0.001) * 100);
        }

        //设置音量
        public static void SetMicVolume(int level)
        {
            IAudioEndpointVolume ep = GetCaptureEndpointVolumeObject();
            if (ep == null)
                return;

            // Same clamp to 0–100 before scaling to 0.0–1.0 on the capture endpoint.
            if (level > 100)
                level = 100;
            else if (level < 0)
                level = 0;

            ep.SetMasterVolumeLevelScalar(level / 100f, Guid.Empty);
            Marshal.ReleaseComObject(ep);
        }

        //获取静音状态
        public static bool GetMicMute()
        {
            // Returns false both when the microphone is unmuted and when there is no capture
            // endpoint, so callers cannot tell those two cases apart.
            IAudioEndpointVolume ep = GetCaptureEndpointVolumeObject();
            if (ep == null)
                return false;
            int bMute = 0;
            ep.GetMute(ref bMute);
            Marshal.ReleaseComObject(ep);
            if (bMute != 0)
                return true;
            return false;
        }

        //更改静音状态
        public static void SetMicMute(bool bMute)
        {
            // The endpoint API takes mute as an integer, so the bool is passed as 1 or 0. The
            // default multimedia capture device is muted first.
            IAudioEndpointVolume ep = GetCaptureEndpointVolumeObject();
            if (ep != null)
            {
                if (bMute)
                {
                    Guid guid = Guid.Empty;
                    ep.SetMute(1, ref guid);
                }
                else
                {
                    Guid guid = Guid.Empty;
                    ep.SetMute(0, ref guid);
                }
                Marshal.ReleaseComObject(ep);
            }

            //通信用设备
            IAudioEndpointVolume epCommunications = GetCaptureEndpointVolumeObject(ERole.eCommunications);
            // The default capture device for the communications role is muted as well. When both
            // roles point at the same device, the same state is simply set twice.
            if (epCommunications != null)
            {
                if (bMute)
                {
                    Guid guid = Guid.Empty;
                    epCommunications.SetMute(1, ref guid);
                }
                else
                {
                    Guid guid = Guid.Empty;
                    epCommunications.SetMute(0, ref guid);
                }
                Marshal.ReleaseComObject(epCommunications);
            }
        }

        /// <summary>
        /// Reads the master mute of the default multimedia render endpoint; returns false when no
        /// such endpoint exists.
        /// </summary>
        public static bool GetMute()
        {
            IAudioEndpointVolume ep = GetLoopbackEndpointVolumeObject();
            if (ep == null)
                return false;
            int bMute = 0;
            ep.GetMute(ref bMute);
            Marshal.ReleaseComObject(ep);
            if (bMute != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Affects only the default multimedia render endpoint; unlike SetMicMute, the
        /// communications role is not changed.
        /// </summary>
        public static void SetMute(bool bMute)
        {
            IAudioEndpointVolume ep = GetLoopbackEndpointVolumeObject();
            if (ep != null)
            {
                if (bMute)
                {
                    Guid guid = Guid.Empty;
                    ep.SetMute(1, ref guid);
                }
                else
                {
                    Guid guid = Guid.Empty;
                    ep.SetMute(0, ref guid);
                }
                Marshal.ReleaseComObject(ep);
            }
        }

        /// <summary>
        /// Returns true when the default render endpoint has an active, non-system session. With
        /// apps null any process counts; otherwise only processes whose ProcessName exactly equals
        /// a listed name do. An empty list therefore never matches.
        /// </summary>
        public static bool IsAudioActivity(List<string> apps)
        {
            try
            {
                List<Process> tempProcessList = null;
                // ProcessName has no file extension, and Equals is ordinal and case-sensitive, so
                // entries must match that form exactly, for example "chrome" rather than
                // "chrome.exe".
                if (apps != null)
                {
                    tempProcessList = new List<Process>();
                    foreach (Process p in Process.GetProcesses())
                    {
                        foreach (string item in apps)
                        {
                            if (p.ProcessName.Equals(item))
                                tempProcessList.Add(p);
                        }
                    }
                }

                //枚举系统音频设备
                IMMDeviceEnumerator deviceEnumerator = MMDeviceEnumeratorFactory.CreateInstance();
                // This local enumerator hides the static field. It is created and released within
                // this call, so the shared enumerator is not used here.
                if (deviceEnumerator == null)
                {
                    Logger.Instance.Info("CoreAudioWrapper", "IsAudioActivity", "Return false because DeviceEnumerator is null");
                    return false;
                }
                IMMDevice speakers = null;
                deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out speakers);
                if (speakers == null)
                {
                    Logger.Instance.Info("CoreAudioWrapper", "IsAudioActivity", "Return false because speakers is null");
                    return false;
                }
                //获取扬声器会话管理对象
                IAudioSessionManager2 mgr = null;
                speakers.Activate(ref IIDs.IID_IAudioSessionManager2, 0, IntPtr.Zero, out object o);
                mgr = (IAudioSessionManager2)o;
                if (mgr == null)
                {
                    Logger.Instance.Info("CoreAudioWrapper", "IsAudioActivity", "Return false because mgr is null");
                    return false;
                }

                //枚举扬声器会话管理对象
                IAudioSessionEnumerator sessionEnum = null;
                mgr.GetSessionEnumerator(out sessionEnum);
                if (sessionEnum == null)
                {
                    Logger.Instance.Info("CoreAudioWrapper", "IsAudioActivity", "Return false because sessionEnumerator is null");
                    return false;
                }
                //取得枚举数会话的数目 
                sessionEnum.GetCount(out int nCnt);

                //枚举默认设备上得音频会话
                bool bFound = false;
                // The loop stops after the first matching session; bFound is checked after both
                // references to that session are released.
                for (int i = 0; i < nCnt; i++)
                {
                    IAudioSessionControl sessionControl = null;
                    sessionEnum.GetSession(i, out sessionControl);
                    if (sessionControl != null)
                    {
                        if (sessionControl is IAudioSessionControl2 audioControl)
                        {
                            AudioSessionState sessionState;
                            string identifier;
                            uint processId = 0;
                            audioControl.GetSessionIdentifier(out identifier);
                            audioControl.GetState(out sessionState);
                            audioControl.GetProcessId(out processId);
                            //判断是否活动
                            if (sessionState == AudioSessionState.AudioSessionStateActive && audioControl.IsSystemSoundsSession() != 0)
                            {
                                //apps is null, means find any process
                                if (apps == null)
                                {
                                    bFound = true;
                                }
                                else
                                {
                                    // Sessions are tied to processes by process id, so every
                                    // instance of a listed program is considered.
                                    foreach (Process p in tempProcessList)
                                    {
                                        if (processId == p.Id)
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            Marshal.ReleaseComObject(audioControl);
                        }

                        //必须释放
                        if (sessionControl != null) Marshal.ReleaseComObject(sessionControl);
                        if (bFound)
                            break;
                    }
                }

                Marshal.ReleaseComObject(sessionEnum);
                Marshal.ReleaseComObject(mgr);
                Marshal.ReleaseComObject(speakers);
                // Released only on the success path; early returns leave the objects already
                // obtained to the runtime.
                Marshal.ReleaseComObject(deviceEnumerator);

                Logger.Instance.Info("CoreAudioWrapper", "IsAudioActivity", "Return and isFound is {0}", bFound);
                return bFound;
            }
            catch (Exception ex)
            {
                // The warning uses the ChangeAppMasterVolume tag, so failures here appear under
                // that name in the log.
                Logger.Instance.Warn("CoreAudioWrapper", "ChangeAppMasterVolume", "Exception {0}", ex.Message);
            }
            Logger.Instance.Info("CoreAudioWrapper", "IsAudioActivity", "Final End and return false");
            return false;
        }

        #endregion

        #region  音频实时监测
        //私有
        private static long GetErrorCode(AUDCLNT_RETURNFLAGS code)
        {
            // Builds the full HRESULT value for an audio-client error by OR-ing the enum's value
            // into the fixed high bits.
            return 0x88890000 | (uint)code;
        }

        /// <summary>
        /// Maps an HRESULT back to the matching enum member by rebuilding each known code with
        /// GetErrorCode and comparing. Zero maps to S_OK, and any value that matches nothing maps
        /// to S_FAIL, so callers that test for S_OK treat every failure the same way.
        /// </summary>
        private static AUDCLNT_RETURNFLAGS GetErrorType(long error)
        {
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_ALREADY_INITIALIZED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_ALREADY_INITIALIZED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFDURATION_PERIOD_NOT_EQUAL) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFDURATION_PERIOD_NOT_EQUAL;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_ERROR) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_ERROR;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_OPERATION_PENDING) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_OPERATION_PENDING;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_SIZE_ERROR) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_SIZE_ERROR;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_SIZE_NOT_ALIGNED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_SIZE_NOT_ALIGNED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_TOO_LARGE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_BUFFER_TOO_LARGE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_CPUUSAGE_EXCEEDED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_CPUUSAGE_EXCEEDED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_DEVICE_INVALIDATED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_DEVICE_INVALIDATED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_DEVICE_IN_USE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_DEVICE_IN_USE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENDPOINT_CREATE_FAILED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENDPOINT_CREATE_FAILED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_EVENTHANDLE_NOT_EXPECTED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_EVENTHANDLE_NOT_EXPECTED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_EVENTHANDLE_NOT_SET) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_EVENTHANDLE_NOT_SET;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_EXCLUSIVE_MODE_NOT_ALLOWED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_EXCLUSIVE_MODE_NOT_ALLOWED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_EXCLUSIVE_MODE_ONLY) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_EXCLUSIVE_MODE_ONLY;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_INCORRECT_BUFFER_SIZE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_INCORRECT_BUFFER_SIZE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_DEVICE_PERIOD) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_DEVICE_PERIOD;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_SIZE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_SIZE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_NOT_INITIALIZED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_NOT_INITIALIZED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_NOT_STOPPED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_NOT_STOPPED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_OUT_OF_ORDER) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_OUT_OF_ORDER;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_SERVICE_NOT_RUNNING) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_SERVICE_NOT_RUNNING;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_THREAD_NOT_REGISTERED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_THREAD_NOT_REGISTERED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_UNSUPPORTED_FORMAT) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_UNSUPPORTED_FORMAT;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_WRONG_ENDPOINT_TYPE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_WRONG_ENDPOINT_TYPE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_NOT_INITIALIZED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_NOT_INITIALIZED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_WRONG_ENDPOINT_TYPE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_WRONG_ENDPOINT_TYPE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_ALREADY_INITIALIZED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_ALREADY_INITIALIZED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_DEVICE_PERIOD) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_DEVICE_PERIOD;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_STREAM_FLAG) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_INVALID_STREAM_FLAG;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENDPOINT_OFFLOAD_NOT_CAPABLE) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENDPOINT_OFFLOAD_NOT_CAPABLE;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_OUT_OF_OFFLOAD_RESOURCES) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_OUT_OF_OFFLOAD_RESOURCES;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_OFFLOAD_MODE_ONLY) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_OFFLOAD_MODE_ONLY;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_RESOURCES_INVALIDATED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_RESOURCES_INVALIDATED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_RAW_MODE_UNSUPPORTED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_RAW_MODE_UNSUPPORTED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENGINE_PERIODICITY_LOCKED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENGINE_PERIODICITY_LOCKED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENGINE_FORMAT_LOCKED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_ENGINE_FORMAT_LOCKED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_HEADTRACKING_ENABLED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_HEADTRACKING_ENABLED;
            if (GetErrorCode(AUDCLNT_RETURNFLAGS.AUDCLNT_E_HEADTRACKING_UNSUPPORTED) == error)
                return AUDCLNT_RETURNFLAGS.AUDCLNT_E_HEADTRACKING_UNSUPPORTED;

            // Only the low 32 bits are tested, so a zero result is S_OK however it was widened to
            // long.
            if ((uint)error == 0)
                return AUDCLNT_RETURNFLAGS.S_OK;
            return AUDCLNT_RETURNFLAGS.S_FAIL;
        }

        //抓取数据包
        private static void GetOnePacketData(IAudioCaptureClient audio_capture_client, out byte[] data, int one_frame_length)
        {
            // Reads at most one packet from the capture client. data stays null when there is no
            // client, the next packet is empty, a call fails or the buffer pointer is null.
            // ReleaseBuffer runs after every attempt, with 0 frames when GetBuffer was never
            // reached.
            data = null;
            int packetLength = 0;
            uint numFramesAvailable = 0;
            _AUDCLNT_BUFFERFLAGS flags;
            IntPtr pData = IntPtr.Zero;

            if (audio_capture_client == null)
                return;
            try
            {
                //The size of the next packet in the capture buffer, in audio frames.
                uint hResult = (uint)audio_capture_client.GetNextPacketSize(out packetLength);
                // GetNextPacketSize reports the packet length in frames, not bytes; only a zero
                // HRESULT counts as success.
                if (hResult != (uint)AUDCLNT_RETURNFLAGS.S_OK)
                    return;

                // Zero means no packet is waiting, which is the normal idle case; the callers
                // sleep 100 ms and try again.
                if (packetLength == 0)
                    return;

                // Get the available data in the shared buffer.
                hResult = (uint)audio_capture_client.GetBuffer(out pData, out numFramesAvailable, out flags, 0, 0);
                if (hResult != (uint)AUDCLNT_RETURNFLAGS.S_OK)
                    return;

                // Byte count is frames times bytes per frame: 480 frames of 32-bit stereo (8 bytes
                // per frame) copy 3840 bytes.
                if (pData != IntPtr.Zero)
                {
                    //创建数组存储数据
                    data = new byte[numFramesAvailable * one_frame_length];
                    //复制数据到数组
                    Marshal.Copy(pData, data, 0, (int)numFramesAvailable * one_frame_length);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetOnePacketData", e.Message);
            }

            //释放缓冲区
            audio_capture_client.ReleaseBuffer(numFramesAvailable);
        }

        /// <summary>
        /// Blocks the calling thread in a capture loop on the device with the given id, opened in
        /// shared loopback mode. Roughly every tenth of a second of audio it computes an intensity
        /// from 0 to 10 and passes it to RealTimeDataHandleProc. It returns only after
        /// StopMonitorVoice clears the flag, after a setup step fails, or after an exception.
        /// </summary>
        public static void StartMonitorVoiceSync(string deviceId)
        {
            IMMDevice mmDevice = null;
            IAudioClient audioClient = null;
            IAudioCaptureClient audioCaptureClient = null;
            WAVEFORMATEX wfx = new WAVEFORMATEX();
            IntPtr pWfx = IntPtr.Zero;
            UInt32 packet_buffer_size = 0, position = 0;
            byte[] packet_buffer = null;
            int frame_length = 0;
            try
            {
                if (deviceEnumerator == null)
                {
                    return;
                }
                //Get the audio endpoint device by id.
                int nResult = deviceEnumerator.GetDevice(deviceId, out mmDevice);
                // A negative HRESULT, such as an unknown device id, ends the call quietly; the
                // finally block still runs.
                if (nResult < 0)
                {
                    return;
                }

                //通过激活获取 audioClient
                nResult = mmDevice.Activate(ref IIDs.IID_IAudioClient, CLSCTX.ALL, IntPtr.Zero, out object pObj);
                // Activation gives the IAudioClient used to open the loopback stream.
                if (nResult < 0)
                {
                    return;
                }
                audioClient = (IAudioClient)pObj;

                //get format     
                long hResult = audioClient.GetMixFormat(out pWfx);
                if (GetErrorType(hResult) != AUDCLNT_RETURNFLAGS.S_OK)
                {
                    //get format failed
                    return;
                }
                else
                {
                    // The mix format is copied into a managed struct for the size calculations,
                    // but pWfx is kept because Initialize needs the native pointer, and it is
                    // freed in finally.
                    wfx = MarshalHelpers.PtrToStructure<WAVEFORMATEX>(pWfx);
                }

                //以共享环回模式初始化
                hResult = audioClient.Initialize(AUDCLNT_SHAREMODE.AUDCLNT_SHAREMODE_SHARED, AUDCLNT_STREAMFLAGS.AUDCLNT_STREAMFLAGS_LOOPBACK, REFTIMES_PER_SEC, 0, pWfx, IntPtr.Zero);
                // The buffer duration is in 100-nanosecond REFERENCE_TIME units, so
                // REFTIMES_PER_SEC asks for one second of shared buffer. The loopback flag
                // captures what the endpoint plays rather than a microphone.
                if (GetErrorType(hResult) != AUDCLNT_RETURNFLAGS.S_OK)
                {
                    //Initialize
                    return;
                }

                //Start capture
                hResult = audioClient.Start();
                if (GetErrorType(hResult) != AUDCLNT_RETURNFLAGS.S_OK)
                {
                    //Start capture
                    return;
                }

                //Retrieves a pointer to the specified auxiliary interface
                nResult = audioClient.GetService(ref IIDs.IID_IAudioCaptureClient, out pObj);
                // Only a zero HRESULT is accepted; without the capture client no packets can be
                // read.
                if (nResult != 0)
                {
                    return;
                }
                // Bytes per frame is bytes per sample times channels: 32-bit stereo gives 4 × 2 =
                // 8.
                audioCaptureClient = (IAudioCaptureClient)pObj;

                //calculate data length
                frame_length = (wfx.wBitsPerSample / 8) * wfx.nChannels;

                //nSamplesPerSec: 44100, wBitsPerSample: 16, nChannels
                packet_buffer_size = ((wfx.nSamplesPerSec * wfx.wBitsPerSample) / 8) / 10;
                // The size leaves out the channel count. For 48000 Hz at 32 bits it is 48000 × 32
                // / 8 / 10 = 19200 bytes, which holds 2400 stereo frames (50 ms) or 4800 mono
                // frames (100 ms).
                packet_buffer = new byte[packet_buffer_size];
                // Set just before the loop, so a StopMonitorVoice call made before this point has
                // no effect.
                _isStartMonitorDevice = true;
                while (_isStartMonitorDevice)
                {
                    int voice_intensity = 0;
                    byte[] temp;
                    GetOnePacketData(audioCaptureClient, out temp, frame_length);
                    if (temp == null)
                    {
                        // With no packet ready the loop waits 100 ms before polling again, so the
                        // thread does not spin.
                        Thread.Sleep(100);
                        continue;
                    }

                    // While the packet fits in the space left, it is appended and the loop reads
                    // the next packet without computing anything.
                    if ((packet_buffer_size - position) >= temp.Length)
                    {
                        Buffer.BlockCopy(temp, 0, packet_buffer, (int)position, temp.Length);
                        position += (UInt32)temp.Length;
                        continue;
                    }
                    else
                    {
                        // Only the part of the packet that fits is copied, and the rest of that
                        // packet is dropped. For example, with 19200 bytes, position 17280 and a
                        // 3840-byte packet, 1920 bytes are copied and 1920 are discarded.
                        Buffer.BlockCopy(temp, 0, packet_buffer, (int)position, (int)(packet_buffer_size - position));

                        //final data
                        if (wfx.wBitsPerSample == 32)
                        {
                            voice_intensity = GetPcmIntensityBit32(packet_buffer, packet_buffer.Length);
                        }
                        else if (wfx.wBitsPerSample == 24)
                        {
                            voice_intensity = GetPcmIntensityBit24(packet_buffer, packet_buffer.Length);
                        }
                        else if (wfx.wBitsPerSample == 16)
                        {
                            voice_intensity = GetPcmIntensityBit16(packet_buffer, packet_buffer.Length);
                        }

                        // Formats other than 16, 24 or 32 bits leave intensity at 0. The value is
                        // still reported, provided bit 2 of the event mask is set.
                        RealTimeDataHandleProc(deviceId, voice_intensity);
                        // The buffer is zeroed and refilled from the start, so each intensity
                        // covers a fresh block with no overlap.
                        position = 0;
                        Array.Clear(packet_buffer, 0, (int)packet_buffer_size);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "StartMonitorVoiceSync", ex.Message);
            }
            finally
            {
                // Cleanup runs after a normal stop, an exception and an early return.
                if (audioCaptureClient != null)
                {
                    // Releases in reverse order of acquisition: capture client, audio client, then
                    // device.
                    Marshal.ReleaseComObject(audioCaptureClient);
                    audioCaptureClient = null;
                }

                if (audioClient != null)
                {
                    Marshal.ReleaseComObject(audioClient);
                    audioClient = null;
                }

                if (mmDevice != null)
                {
                    Marshal.ReleaseComObject(mmDevice);
                    mmDevice = null;
                }

                if (pWfx != IntPtr.Zero)
                {
                    // The mix format was allocated by COM in GetMixFormat, so it must be freed
                    // with FreeCoTaskMem rather than a managed call.
                    Marshal.FreeCoTaskMem(pWfx);
                    pWfx = IntPtr.Zero;
                }
            }
        }

        //检测设备是否正常录制
        public static bool GetLoopbackDeviceWorkingStatusSync(string deviceId)
        {
            // Uses the same loopback setup as StartMonitorVoiceSync but stops by itself: it
            // returns true only when more than 10 full buffers (11 or more) have intensity above 1
            // within about 10 seconds. Otherwise, or when any setup step fails, it returns false.
            Logger.Instance.Info("CoreAudioWrapper", "GetLoopbackDeviceWorkingStatus", "Start");

            IMMDevice mmDevice = null;
            IAudioClient audioClient = null;
            IAudioCaptureClient audioCaptureClient = null;
            WAVEFORMATEX wfx = new WAVEFORMATEX();
            IntPtr pWfx = IntPtr.Zero;
            int voice_times = 0;
            try
            {
                UInt32 packet_buffer_size = 0, position = 0;
                byte[] packet_buffer = null;
                int frame_length = 0;
                if (deviceEnumerator == null)
                {
                    return false;
                }

                //Get the audio endpoint device by id.
                int nResult = deviceEnumerator.GetDevice(deviceId, out mmDevice);
                if (nResult < 0)
                {
                    return false;
                }

                //通过激活获取 audioClient
                nResult = mmDevice.Activate(ref IIDs.IID_IAudioClient, CLSCTX.ALL, IntPtr.Zero, out object pObj);
                if (nResult < 0)
                {
                    return false;
                }
                audioClient = (IAudioClient)pObj;

                //get format     
                long hResult = audioClient.GetMixFormat(out pWfx);
                if (GetErrorType(hResult) != AUDCLNT_RETURNFLAGS.S_OK)
                {
                    //get format failed
                    return false;
                }
                else
                {
                    wfx = MarshalHelpers.PtrToStructure<WAVEFORMATEX>(pWfx);
                }

                //以共享环回模式初始化
                hResult = audioClient.Initialize(AUDCLNT_SHAREMODE.AUDCLNT_SHAREMODE_SHARED, AUDCLNT_STREAMFLAGS.AUDCLNT_STREAMFLAGS_LOOPBACK, REFTIMES_PER_SEC, 0, pWfx, IntPtr.Zero);
                if (GetErrorType(hResult) != AUDCLNT_RETURNFLAGS.S_OK)
                {
                    //Initialize
                    return false;
                }

                //Start capture
                hResult = audioClient.Start();
                if (GetErrorType(hResult) != AUDCLNT_RETURNFLAGS.S_OK)
                {
                    //Start capture
                    return false;
                }

                //Retrieves a pointer to the specified auxiliary interface
                nResult = audioClient.GetService(ref IIDs.IID_IAudioCaptureClient, out pObj);
                if (nResult != 0)
                {
                    return false;
                }
                audioCaptureClient = (IAudioCaptureClient)pObj;

                //calculate data length
                frame_length = (wfx.wBitsPerSample / 8) * wfx.nChannels;

                //nSamplesPerSec: 44100, wBitsPerSample: 16, nChannels
                packet_buffer_size = ((wfx.nSamplesPerSec * wfx.wBitsPerSample) / 8) / 10;
                packet_buffer = new byte[packet_buffer_size];
                DateTime start_time = DateTime.Now;
                // The count condition and the 10-second check below together end the loop,
                // whichever comes first; the elapsed time is checked only at the top of each pass.
                while (voice_times <= 10)
                {
                    TimeSpan span = DateTime.Now - start_time;
                    // Measured from just before the loop, so device setup time does not count
                    // toward the 10 seconds.
                    if (span.TotalSeconds > 10)
                        break;
                    int voice_intensity = 0;
                    byte[] temp;
                    GetOnePacketData(audioCaptureClient, out temp, frame_length);
                    if (temp == null)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    if ((packet_buffer_size - position) >= temp.Length)
                    {
                        Buffer.BlockCopy(temp, 0, packet_buffer, (int)position, temp.Length);
                        position += (UInt32)temp.Length;
                        continue;
                    }
                    else
                    {
                        Buffer.BlockCopy(temp, 0, packet_buffer, (int)position, (int)(packet_buffer_size - position));

                        //final data
                        if (wfx.wBitsPerSample == 32)
                        {
                            voice_intensity = GetPcmIntensityBit32(packet_buffer, packet_buffer.Length);
                        }
                        else if (wfx.wBitsPerSample == 24)
                        {
                            voice_intensity = GetPcmIntensityBit24(packet_buffer, packet_buffer.Length);
                        }
                        else if (wfx.wBitsPerSample == 16)
                        {
                            voice_intensity = GetPcmIntensityBit16(packet_buffer, packet_buffer.Length);
                        }

                        // An intensity of 0 or 1 is treated as silence; only 2 and above count as
                        // sound.
                        if (voice_intensity > 1)
                        {
                            voice_times++;
                        }
                        position = 0;
                        Array.Clear(packet_buffer, 0, (int)packet_buffer_size);
                    }
                }

                // The stream is stopped only when the loop ends normally; after a failure or an
                // exception the COM objects are just released in finally.
                audioClient.Stop();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetLoopbackDeviceWorkingStatus", ex.Message);
            }
            finally
            {
                if (audioCaptureClient != null)
                {
                    Marshal.ReleaseComObject(audioCaptureClient);
                    audioCaptureClient = null;
                }

                if (audioClient != null)
                {
                    Marshal.ReleaseComObject(audioClient);
                    audioClient = null;
                }

                if (mmDevice != null)
                {
                    Marshal.ReleaseComObject(mmDevice);
                    mmDevice = null;
                }

                if (pWfx != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pWfx);
                    pWfx = IntPtr.Zero;
                }
            }

            // The result is logged at error level whether it is true or false.
            Logger.Instance.Error("CoreAudioWrapper", "GetLoopbackDeviceWorkingStatus", string.Format("return {0}", voice_times > 10));
            // voice_times can only exceed 10 when the loop ended by count, so true means at least
            // 11 loud buffers were seen.
            return voice_times > 10;
        }

        //默认输出输入改变事件处理
        public static void DefaultDeviceChangeHandleProc(string device_id, string device_type)
        {
            // Null or empty arguments are ignored before the cache is touched.
            if (string.IsNullOrEmpty(device_id) || string.IsNullOrEmpty(device_type))
                return;

            // The last id of each flow is cached even when nobody is subscribed, so repeated
            // notifications for the same device are dropped. Speaker and mic ids are kept apart.
            bool is_speaker = device_type == "default_speakerdevice";
            if ((is_speaker ? current_default_device : current_default_mic_device) == device_id)
                return;
            else if (is_speaker)
                current_default_device = device_id;
            else
                current_default_mic_device = device_id;

            // The lock covers only the check. The event is then built and sent outside it, so an
            // unregistration that happens right after the check can still be followed by one
            // event.
            lock (_EventLock)
            {
                if (_audioHandleCallback == null || (_events & 1) == 0)
                    return;
            }

            // Any device_type other than "default_speakerdevice" is reported as
            // "default_micdevice", matching how the cache above treats it.
            DEVICECHANGE change = new DEVICECHANGE
            {
                device_id = device_id,
                device_status = device_type == "default_speakerdevice" ? "default_speakerdevice" : "default_micdevice"
            };

            string json_handle = JsonConvert.SerializeObject(change);
            AudioHandle(1, json_handle);
        }

        //设备发生添加/移除事件处理（需要通过枚举方式判断变化）
        public static void DeviceChangeHandleProc(string device_id, bool is_add)
        {
            // Add and remove notifications are sent as they arrive, with no cache or
            // deduplication, whenever bit 1 is set and a callback is registered.
            if (string.IsNullOrEmpty(device_id))
                return;

            lock (_EventLock)
            {
                if (_audioHandleCallback == null || (_events & 1) == 0)
                    return;
            }

            //send now ,for all
            {
                DEVICECHANGE change = new DEVICECHANGE
                {
                    device_id = device_id,
                    device_status = is_add ? "add_device" : "remove_device"
                };

                string json_handle = JsonConvert.SerializeObject(change);
                AudioHandle(1, json_handle);
            }
        }

        //设备状态发生变化事件处理
        public static void DeviceStatusChangeHandleProc(string device_id, DeviceState device_status)
        {
            // Maps the endpoint state to a status string. Other values, including combined flags,
            // are sent as "no_handle" rather than dropped.
            if (string.IsNullOrEmpty(device_id))
                return;

            lock (_EventLock)
            {
                if (_audioHandleCallback == null || (_events & 1) == 0)
                    return;
            }

            // The status strings are used exactly as written, and receivers must compare against
            // them as they stand.
            string status = "no_handle";
            if (device_status == DeviceState.Active)
            {
                status = "enable_device";
            }
            else if (device_status == DeviceState.Disabled)
            {
                status = "disable_device";
            }
            else if (device_status == DeviceState.Unplugged)
            {
                status = "unplugged_deivce";
            }
            else if (device_status == DeviceState.NotPresent)
            {
                status = "notpresent_device";
            }

            DEVICECHANGE change = new DEVICECHANGE
            {
                device_id = device_id,
                device_status = status
            };

            string json_handle = JsonConvert.SerializeObject(change);
            AudioHandle(1, json_handle);
        }

        //设备实时数据处理
        private static void RealTimeDataHandleProc(string device_id, int voice_intensity)
        {
            // Gated on bit 2, separately from the device events, so real-time intensity can be on
            // while device events are off.
            if (string.IsNullOrEmpty(device_id))
                return;

            lock (_EventLock)
            {
                if (_audioHandleCallback == null || (_events & 2) == 0)
                    return;
            }

            DEVICEREALTIMEDATA device = new DEVICEREALTIMEDATA
            {
                device_id = device_id,
                voice_intensity = voice_intensity
            };

            string json_handle = JsonConvert.SerializeObject(device);
            AudioHandle(2, json_handle);
        }



        #endregion
        //注册音频事件通知，只针对事件
        public static bool RegisterAudioEvent(uint events, AudioHandleCallback audioHandleCallback)
        {
            // Adds the given bits to the event mask. A null callback is rejected and nothing
            // changes.
            if (audioHandleCallback == null)
                return false;

            // Only the first callback is kept. A later call with a different callback adds its
            // bits to the mask, but events still go to the first callback until all bits are
            // unregistered.
            if (_audioHandleCallback == null)
            {
                _audioHandleCallback = audioHandleCallback;
            }
            lock (_EventLock)
            {
                // Bits are OR-ed, so registering 1 and then 2 leaves the mask at 3.
                _events |= events;
            }


            // Whenever bit 1 is in the mask, the result is that of RegisterCoreAudioNotify, which
            // returns true at once if notifications are already registered. With only bit 2,
            // nothing else is set up.
            if (((_events & 1) != 0))
            {
                //注册设备事件
                return RegisterCoreAudioNotify();
            }

            return true;
        }

        /// <summary>
        /// Clears the given bits. Returns false only when no callback is registered.
        /// </summary>
        public static bool UnRegisterAudioEvent(uint events)
        {
            lock (_EventLock)
            {
                if (_audioHandleCallback == null)
                    return false;


                // Removing bit 1 tears down all system notifications while the lock is held, so a
                // concurrent *HandleProc call waits for the teardown.
                if ((events & 1) != 0)
                {
                    _events &= (~(uint)1);
                    //取消注册设备事件
                    UnregisterCoreAudioNotify();
                }

                if ((events & 2) != 0)
                {
                    _events &= ~(uint)2;
                }

                // The callback is dropped only when no event is left registered.
                if ((_events & 3) == 0)
                {
                    // Resetting the whole mask also drops any bits other than 1 and 2, so the next
                    // RegisterAudioEvent starts from a clean mask.
                    _events = 0;
                    _audioHandleCallback = null;
                }
            }
            return true;

        }

        //停止监测
        public static void StopMonitorVoice() { _isStartMonitorDevice = false; }

        //查找设备（环回）
        public static bool IsFindSpeakerDevice(string device_id)
        {
            // An empty id counts as found, which callers can use to mean "the default device". A
            // null id is not special-cased and is compared like any other.
            if (device_id == "")
                return true;

            // The device list is enumerated again on every call, so the check reflects the active
            // render endpoints at that moment.
            List<SoundDevice> list = CoreAudioWrapper.GetLoopbackDeviceList();
            foreach (SoundDevice device in list)
            {
                if (device.DeviceID == device_id)
                    return true;
            }

            return false;
        }

        //枚举默认输出
        public static string GetDefaultLoopbackDevice()
        {
            try
            {
                // Enumeration happens only when no id is cached. After that the cached value is
                // returned until DefaultDeviceChangeHandleProc replaces it, so a default change
                // that was never reported there is not seen here.
                if (String.IsNullOrEmpty(current_default_device))
                {
                    List<SoundDevice> list = CoreAudioWrapper.GetLoopbackDeviceList();
                    foreach (SoundDevice device in list)
                    {
                        if (device.IsDefaultDevice)
                        {
                            current_default_device = device.DeviceID;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetDefaultSpeakerDevice", "Failed for " + ex.Message);
            }

            // May return an empty string when enumeration fails or no active device is flagged as
            // the default.
            Logger.Instance.Info("CoreAudioWrapper", "GetDefaultSpeakerDevice", current_default_device);
            return current_default_device;
        }

        //查找设备（输入设备）
        public static bool IsFindMicDevice(string device_id)
        {
            // Capture counterpart of IsFindSpeakerDevice: an empty id is treated as found, and
            // anything else must match an active capture endpoint's id.
            if (device_id == "")
                return true;

            List<SoundDevice> list = CoreAudioWrapper.GetCaptureDeviceList();
            foreach (SoundDevice device in list)
            {
                if (device.DeviceID == device_id)
                    return true;
            }

            return false;
        }

        //枚举设备（Loopback类型）
        public static List<SoundDevice> GetLoopbackDeviceList()
        {
            // Lists active render endpoints. Returns an empty list when there is no enumerator or
            // enumeration fails at the start, and a partial list when a later step fails.
            List<SoundDevice> result = new List<SoundDevice>();

            if (deviceEnumerator == null)
            {
                return result;
            }

            try
            {
                //获取默认输出设备
                string default_device_name = GetDefaultDeviceName(EDataFlow.eRender);

                //枚举系统输出设备
                IMMDeviceCollection device_collection;
                // Only endpoints in the Active state are listed; disabled, unplugged or absent
                // devices never appear.
                int hResult = deviceEnumerator.EnumAudioEndpoints(EDataFlow.eRender, DeviceState.Active, out device_collection);
                if (hResult < 0)
                {
                    return result;
                }

                //获取设备数量
                hResult = device_collection.GetCount(out uint nCnt);
                if (hResult < 0)
                {
                    return result;
                }

                //循环枚举设备
                for (uint i = 0; i < nCnt; i++)
                {
                    //获取设备节点
                    IMMDevice device;
                    // If one item cannot be fetched, the devices gathered so far are returned, and
                    // the rest are not tried.
                    hResult = device_collection.Item(i, out device);
                    if (hResult < 0)
                    {
                        return result;
                    }

                    //设备添加详细信息
                    string device_name = GetDeviceName(device);
                    // The default flag comes from comparing friendly names, not ids, against the
                    // default console-role device, so any device with the same name as the default
                    // is flagged too.
                    SoundDevice sound_device = new SoundDevice
                    {
                        DeviceName = device_name,
                        DeviceIcon = GetDeviceIconID(device),
                        DeviceID = GetDeviceId(device),
                        IsDefaultDevice = device_name == default_device_name
                    };
                    result.Add(sound_device);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetDeviceList", ex.Message);
            }
            Logger.Instance.Info("CoreAudioWrapper", "GetSpeakerDeviceList", result.Count());
            return result;
        }

        //枚举设备（Capture类型）
        public static List<SoundDevice> GetCaptureDeviceList()
        {
            // Lists active capture endpoints, with the same partial-result and name-based default
            // rules as GetLoopbackDeviceList.
            List<SoundDevice> result = new List<SoundDevice>();

            if (deviceEnumerator == null)
            {
                return result;
            }

            try
            {
                //获取默认输入设备
                string default_device_name = GetDefaultDeviceName(EDataFlow.eCapture);

                //枚举系统输入设备
                IMMDeviceCollection device_collection;
                int hResult = deviceEnumerator.EnumAudioEndpoints(EDataFlow.eCapture, DeviceState.Active, out device_collection);
                if (hResult < 0)
                {
                    return result;
                }

                //获取设备数量
                hResult = device_collection.GetCount(out uint nCnt);
                if (hResult < 0)
                {
                    return result;
                }

                //循环枚举设备
                for (uint i = 0; i < nCnt; i++)
                {
                    //获取设备节点
                    IMMDevice device;
                    hResult = device_collection.Item(i, out device);
                    if (hResult < 0)
                    {
                        return result;
                    }

                    //设备添加详细信息
                    string device_name = GetDeviceName(device);
                    SoundDevice sound_device = new SoundDevice
                    {
                        DeviceName = device_name,
                        DeviceIcon = GetDeviceIconID(device),
                        DeviceID = GetDeviceId(device),
                        IsDefaultDevice = device_name == default_device_name
                    };
                    result.Add(sound_device);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetMicDeviceList", ex.Message);
            }
            Logger.Instance.Info("CoreAudioWrapper", "GetMicDeviceList", result.Count());
            return result;
        }

        //私有函数
        private static void AudioHandle(uint event_handle, string data_handle)
        {
            // The callback is copied into a local first, so a concurrent UnRegisterAudioEvent that
            // clears the field cannot cause a null call after the check.
            var callback = _audioHandleCallback;
            if (callback == null)
                return;

            // Each event runs on its own thread-pool task, so the notifying thread never waits on
            // the callback, but events may reach the callback out of order or at the same time.
            Task task = new Task(() =>
            {
                callback(event_handle, data_handle);
            });
            task.Start();
        }

        //获取默认设备名称
        private static string GetDefaultDeviceName(EDataFlow device_type)
        {
            if (deviceEnumerator == null)
            {
                return "";
            }

            IMMDevice default_device;
            // Uses the console role, while most other queries in this class use the multimedia
            // role; the two can point at different devices.
            int hResult = deviceEnumerator.GetDefaultAudioEndpoint(device_type, ERole.eConsole, out default_device);
            if (hResult < 0)
            {
                return "";
            }

            return GetDeviceName(default_device);
        }

        //获取设备属性（PKEY_Device_FriendlyName）
        private static string GetDeviceName(IMMDevice pDevice)
        {
            // Returns the endpoint's friendly name. A null device, or a property store or property
            // that cannot be read, gives an empty string; a property with no value gives null.
            if (pDevice == null)
            {
                return "";
            }

            //获取设备属性接口
            IPropertyStore property_store;
            int hResult = pDevice.OpenPropertyStore(EStgmAccess.STGM_READ, out property_store);
            if (hResult < 0)
            {
                return "";
            }

            //获取属性中的PKEY_Device_FriendlyName
            PropVariant property_value;
            hResult = property_store.GetValue(ref DENFINE_PROPERTYKEY.PKEY_Device_FriendlyName, out property_value);
            // A failed read returns an empty string, so that device is not matched as the default
            // unless the default's name also came back empty.
            if (hResult < 0)
            {
                return "";
            }
            //返回名称（自动匹配类型转换为string_value）
            return property_value.Value?.ToString();
        }

        //获取设备属性（PKEY_DeviceClass_IconPath）
        private static string GetDeviceIconID(IMMDevice pDevice)
        {
            // Returns "0" unless the icon path holds a '-' followed by one of the accepted codes.
            // For example, "x-3010" gives "3010", while "x-9999" or a path with no '-' gives "0".
            // An empty or missing path is returned as it is, which may be null.
            string icon_id = "0";
            int pos = -1;
            if (pDevice == null)
            {
                return icon_id;
            }

            //获取设备属性接口
            IPropertyStore property_store;
            int hResult = pDevice.OpenPropertyStore(EStgmAccess.STGM_READ, out property_store);
            if (hResult < 0)
            {
                return icon_id;
            }

            //获取属性中的PKEY_DeviceClass_IconPath
            PropVariant property_value;
            hResult = property_store.GetValue(ref DENFINE_PROPERTYKEY.PKEY_DeviceClass_IconPath, out property_value);
            if (hResult < 0)
            {
                return icon_id;
            }

            //取图标路径中"-"之后的编号
            icon_id = property_value.Value?.ToString();
            if (!string.IsNullOrEmpty(icon_id))
            {
                // Only the first '-' counts, so everything after it, including any further '-',
                // becomes the candidate code.
                pos = icon_id.IndexOf("-");
                if (pos == -1)
                    return "0";
                icon_id = icon_id.Substring(pos + 1);
                // An unrecognized code falls back to "0", the same value used when no icon could
                // be read.
                if (!IsKnownDeviceType(icon_id))
                {
                    icon_id = "0";
                }
            }

            return icon_id;
        }

        private static bool IsKnownDeviceType(string device_type)
        {
            // Exact string comparison against six accepted codes; every other string, including
            // one with spaces around it, returns false.
            bool result = true;

            //枚举属性，暂时去掉SPDIF
            if(device_type == "3017")
            {
            }
            else if(device_type =="3020")//Mic
            {
            }
            else if (device_type == "3010")//Speaker Jack
            {
            }
            else if (device_type == "3051")//Headset
            {
            }
            else if(device_type == "3015")//Speaker Jack
            {
            }
            else if(device_type == "3011")//LineOut
            {
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns the endpoint's device-type property as text, or an empty string when the device
        /// is null or the property cannot be read.
        /// </summary>
        private static string GetDeviceType(IMMDevice pDevice)
        {
            if (pDevice == null)
            {
                return "";
            }

            //获取设备属性接口
            IPropertyStore property_store;
            int hResult = pDevice.OpenPropertyStore(EStgmAccess.STGM_READ, out property_store);
            if (hResult < 0)
            {
                return "";
            }

            //获取属性中的PKEY_Device_DevType
            PropVariant property_value;
            hResult = property_store.GetValue(ref DENFINE_PROPERTYKEY.PKEY_Device_DevType, out property_value);
            if (hResult < 0)
            {
                return "";
            }

            //返回属性值的字符串形式
            return property_value.Value?.ToString();
        }

        //获取设备ID
        private static string GetDeviceId(IMMDevice pDevice)
        {
            // Returns the endpoint id string that GetDevice, IsFindSpeakerDevice and
            // IsFindMicDevice use, or an empty string when the device is null or GetId fails.
            if (pDevice == null)
            {
                return "";
            }

            string device_id = "";
            int hResult = pDevice.GetId(out device_id);
            if (hResult < 0)
            {
                return "";
            }
            return device_id;
        }

        //计算实时音量强度32Bits
        private static int GetPcmIntensityBit32(byte[] pcmdata, int size)
        {
            // Reads the buffer as 32-bit floats and takes the highest sample value, not the
            // highest absolute value, so only positive peaks count. The peak is scaled by 100 and
            // capped at 10, so any peak of 0.1 or more gives 10.
            int intensity = 0;
            double max = 0;

            float[] samples = new float[size / 4];
            int sample_count = 0;
            try
            {
                for (int i = 0; i <= size - 4; i += 4)
                {
                    samples[sample_count++] = BitConverter.ToSingle(pcmdata, i);
                }
                // An empty sample array makes Max throw; the catch below logs the error and
                // returns 0.
                max = samples.Max();
                if (max > 0)
                {
                    intensity = (int)(max * 100);
                }

                // The cap limits the result to 0–10, the range receivers of RealTimeDataHandleProc
                // see.
                if (intensity > 10)
                {
                    intensity = 10;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetPcmIntensityBit32", ex.Message);
            }
            return intensity;
        }

        //计算实时音量强度24Bits
        private static int GetPcmIntensityBit24(byte[] pcmdata, int size)
        {
            int intensity = 0;
            double max = 0;

            // size / 3 samples are read; a leftover one or two bytes at the end are ignored.
            int[] samples = new int[size / 3];
            int sample_count = 0;
            try
            {
                for (int i = 0; i <= size - 3; i += 3)
                {
                    samples[sample_count++] = bytesToInt(pcmdata, i);
                }
                // The peak of the signed 24-bit samples, as a fraction of full scale, is scaled by
                // 100 as for 32-bit float samples.
                max = samples.Max();
                if (max > 0)
                {
                    // 8388608 is 2^23, the 24-bit full scale. A peak of 419430 gives 419430 /
                    // 8388608 × 100 ≈ 5.0, so 5, and any peak of 838861 or more is capped at 10.
                    intensity = (int)(max / 8388608 * 100);
                }

                if (intensity > 10)
                {
                    intensity = 10;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetPcmIntensityBit24", ex.Message);
            }
            return intensity;
        }

        //计算实时音量强度16Bits
        private static int GetPcmIntensityBit16(byte[] pcmdata, int size)
        {
            // Unlike the 32- and 24-bit paths, this one averages the absolute values of all 16-bit
            // samples instead of taking a peak.
            int intensity = 0;
            double max = 0;

            Int16 value = 0;
            try
            {
                for (int i = 0; i <= size - 2; i += 2)
                {
                    value = BitConverter.ToInt16(pcmdata, i);
                    max += Math.Abs(value);
                }
                // Divides the sum by the sample count to get the mean absolute amplitude.
                max /= (size / 2);
                if (max > 0)
                {
                    // Mean 5000 gives 5000 × 300 / 32767 ≈ 45.8, truncated to 45, then
                    // integer-divided by 10 to give 4. A mean of about 10923 or more reaches 100,
                    // which gives the cap of 10.
                    intensity = (int)(max * 300 / 32767) / 10;
                }

                if (intensity > 10)
                {
                    intensity = 10;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "GetPcmIntensityBit16", ex.Message);
            }
            return intensity;
        }

        /// <summary>
        /// 字节数组转整数
        /// </summary>
        /// <param name="src"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static int bytesToInt(byte[] src, int offset)
        {
            // Example: bytes FF FF FF form 0x00FFFFFF; shifting left by 8 gives 0xFFFFFF00, and
            // the arithmetic right shift brings it back as -1. The bytes 00 00 80 give -8388608.
            int value = 0;
            try
            {
                // Little-endian 24-bit sample, sign-extended from the top byte, so the result is
                // -8388608..8388607.
                value = ((src[offset] & 0xFF)
                            | ((src[offset + 1] & 0xFF) << 8)
                            | ((src[offset + 2] & 0xFF) << 16)
                            ) << 8 >> 8;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "bytesToInt", ex.Message);
            }
            return value;
        }

        //IAudioSessionManager2
        private static ISimpleAudioVolume GetVolumeObject(string name)
        {
            // Finds the first session on the default multimedia render endpoint whose display name
            // equals name, ignoring case. It returns that session's ISimpleAudioVolume, which the
            // caller must release, or null when none matches.
            IMMDevice speakers;
            deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out speakers);

            speakers.Activate(ref IIDs.IID_IAudioSessionManager2, 0, IntPtr.Zero, out object o);
            IAudioSessionManager2 mgr = (IAudioSessionManager2)o;
            IAudioSessionEnumerator sessionEnum;
            mgr.GetSessionEnumerator(out sessionEnum);

            sessionEnum.GetCount(out int count);

            ISimpleAudioVolume result = null;
            for (int i = 0; i < count; i++)
            {
                sessionEnum.GetSession(i, out IAudioSessionControl ctl);
                ctl.GetDisplayName(out var dispName);
                if (string.Compare(name, dispName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The matching control is not released here, because the returned interface
                    // shares its reference; the caller's ReleaseComObject frees it.
                    result = ctl as ISimpleAudioVolume;
                    break;
                }
                // Every non-matching control is released before the next one is fetched.
                Marshal.ReleaseComObject(ctl);
            }

            Marshal.ReleaseComObject(sessionEnum);
            Marshal.ReleaseComObject(mgr);
            Marshal.ReleaseComObject(speakers);
            Logger.Instance.Info("CoreAudioWrapper", "GetVolumeObject", "Success");
            return result;
        }
        //stereo to mono
        private static int stereo2mono(byte[] buf_stereo, int stereo_size, int bit)
        {
            //position    
            int new_size = 0, pos = 0;

            try
            {
                // bit >> 3 is the number of bytes per sample (1 to 4). The buffer is compacted in
                // place, keeping the first channel of each stereo frame: for 16-bit, bytes L0 L1
                // R0 R1 become L0 L1. Any other width returns 0 and leaves the buffer as it was.
                switch (bit >> 3)
                {
                    case 1:
                        while (pos < stereo_size)
                        {
                            buf_stereo[new_size++] = buf_stereo[pos];
                            pos += 2;
                        }
                        break;
                    case 2:
                        while (pos < stereo_size)
                        {
                            buf_stereo[new_size++] = buf_stereo[pos];
                            buf_stereo[new_size++] = buf_stereo[pos + 1];
                            pos += 4;
                        }
                        break;
                    case 3:
                        while (pos < stereo_size)
                        {
                            buf_stereo[new_size++] = buf_stereo[pos];
                            buf_stereo[new_size++] = buf_stereo[pos + 1];
                            buf_stereo[new_size++] = buf_stereo[pos + 2];
                            pos += 6;
                        }
                        break;
                    case 4:
                        while (pos < stereo_size)
                        {
                            buf_stereo[new_size++] = buf_stereo[pos];
                            buf_stereo[new_size++] = buf_stereo[pos + 1];
                            buf_stereo[new_size++] = buf_stereo[pos + 2];
                            buf_stereo[new_size++] = buf_stereo[pos + 3];
                            pos += 8;
                        }
                        break;
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "stereo2mono", ex.Message);
            }

            // Returns half the input size, which is the length of the mono data now at the front
            // of the buffer.
            return stereo_size >> 1;
        }

        /// <summary>
        /// Returns a volume object for the current default multimedia render endpoint, or null when
        /// there is none. The caller owns the returned reference and must release it.
        /// </summary>
        internal static IAudioEndpointVolume GetLoopbackEndpointVolumeObject()
        {
            IMMDevice speakers;
            deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out speakers);
            if (speakers == null)
                return null;

            speakers.Activate(ref IIDs.IID_IAudioEndpointVolume, CLSCTX.INPROC_SERVER, IntPtr.Zero, out object o);
            IAudioEndpointVolume ep = (IAudioEndpointVolume)o;
            Marshal.ReleaseComObject(speakers);

            Logger.Instance.Info("CoreAudioWrapper", "GetEndpointVolumeObject", "Success");
            return ep;
        }

        /// <summary>
        /// Capture counterpart of GetLoopbackEndpointVolumeObject. The role defaults to multimedia,
        /// and SetMicMute also asks for the communications role.
        /// </summary>
        private static IAudioEndpointVolume GetCaptureEndpointVolumeObject(ERole role = ERole.eMultimedia)
        {
            IMMDevice mic;
            deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eCapture, role, out mic);
            if (mic == null)
                return null;
            mic.Activate(ref IIDs.IID_IAudioEndpointVolume, CLSCTX.INPROC_SERVER, IntPtr.Zero, out object o);
            IAudioEndpointVolume ep = (IAudioEndpointVolume)o;
            Marshal.ReleaseComObject(mic);

            Logger.Instance.Info("CoreAudioWrapper", "GetMicEndpointVolumeObject", "Success");
            return ep;
        }

        /// <summary>
        /// Set system default endpoint to the specified device.
        /// </summary>
        /// <param name="deviceId">Target device id.</param>
        /// <returns>COM HResult code.</returns>
        public static int SetDefaultEndpoint(string deviceId)
        {
            try
            {
                Logger.Instance.Info("CoreAudioWrapper", "SetDefaultEndpoint", "target deviceId=" + deviceId);
                // The policy object is created from a fixed CLSID through COM activation; the id
                // is passed as given and not checked against the device lists.
                var client = (IPolicyConfigVista)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("294935CE-F637-4E7C-A41B-AB255460B862")));
                // Only the multimedia role is switched; the console and communications defaults
                // are left as they are.
                var hr = client.SetDefaultEndpoint(deviceId, ERole.eMultimedia);
                Logger.Instance.Info("CoreAudioWrapper", "SetDefaultEndpoint", $"set default result={hr}, deviceId={deviceId}");

                return hr;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("CoreAudioWrapper", "SetDefaultEndpoint", "Exception=" + ex.Message);
                // -1 is returned on any exception, so callers cannot tell it apart from a failing
                // HRESULT that happens to equal -1.
                return -1;
            }
        }
    }
}

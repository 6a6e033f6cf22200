using System;

namespace Evritra.Voice.Common
{
    // Core Audio enumerations, with the values of the Windows SDK (mmdeviceapi.h, audioclient.h,
    // audiosessiontypes.h, objbase.h).

    public enum EDataFlow
    {
        eRender,
        eCapture
    }

    public enum ERole
    {
        eConsole,
        eMultimedia,
        eCommunications
    }

    [Flags]
    public enum DeviceState : uint
    {
        Active = 0x1,
        Disabled = 0x2,
        NotPresent = 0x4,
        Unplugged = 0x8
    }

    [Flags]
    public enum CLSCTX : uint
    {
        INPROC_SERVER = 0x1,
        INPROC_HANDLER = 0x2,
        LOCAL_SERVER = 0x4,
        REMOTE_SERVER = 0x10,
        ALL = INPROC_SERVER | INPROC_HANDLER | LOCAL_SERVER | REMOTE_SERVER
    }

    public enum EStgmAccess : uint
    {
        STGM_READ = 0x0
    }

    public enum AudioSessionState
    {
        AudioSessionStateInactive = 0,
        AudioSessionStateActive = 1,
        AudioSessionStateExpired = 2
    }

    public enum AUDCLNT_SHAREMODE
    {
        AUDCLNT_SHAREMODE_SHARED,
        AUDCLNT_SHAREMODE_EXCLUSIVE
    }

    [Flags]
    public enum AUDCLNT_STREAMFLAGS : uint
    {
        AUDCLNT_STREAMFLAGS_LOOPBACK = 0x00020000
    }

    [Flags]
    public enum _AUDCLNT_BUFFERFLAGS : uint
    {
        AUDCLNT_BUFFERFLAGS_DATA_DISCONTINUITY = 0x1,
        AUDCLNT_BUFFERFLAGS_SILENT = 0x2,
        AUDCLNT_BUFFERFLAGS_TIMESTAMP_ERROR = 0x4
    }

    /// <summary>
    /// Audio client results: S_OK, S_FAIL for any other failure (E_FAIL's low word), and each
    /// AUDCLNT_E_ code as the low word of its HRESULT, 0x88890000 | value.
    /// </summary>
    public enum AUDCLNT_RETURNFLAGS : uint
    {
        S_OK = 0x0,
        S_FAIL = 0x4005,
        AUDCLNT_E_NOT_INITIALIZED = 0x001,
        AUDCLNT_E_ALREADY_INITIALIZED = 0x002,
        AUDCLNT_E_WRONG_ENDPOINT_TYPE = 0x003,
        AUDCLNT_E_DEVICE_INVALIDATED = 0x004,
        AUDCLNT_E_NOT_STOPPED = 0x005,
        AUDCLNT_E_BUFFER_TOO_LARGE = 0x006,
        AUDCLNT_E_OUT_OF_ORDER = 0x007,
        AUDCLNT_E_UNSUPPORTED_FORMAT = 0x008,
        AUDCLNT_E_INVALID_SIZE = 0x009,
        AUDCLNT_E_DEVICE_IN_USE = 0x00a,
        AUDCLNT_E_BUFFER_OPERATION_PENDING = 0x00b,
        AUDCLNT_E_THREAD_NOT_REGISTERED = 0x00c,
        AUDCLNT_E_EXCLUSIVE_MODE_NOT_ALLOWED = 0x00e,
        AUDCLNT_E_ENDPOINT_CREATE_FAILED = 0x00f,
        AUDCLNT_E_SERVICE_NOT_RUNNING = 0x010,
        AUDCLNT_E_EVENTHANDLE_NOT_EXPECTED = 0x011,
        AUDCLNT_E_EXCLUSIVE_MODE_ONLY = 0x012,
        AUDCLNT_E_BUFDURATION_PERIOD_NOT_EQUAL = 0x013,
        AUDCLNT_E_EVENTHANDLE_NOT_SET = 0x014,
        AUDCLNT_E_INCORRECT_BUFFER_SIZE = 0x015,
        AUDCLNT_E_BUFFER_SIZE_ERROR = 0x016,
        AUDCLNT_E_CPUUSAGE_EXCEEDED = 0x017,
        AUDCLNT_E_BUFFER_ERROR = 0x018,
        AUDCLNT_E_BUFFER_SIZE_NOT_ALIGNED = 0x019,
        AUDCLNT_E_INVALID_DEVICE_PERIOD = 0x020,
        AUDCLNT_E_INVALID_STREAM_FLAG = 0x021,
        AUDCLNT_E_ENDPOINT_OFFLOAD_NOT_CAPABLE = 0x022,
        AUDCLNT_E_OUT_OF_OFFLOAD_RESOURCES = 0x023,
        AUDCLNT_E_OFFLOAD_MODE_ONLY = 0x024,
        AUDCLNT_E_RESOURCES_INVALIDATED = 0x026,
        AUDCLNT_E_RAW_MODE_UNSUPPORTED = 0x027,
        AUDCLNT_E_ENGINE_PERIODICITY_LOCKED = 0x028,
        AUDCLNT_E_ENGINE_FORMAT_LOCKED = 0x029,
        AUDCLNT_E_HEADTRACKING_ENABLED = 0x030,
        AUDCLNT_E_HEADTRACKING_UNSUPPORTED = 0x040
    }
}

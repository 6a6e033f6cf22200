// Stand-in for Windows' Core Audio COM classes (MMDeviceEnumerator and the policy-config class),
// which these machines lack. The audio devices and their sessions are read once per process from
// a text file (coreaudio-devices.txt beside this file, or the one COREAUDIO_DEVICES names); volumes,
// mutes, defaults and states then live in memory. Two exported calls stand in for what hardware
// and other programs do: CoreAudioStandIn_SetEndpointState and CoreAudioStandIn_AddSession.
// Every interface has its full vtable in the Windows SDK's order; methods no caller uses return
// E_NOTIMPL. Registered clients are called with no lock held, since they call back in.
#include "com.h"

#include <algorithm>
#include <chrono>
#include <cmath>
#include <codecvt>
#include <fstream>
#include <locale>
#include <memory>
#include <mutex>
#include <sstream>
#include <vector>

#ifndef COREAUDIO_DEVICES_DEFAULT
#define COREAUDIO_DEVICES_DEFAULT "coreaudio-devices.txt"
#endif

enum { eRender = 0, eCapture = 1, eAll = 2 };
enum { DEVICE_STATE_ACTIVE = 1, DEVICE_STATE_DISABLED = 2, DEVICE_STATE_NOTPRESENT = 4, DEVICE_STATE_UNPLUGGED = 8 };
enum { AudioSessionStateInactive = 0, AudioSessionStateActive = 1 };
enum { VT_EMPTY = 0, VT_LPWSTR = 31 };
enum { WAVE_FORMAT_PCM = 1, WAVE_FORMAT_IEEE_FLOAT = 3 };
#define AUDCLNT_STREAMFLAGS_LOOPBACK 0x00020000
#define AUDCLNT_BUFFERFLAGS_SILENT 0x2
#define AUDCLNT_S_BUFFER_EMPTY ((HRESULT)0x08890001)
#define AUDCLNT_ERR(n) ((HRESULT)(0x88890000 | (n)))
#define AUDCLNT_E_NOT_INITIALIZED AUDCLNT_ERR(0x001)
#define AUDCLNT_E_ALREADY_INITIALIZED AUDCLNT_ERR(0x002)
#define AUDCLNT_E_WRONG_ENDPOINT_TYPE AUDCLNT_ERR(0x003)
#define AUDCLNT_E_NOT_STOPPED AUDCLNT_ERR(0x005)
#define AUDCLNT_E_OUT_OF_ORDER AUDCLNT_ERR(0x007)
#define AUDCLNT_E_UNSUPPORTED_FORMAT AUDCLNT_ERR(0x008)
#define AUDCLNT_E_INVALID_SIZE AUDCLNT_ERR(0x009)

#pragma pack(push, 1)
struct WAVEFORMATEX {
    WORD wFormatTag, nChannels;
    DWORD nSamplesPerSec, nAvgBytesPerSec;
    WORD nBlockAlign, wBitsPerSample, cbSize;
};
#pragma pack(pop)

struct PROPERTYKEY {
    GUID fmtid;
    DWORD pid;
};

struct PROPVARIANT {
    WORD vt, wReserved1, wReserved2, wReserved3;
    union {
        LPWSTR pwszVal;
        BYTE raw[16];
    };
};

struct AUDIO_VOLUME_NOTIFICATION_DATA {
    GUID guidEventContext;
    BOOL bMuted;
    float fMasterVolume;
    UINT32 nChannels;
    float afChannelVolumes[1];
};

static const GUID CLSID_MMDeviceEnumerator = {0xBCDE0395, 0xE52F, 0x467C, {0x8E, 0x3D, 0xC4, 0x57, 0x92, 0x91, 0x69, 0x2E}};
static const GUID CLSID_PolicyConfig = {0x294935CE, 0xF637, 0x4E7C, {0xA4, 0x1B, 0xAB, 0x25, 0x54, 0x60, 0xB8, 0x62}};
static const GUID IID_IMMDeviceEnumerator = {0xA95664D2, 0x9614, 0x4F35, {0xA7, 0x46, 0xDE, 0x8D, 0xB6, 0x36, 0x17, 0xE6}};
static const GUID IID_IMMDeviceCollection = {0x0BD7A1BE, 0x7A1A, 0x44DB, {0x83, 0x97, 0xCC, 0x53, 0x92, 0x38, 0x7B, 0x5E}};
static const GUID IID_IMMDevice = {0xD666063F, 0x1587, 0x4E43, {0x81, 0xF1, 0xB9, 0x48, 0xE8, 0x07, 0x36, 0x3F}};
static const GUID IID_IPropertyStore = {0x886D8EEB, 0x8CF2, 0x4446, {0x8D, 0x02, 0xCD, 0xBA, 0x1D, 0xBD, 0xCF, 0x99}};
static const GUID IID_IAudioEndpointVolume = {0x5CDF2C82, 0x841E, 0x4546, {0x97, 0x22, 0x0C, 0xF7, 0x40, 0x78, 0x22, 0x9A}};
static const GUID IID_IAudioSessionManager2 = {0x77AA99A0, 0x1BD6, 0x484F, {0x8B, 0xC7, 0x2C, 0x65, 0x4C, 0x9A, 0x9B, 0x6F}};
static const GUID IID_IAudioSessionEnumerator = {0xE2F5BB11, 0x0570, 0x40CA, {0xAC, 0xDD, 0x3A, 0xA0, 0x12, 0x77, 0xDE, 0xE8}};
static const GUID IID_IAudioSessionControl = {0xF4B1A599, 0x7266, 0x4319, {0xA8, 0xCA, 0xE7, 0x0A, 0xCB, 0x11, 0xE8, 0xCD}};
static const GUID IID_IAudioSessionControl2 = {0xBFB7FF88, 0x7239, 0x4FC9, {0x8F, 0xA2, 0x07, 0xC9, 0x50, 0xBE, 0x9C, 0x6D}};
static const GUID IID_ISimpleAudioVolume = {0x87CE5498, 0x68D6, 0x44E5, {0x92, 0x15, 0x6D, 0xA4, 0x7E, 0xF8, 0x83, 0xD8}};
static const GUID IID_IAudioClient = {0x1CB9AD4C, 0xDBFA, 0x4C32, {0xB1, 0x78, 0xC2, 0xF5, 0x68, 0xA7, 0x03, 0xB2}};
static const GUID IID_IAudioCaptureClient = {0xC8ADBD64, 0xE71E, 0x48A0, {0xA4, 0xDE, 0x18, 0x5C, 0x39, 0x5C, 0xD3, 0x17}};
static const GUID IID_IPolicyConfigVista = {0x568B9108, 0x44BF, 0x40B4, {0x90, 0x06, 0x86, 0xAF, 0xE5, 0xB5, 0xA6, 0x20}};
static const GUID PKEY_Device_FriendlyName_fmtid = {0xA45C254E, 0xDF1C, 0x4EFD, {0x80, 0x20, 0x67, 0xD1, 0x46, 0xA8, 0x50, 0xE0}};
static const GUID PKEY_DeviceClass_IconPath_fmtid = {0x259ABFFC, 0x50A7, 0x47CE, {0xAF, 0x08, 0x68, 0xC9, 0xA7, 0xD7, 0x33, 0x66}};

// ---- The interfaces, as the Windows SDK orders them ----

struct IMMDevice;
struct IMMDeviceCollection;
struct IPropertyStore;
struct IAudioSessionControl;

struct IMMNotificationClient : IUnknown {
    virtual HRESULT OnDeviceStateChanged(LPCWSTR deviceId, DWORD newState) = 0;
    virtual HRESULT OnDeviceAdded(LPCWSTR deviceId) = 0;
    virtual HRESULT OnDeviceRemoved(LPCWSTR deviceId) = 0;
    virtual HRESULT OnDefaultDeviceChanged(int flow, int role, LPCWSTR defaultDeviceId) = 0;
    virtual HRESULT OnPropertyValueChanged(LPCWSTR deviceId, const PROPERTYKEY key) = 0;
};

struct IAudioEndpointVolumeCallback : IUnknown {
    virtual HRESULT OnNotify(AUDIO_VOLUME_NOTIFICATION_DATA *notify) = 0;
};

struct IAudioSessionNotification : IUnknown {
    virtual HRESULT OnSessionCreated(IAudioSessionControl *newSession) = 0;
};

struct IMMDeviceEnumerator : IUnknown {
    virtual HRESULT EnumAudioEndpoints(int dataFlow, DWORD stateMask, IMMDeviceCollection **devices) = 0;
    virtual HRESULT GetDefaultAudioEndpoint(int dataFlow, int role, IMMDevice **endpoint) = 0;
    virtual HRESULT GetDevice(LPCWSTR id, IMMDevice **device) = 0;
    virtual HRESULT RegisterEndpointNotificationCallback(IMMNotificationClient *client) = 0;
    virtual HRESULT UnregisterEndpointNotificationCallback(IMMNotificationClient *client) = 0;
};

struct IMMDeviceCollection : IUnknown {
    virtual HRESULT GetCount(UINT32 *count) = 0;
    virtual HRESULT Item(UINT32 index, IMMDevice **device) = 0;
};

struct IMMDevice : IUnknown {
    virtual HRESULT Activate(const GUID &iid, DWORD clsCtx, void *activationParams, void **ppInterface) = 0;
    virtual HRESULT OpenPropertyStore(DWORD stgmAccess, IPropertyStore **properties) = 0;
    virtual HRESULT GetId(LPWSTR *id) = 0;
    virtual HRESULT GetState(DWORD *state) = 0;
};

struct IPropertyStore : IUnknown {
    virtual HRESULT GetCount(DWORD *count) = 0;
    virtual HRESULT GetAt(DWORD index, PROPERTYKEY *key) = 0;
    virtual HRESULT GetValue(const PROPERTYKEY &key, PROPVARIANT *value) = 0;
    virtual HRESULT SetValue(const PROPERTYKEY &key, const PROPVARIANT &value) = 0;
    virtual HRESULT Commit() = 0;
};

struct IAudioEndpointVolume : IUnknown {
    virtual HRESULT RegisterControlChangeNotify(IAudioEndpointVolumeCallback *notify) = 0;
    virtual HRESULT UnregisterControlChangeNotify(IAudioEndpointVolumeCallback *notify) = 0;
    virtual HRESULT GetChannelCount(UINT32 *count) = 0;
    virtual HRESULT SetMasterVolumeLevel(float levelDB, const GUID *context) = 0;
    virtual HRESULT SetMasterVolumeLevelScalar(float level, const GUID *context) = 0;
    virtual HRESULT GetMasterVolumeLevel(float *levelDB) = 0;
    virtual HRESULT GetMasterVolumeLevelScalar(float *level) = 0;
    virtual HRESULT SetChannelVolumeLevel(UINT32 channel, float levelDB, const GUID *context) = 0;
    virtual HRESULT SetChannelVolumeLevelScalar(UINT32 channel, float level, const GUID *context) = 0;
    virtual HRESULT GetChannelVolumeLevel(UINT32 channel, float *levelDB) = 0;
    virtual HRESULT GetChannelVolumeLevelScalar(UINT32 channel, float *level) = 0;
    virtual HRESULT SetMute(BOOL mute, const GUID *context) = 0;
    virtual HRESULT GetMute(BOOL *mute) = 0;
    virtual HRESULT GetVolumeStepInfo(UINT32 *step, UINT32 *stepCount) = 0;
    virtual HRESULT VolumeStepUp(const GUID *context) = 0;
    virtual HRESULT VolumeStepDown(const GUID *context) = 0;
    virtual HRESULT QueryHardwareSupport(DWORD *mask) = 0;
    virtual HRESULT GetVolumeRange(float *minDB, float *maxDB, float *incrementDB) = 0;
};

struct IAudioSessionEnumerator : IUnknown {
    virtual HRESULT GetCount(int *count) = 0;
    virtual HRESULT GetSession(int index, IAudioSessionControl **session) = 0;
};

struct IAudioSessionManager2 : IUnknown {
    virtual HRESULT GetAudioSessionControl(const GUID *sessionGuid, DWORD streamFlags, IAudioSessionControl **control) = 0;
    virtual HRESULT GetSimpleAudioVolume(const GUID *sessionGuid, DWORD streamFlags, IUnknown **volume) = 0;
    virtual HRESULT GetSessionEnumerator(IAudioSessionEnumerator **sessionEnum) = 0;
    virtual HRESULT RegisterSessionNotification(IAudioSessionNotification *notification) = 0;
    virtual HRESULT UnregisterSessionNotification(IAudioSessionNotification *notification) = 0;
    virtual HRESULT RegisterDuckNotification(LPCWSTR sessionId, IUnknown *duckNotification) = 0;
    virtual HRESULT UnregisterDuckNotification(IUnknown *duckNotification) = 0;
};

struct IAudioSessionControl : IUnknown {
    virtual HRESULT GetState(int *state) = 0;
    virtual HRESULT GetDisplayName(LPWSTR *name) = 0;
    virtual HRESULT SetDisplayName(LPCWSTR name, const GUID *context) = 0;
    virtual HRESULT GetIconPath(LPWSTR *path) = 0;
    virtual HRESULT SetIconPath(LPCWSTR path, const GUID *context) = 0;
    virtual HRESULT GetGroupingParam(GUID *param) = 0;
    virtual HRESULT SetGroupingParam(const GUID *param, const GUID *context) = 0;
    virtual HRESULT RegisterAudioSessionNotification(IUnknown *notifications) = 0;
    virtual HRESULT UnregisterAudioSessionNotification(IUnknown *notifications) = 0;
};

struct IAudioSessionControl2 : IAudioSessionControl {
    virtual HRESULT GetSessionIdentifier(LPWSTR *id) = 0;
    virtual HRESULT GetSessionInstanceIdentifier(LPWSTR *id) = 0;
    virtual HRESULT GetProcessId(DWORD *pid) = 0;
    virtual HRESULT IsSystemSoundsSession() = 0;
    virtual HRESULT SetDuckingPreference(BOOL optOut) = 0;
};

struct ISimpleAudioVolume : IUnknown {
    virtual HRESULT SetMasterVolume(float level, const GUID *context) = 0;
    virtual HRESULT GetMasterVolume(float *level) = 0;
    virtual HRESULT SetMute(BOOL mute, const GUID *context) = 0;
    virtual HRESULT GetMute(BOOL *mute) = 0;
};

struct IAudioClient : IUnknown {
    virtual HRESULT Initialize(int shareMode, DWORD streamFlags, int64_t bufferDuration, int64_t periodicity, const WAVEFORMATEX *format, const GUID *sessionGuid) = 0;
    virtual HRESULT GetBufferSize(UINT32 *frames) = 0;
    virtual HRESULT GetStreamLatency(int64_t *latency) = 0;
    virtual HRESULT GetCurrentPadding(UINT32 *frames) = 0;
    virtual HRESULT IsFormatSupported(int shareMode, const WAVEFORMATEX *format, WAVEFORMATEX **closest) = 0;
    virtual HRESULT GetMixFormat(WAVEFORMATEX **format) = 0;
    virtual HRESULT GetDevicePeriod(int64_t *defaultPeriod, int64_t *minimumPeriod) = 0;
    virtual HRESULT Start() = 0;
    virtual HRESULT Stop() = 0;
    virtual HRESULT Reset() = 0;
    virtual HRESULT SetEventHandle(void *eventHandle) = 0;
    virtual HRESULT GetService(const GUID &riid, void **service) = 0;
};

struct IAudioCaptureClient : IUnknown {
    virtual HRESULT GetBuffer(BYTE **data, UINT32 *framesToRead, DWORD *flags, uint64_t *devicePosition, uint64_t *qpcPosition) = 0;
    virtual HRESULT ReleaseBuffer(UINT32 framesRead) = 0;
    virtual HRESULT GetNextPacketSize(UINT32 *framesInNextPacket) = 0;
};

struct IPolicyConfigVista : IUnknown {
    virtual HRESULT GetMixFormat(LPCWSTR deviceId, WAVEFORMATEX **format) = 0;
    virtual HRESULT GetDeviceFormat(LPCWSTR deviceId, int isDefault, WAVEFORMATEX **format) = 0;
    virtual HRESULT SetDeviceFormat(LPCWSTR deviceId, WAVEFORMATEX *endpointFormat, WAVEFORMATEX *mixFormat) = 0;
    virtual HRESULT GetProcessingPeriod(LPCWSTR deviceId, int isDefault, int64_t *defaultPeriod, int64_t *minimumPeriod) = 0;
    virtual HRESULT SetProcessingPeriod(LPCWSTR deviceId, int64_t *period) = 0;
    virtual HRESULT GetShareMode(LPCWSTR deviceId, void *mode) = 0;
    virtual HRESULT SetShareMode(LPCWSTR deviceId, void *mode) = 0;
    virtual HRESULT GetPropertyValue(LPCWSTR deviceId, const PROPERTYKEY &key, PROPVARIANT *value) = 0;
    virtual HRESULT SetPropertyValue(LPCWSTR deviceId, const PROPERTYKEY &key, PROPVARIANT *value) = 0;
    virtual HRESULT SetDefaultEndpoint(LPCWSTR deviceId, int role) = 0;
    virtual HRESULT SetEndpointVisibility(LPCWSTR deviceId, int isVisible) = 0;
};

// ---- The devices ----

struct Session {
    DWORD pid;
    std::u16string name, identifier;
    int state;
    float volume;
    bool mute, system;
};

struct Endpoint {
    int flow;
    std::u16string id, name, icon;
    DWORD state;
    float volume;
    bool mute, isDefault;
    WAVEFORMATEX format;
    double tone;
    std::vector<std::unique_ptr<Session>> sessions;
    std::vector<IAudioEndpointVolumeCallback *> volumeCallbacks;
    std::vector<IAudioSessionNotification *> sessionNotifications;
};

static std::recursive_mutex g_lock;
static std::vector<std::unique_ptr<Endpoint>> g_endpoints;
static std::vector<IMMNotificationClient *> g_clients;

static std::u16string Utf16(const std::string &s) {
    return std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().from_bytes(s);
}

static DWORD ParseState(const std::string &s) {
    if (s == "disabled") return DEVICE_STATE_DISABLED;
    if (s == "notpresent") return DEVICE_STATE_NOTPRESENT;
    if (s == "unplugged") return DEVICE_STATE_UNPLUGGED;
    return DEVICE_STATE_ACTIVE;
}

static Endpoint *FindEndpoint(const std::u16string &id) {
    for (auto &ep : g_endpoints)
        if (ep->id == id) return ep.get();
    return nullptr;
}

// One line a device or session, fields separated by ';' (see the file's own header).
static void LoadDevices() {
    const char *path = getenv("COREAUDIO_DEVICES");
    std::ifstream in(path && *path ? path : COREAUDIO_DEVICES_DEFAULT);
    std::string line;
    while (std::getline(in, line)) {
        std::vector<std::string> f;
        std::stringstream fields(line);
        std::string field;
        while (std::getline(fields, field, ';')) {
            size_t b = field.find_first_not_of(" \t\r"), e = field.find_last_not_of(" \t\r");
            f.push_back(b == std::string::npos ? "" : field.substr(b, e - b + 1));
        }
        if (f.empty()) continue;
        if ((f[0] == "render" || f[0] == "capture") && f.size() >= 8) {
            auto ep = std::make_unique<Endpoint>();
            ep->flow = f[0] == "render" ? eRender : eCapture;
            ep->id = Utf16(f[1]);
            ep->name = Utf16(f[2]);
            ep->icon = Utf16(f[3]);
            ep->state = ParseState(f[4]);
            ep->volume = std::stof(f[5]);
            ep->mute = f[6] == "1";
            ep->isDefault = f[7] == "default";
            bool isFloat = f.size() >= 12 && f[8] == "float32";
            WORD channels = f.size() >= 12 ? (WORD)std::stoi(f[10]) : 2;
            WORD bits = isFloat ? 32 : 16;
            DWORD rate = f.size() >= 12 ? (DWORD)std::stoul(f[9]) : 48000;
            ep->format = {(WORD)(isFloat ? WAVE_FORMAT_IEEE_FLOAT : WAVE_FORMAT_PCM), channels, rate,
                          rate * channels * bits / 8, (WORD)(channels * bits / 8), bits, 0};
            ep->tone = f.size() >= 12 ? std::stod(f[11]) : 0;
            g_endpoints.push_back(std::move(ep));
        } else if (f[0] == "session" && f.size() >= 9) {
            Endpoint *ep = FindEndpoint(Utf16(f[1]));
            if (ep)
                ep->sessions.push_back(std::unique_ptr<Session>(new Session{
                    (DWORD)std::stoul(f[2]), Utf16(f[3]), Utf16(f[4]),
                    f[5] == "active" ? AudioSessionStateActive : AudioSessionStateInactive,
                    std::stof(f[6]), f[7] == "1", f[8] == "system"}));
        }
    }
}

static void EnsureLoaded() {
    static std::once_flag once;
    std::call_once(once, LoadDevices);
}

// Copies a list of registered clients under the lock, each with a reference of its own, so they
// can be called after the lock is let go.
template <class T>
static std::vector<T *> Snapshot(const std::vector<T *> &list) {
    std::lock_guard<std::recursive_mutex> guard(g_lock);
    for (T *item : list) item->AddRef();
    return list;
}

template <class T>
static HRESULT Register(std::vector<T *> &list, T *item) {
    if (!item) return E_POINTER;
    std::lock_guard<std::recursive_mutex> guard(g_lock);
    item->AddRef();
    list.push_back(item);
    return S_OK;
}

template <class T>
static HRESULT Unregister(std::vector<T *> &list, T *item) {
    std::lock_guard<std::recursive_mutex> guard(g_lock);
    for (auto it = list.begin(); it != list.end(); ++it) {
        if (*it == item) {
            list.erase(it);
            item->Release();
            return S_OK;
        }
    }
    return E_NOTFOUND;
}

// ---- The classes ----

class PropertyStore : public IPropertyStore {
    Endpoint *ep_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IPropertyStore ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    explicit PropertyStore(Endpoint *ep) : ep_(ep) {}
    HRESULT GetCount(DWORD *) override { return E_NOTIMPL; }
    HRESULT GetAt(DWORD, PROPERTYKEY *) override { return E_NOTIMPL; }
    HRESULT GetValue(const PROPERTYKEY &key, PROPVARIANT *value) override {
        memset(value, 0, sizeof(PROPVARIANT));
        value->vt = VT_EMPTY;
        if (key.fmtid == PKEY_Device_FriendlyName_fmtid && key.pid == 14) {
            value->vt = VT_LPWSTR;
            value->pwszVal = CopyString(ep_->name);
        } else if (key.fmtid == PKEY_DeviceClass_IconPath_fmtid && key.pid == 12) {
            value->vt = VT_LPWSTR;
            value->pwszVal = CopyString(ep_->icon);
        }
        return S_OK;
    }
    HRESULT SetValue(const PROPERTYKEY &, const PROPVARIANT &) override { return E_NOTIMPL; }
    HRESULT Commit() override { return E_NOTIMPL; }
};

class EndpointVolume : public IAudioEndpointVolume {
    Endpoint *ep_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IAudioEndpointVolume ? this : nullptr; }

    // Tells every registered callback the new volume and mute.
    void Notify(const GUID *context) {
        AUDIO_VOLUME_NOTIFICATION_DATA data = {};
        {
            std::lock_guard<std::recursive_mutex> guard(g_lock);
            if (context) data.guidEventContext = *context;
            data.bMuted = ep_->mute;
            data.fMasterVolume = data.afChannelVolumes[0] = ep_->volume;
            data.nChannels = 1;
        }
        for (IAudioEndpointVolumeCallback *callback : Snapshot(ep_->volumeCallbacks)) {
            callback->OnNotify(&data);
            callback->Release();
        }
    }

public:
    COM_UNKNOWN_METHODS
    explicit EndpointVolume(Endpoint *ep) : ep_(ep) {}
    HRESULT RegisterControlChangeNotify(IAudioEndpointVolumeCallback *notify) override { return Register(ep_->volumeCallbacks, notify); }
    HRESULT UnregisterControlChangeNotify(IAudioEndpointVolumeCallback *notify) override { return Unregister(ep_->volumeCallbacks, notify); }
    HRESULT GetChannelCount(UINT32 *) override { return E_NOTIMPL; }
    HRESULT SetMasterVolumeLevel(float, const GUID *) override { return E_NOTIMPL; }
    HRESULT SetMasterVolumeLevelScalar(float level, const GUID *context) override {
        if (level < 0 || level > 1) return E_INVALIDARG;
        {
            std::lock_guard<std::recursive_mutex> guard(g_lock);
            ep_->volume = level;
        }
        Notify(context);
        return S_OK;
    }
    HRESULT GetMasterVolumeLevel(float *) override { return E_NOTIMPL; }
    HRESULT GetMasterVolumeLevelScalar(float *level) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        *level = ep_->volume;
        return S_OK;
    }
    HRESULT SetChannelVolumeLevel(UINT32, float, const GUID *) override { return E_NOTIMPL; }
    HRESULT SetChannelVolumeLevelScalar(UINT32, float, const GUID *) override { return E_NOTIMPL; }
    HRESULT GetChannelVolumeLevel(UINT32, float *) override { return E_NOTIMPL; }
    HRESULT GetChannelVolumeLevelScalar(UINT32, float *) override { return E_NOTIMPL; }
    HRESULT SetMute(BOOL mute, const GUID *context) override {
        {
            std::lock_guard<std::recursive_mutex> guard(g_lock);
            ep_->mute = mute != 0;
        }
        Notify(context);
        return S_OK;
    }
    HRESULT GetMute(BOOL *mute) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        *mute = ep_->mute;
        return S_OK;
    }
    HRESULT GetVolumeStepInfo(UINT32 *, UINT32 *) override { return E_NOTIMPL; }
    HRESULT VolumeStepUp(const GUID *) override { return E_NOTIMPL; }
    HRESULT VolumeStepDown(const GUID *) override { return E_NOTIMPL; }
    HRESULT QueryHardwareSupport(DWORD *) override { return E_NOTIMPL; }
    HRESULT GetVolumeRange(float *, float *, float *) override { return E_NOTIMPL; }
};

// One session, as IAudioSessionControl, IAudioSessionControl2 and ISimpleAudioVolume.
class SessionControl : public IAudioSessionControl2, public ISimpleAudioVolume {
    Session *session_;
    void *Find(const GUID &iid) {
        if (iid == IID_IUnknown || iid == IID_IAudioSessionControl || iid == IID_IAudioSessionControl2)
            return static_cast<IAudioSessionControl2 *>(this);
        return iid == IID_ISimpleAudioVolume ? static_cast<ISimpleAudioVolume *>(this) : nullptr;
    }
    HRESULT CopyOut(const std::u16string &s, LPWSTR *out) {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        *out = CopyString(s);
        return S_OK;
    }

public:
    COM_UNKNOWN_METHODS
    explicit SessionControl(Session *session) : session_(session) {}
    HRESULT GetState(int *state) override { *state = session_->state; return S_OK; }
    HRESULT GetDisplayName(LPWSTR *name) override { return CopyOut(session_->name, name); }
    HRESULT SetDisplayName(LPCWSTR, const GUID *) override { return E_NOTIMPL; }
    HRESULT GetIconPath(LPWSTR *) override { return E_NOTIMPL; }
    HRESULT SetIconPath(LPCWSTR, const GUID *) override { return E_NOTIMPL; }
    HRESULT GetGroupingParam(GUID *) override { return E_NOTIMPL; }
    HRESULT SetGroupingParam(const GUID *, const GUID *) override { return E_NOTIMPL; }
    HRESULT RegisterAudioSessionNotification(IUnknown *) override { return E_NOTIMPL; }
    HRESULT UnregisterAudioSessionNotification(IUnknown *) override { return E_NOTIMPL; }
    HRESULT GetSessionIdentifier(LPWSTR *id) override { return CopyOut(session_->identifier, id); }
    HRESULT GetSessionInstanceIdentifier(LPWSTR *) override { return E_NOTIMPL; }
    HRESULT GetProcessId(DWORD *pid) override { *pid = session_->pid; return S_OK; }
    HRESULT IsSystemSoundsSession() override { return session_->system ? S_OK : S_FALSE; }
    HRESULT SetDuckingPreference(BOOL) override { return E_NOTIMPL; }
    HRESULT SetMasterVolume(float level, const GUID *) override {
        if (level < 0 || level > 1) return E_INVALIDARG;
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        session_->volume = level;
        return S_OK;
    }
    HRESULT GetMasterVolume(float *level) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        *level = session_->volume;
        return S_OK;
    }
    HRESULT SetMute(BOOL mute, const GUID *) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        session_->mute = mute != 0;
        return S_OK;
    }
    HRESULT GetMute(BOOL *mute) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        *mute = session_->mute;
        return S_OK;
    }
};

class SessionEnumerator : public IAudioSessionEnumerator {
    std::vector<Session *> sessions_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IAudioSessionEnumerator ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    explicit SessionEnumerator(Endpoint *ep) {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        for (auto &s : ep->sessions) sessions_.push_back(s.get());
    }
    HRESULT GetCount(int *count) override { *count = (int)sessions_.size(); return S_OK; }
    HRESULT GetSession(int index, IAudioSessionControl **session) override {
        if (index < 0 || index >= (int)sessions_.size()) return E_INVALIDARG;
        *session = new SessionControl(sessions_[index]);
        return S_OK;
    }
};

class SessionManager : public IAudioSessionManager2 {
    Endpoint *ep_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IAudioSessionManager2 ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    explicit SessionManager(Endpoint *ep) : ep_(ep) {}
    HRESULT GetAudioSessionControl(const GUID *, DWORD, IAudioSessionControl **) override { return E_NOTIMPL; }
    HRESULT GetSimpleAudioVolume(const GUID *, DWORD, IUnknown **) override { return E_NOTIMPL; }
    HRESULT GetSessionEnumerator(IAudioSessionEnumerator **sessionEnum) override {
        *sessionEnum = new SessionEnumerator(ep_);
        return S_OK;
    }
    HRESULT RegisterSessionNotification(IAudioSessionNotification *n) override { return Register(ep_->sessionNotifications, n); }
    HRESULT UnregisterSessionNotification(IAudioSessionNotification *n) override { return Unregister(ep_->sessionNotifications, n); }
    HRESULT RegisterDuckNotification(LPCWSTR, IUnknown *) override { return E_NOTIMPL; }
    HRESULT UnregisterDuckNotification(IUnknown *) override { return E_NOTIMPL; }
};

// A shared-mode loopback stream of a render endpoint. The endpoint plays a 440 Hz tone of its
// amplitude (silence at 0); frames become available as the clock runs from Start.
class AudioClient : public IAudioClient {
    Endpoint *ep_;
    bool initialized_ = false, started_ = false;
    std::chrono::steady_clock::time_point start_;
    uint64_t delivered_ = 0;
    UINT32 outstanding_ = 0;
    std::vector<BYTE> buffer_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IAudioClient ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    explicit AudioClient(Endpoint *ep) : ep_(ep) {}

    HRESULT Initialize(int shareMode, DWORD streamFlags, int64_t, int64_t, const WAVEFORMATEX *format, const GUID *) override {
        if (initialized_) return AUDCLNT_E_ALREADY_INITIALIZED;
        if (shareMode != 0 || !(streamFlags & AUDCLNT_STREAMFLAGS_LOOPBACK)) return E_NOTIMPL;
        if (ep_->flow != eRender) return AUDCLNT_E_WRONG_ENDPOINT_TYPE;
        if (!format) return E_POINTER;
        if (format->wFormatTag != ep_->format.wFormatTag || format->wBitsPerSample != ep_->format.wBitsPerSample ||
            format->nChannels != ep_->format.nChannels || format->nSamplesPerSec != ep_->format.nSamplesPerSec)
            return AUDCLNT_E_UNSUPPORTED_FORMAT;
        initialized_ = true;
        return S_OK;
    }
    HRESULT GetBufferSize(UINT32 *) override { return E_NOTIMPL; }
    HRESULT GetStreamLatency(int64_t *) override { return E_NOTIMPL; }
    HRESULT GetCurrentPadding(UINT32 *) override { return E_NOTIMPL; }
    HRESULT IsFormatSupported(int, const WAVEFORMATEX *, WAVEFORMATEX **) override { return E_NOTIMPL; }
    HRESULT GetMixFormat(WAVEFORMATEX **format) override {
        *format = (WAVEFORMATEX *)malloc(sizeof(WAVEFORMATEX));
        **format = ep_->format;
        return S_OK;
    }
    HRESULT GetDevicePeriod(int64_t *, int64_t *) override { return E_NOTIMPL; }
    HRESULT Start() override {
        if (!initialized_) return AUDCLNT_E_NOT_INITIALIZED;
        if (started_) return AUDCLNT_E_NOT_STOPPED;
        started_ = true;
        start_ = std::chrono::steady_clock::now();
        delivered_ = 0;
        return S_OK;
    }
    HRESULT Stop() override {
        if (!initialized_) return AUDCLNT_E_NOT_INITIALIZED;
        bool wasStarted = started_;
        started_ = false;
        return wasStarted ? S_OK : S_FALSE;
    }
    HRESULT Reset() override { return E_NOTIMPL; }
    HRESULT SetEventHandle(void *) override { return E_NOTIMPL; }
    HRESULT GetService(const GUID &riid, void **service) override;

    // Up to 10 ms of the frames played since Start and not yet read.
    UINT32 NextPacketSize() {
        if (!started_) return 0;
        double seconds = std::chrono::duration<double>(std::chrono::steady_clock::now() - start_).count();
        uint64_t played = (uint64_t)(seconds * ep_->format.nSamplesPerSec);
        uint64_t available = played > delivered_ ? played - delivered_ : 0;
        return (UINT32)std::min<uint64_t>(available, ep_->format.nSamplesPerSec / 100);
    }

    HRESULT GetBuffer(BYTE **data, UINT32 *frames, DWORD *flags, uint64_t *devicePosition) {
        if (outstanding_) return AUDCLNT_E_OUT_OF_ORDER;
        UINT32 n = NextPacketSize();
        *data = nullptr;
        *frames = n;
        *flags = ep_->tone == 0 ? AUDCLNT_BUFFERFLAGS_SILENT : 0;
        if (devicePosition) *devicePosition = delivered_;
        if (n == 0) return AUDCLNT_S_BUFFER_EMPTY;

        const WAVEFORMATEX &f = ep_->format;
        buffer_.assign((size_t)n * f.nBlockAlign, 0);
        for (UINT32 i = 0; i < n; i++) {
            double v = ep_->tone * sin(2 * M_PI * 440.0 * (double)(delivered_ + i) / f.nSamplesPerSec);
            for (WORD c = 0; c < f.nChannels; c++) {
                BYTE *sample = &buffer_[(size_t)i * f.nBlockAlign + c * (f.wBitsPerSample / 8)];
                if (f.wFormatTag == WAVE_FORMAT_IEEE_FLOAT) {
                    float s = (float)v;
                    memcpy(sample, &s, sizeof s);
                } else {
                    int16_t s = (int16_t)lrint(v * 32767);
                    memcpy(sample, &s, sizeof s);
                }
            }
        }
        outstanding_ = n;
        *data = buffer_.data();
        return S_OK;
    }

    HRESULT ReleaseBuffer(UINT32 framesRead) {
        if (framesRead == 0) {
            outstanding_ = 0;
            return S_OK;
        }
        if (framesRead != outstanding_) return AUDCLNT_E_INVALID_SIZE;
        delivered_ += framesRead;
        outstanding_ = 0;
        return S_OK;
    }
};

class CaptureClient : public IAudioCaptureClient {
    AudioClient *client_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IAudioCaptureClient ? this : nullptr; }
    ~CaptureClient() { client_->Release(); }

public:
    COM_UNKNOWN_METHODS
    explicit CaptureClient(AudioClient *client) : client_(client) { client_->AddRef(); }
    HRESULT GetBuffer(BYTE **data, UINT32 *frames, DWORD *flags, uint64_t *devicePosition, uint64_t *) override {
        return client_->GetBuffer(data, frames, flags, devicePosition);
    }
    HRESULT ReleaseBuffer(UINT32 framesRead) override { return client_->ReleaseBuffer(framesRead); }
    HRESULT GetNextPacketSize(UINT32 *frames) override {
        *frames = client_->NextPacketSize();
        return S_OK;
    }
};

HRESULT AudioClient::GetService(const GUID &riid, void **service) {
    if (!initialized_) return AUDCLNT_E_NOT_INITIALIZED;
    if (!(riid == IID_IAudioCaptureClient)) return E_NOINTERFACE;
    *service = static_cast<IAudioCaptureClient *>(new CaptureClient(this));
    return S_OK;
}

class Device : public IMMDevice {
    Endpoint *ep_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IMMDevice ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    explicit Device(Endpoint *ep) : ep_(ep) {}
    HRESULT Activate(const GUID &iid, DWORD, void *, void **ppInterface) override {
        if (iid == IID_IAudioEndpointVolume) return HandOver(new EndpointVolume(ep_), iid, ppInterface);
        if (iid == IID_IAudioSessionManager2) return HandOver(new SessionManager(ep_), iid, ppInterface);
        if (iid == IID_IAudioClient) return HandOver(new AudioClient(ep_), iid, ppInterface);
        *ppInterface = nullptr;
        return E_NOINTERFACE;
    }
    HRESULT OpenPropertyStore(DWORD, IPropertyStore **properties) override {
        *properties = new PropertyStore(ep_);
        return S_OK;
    }
    HRESULT GetId(LPWSTR *id) override { *id = CopyString(ep_->id); return S_OK; }
    HRESULT GetState(DWORD *state) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        *state = ep_->state;
        return S_OK;
    }
};

class DeviceCollection : public IMMDeviceCollection {
    std::vector<Endpoint *> endpoints_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IMMDeviceCollection ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    explicit DeviceCollection(std::vector<Endpoint *> endpoints) : endpoints_(std::move(endpoints)) {}
    HRESULT GetCount(UINT32 *count) override { *count = (UINT32)endpoints_.size(); return S_OK; }
    HRESULT Item(UINT32 index, IMMDevice **device) override {
        if (index >= endpoints_.size()) {
            *device = nullptr;
            return E_INVALIDARG;
        }
        *device = new Device(endpoints_[index]);
        return S_OK;
    }
};

class DeviceEnumerator : public IMMDeviceEnumerator {
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IMMDeviceEnumerator ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    HRESULT EnumAudioEndpoints(int dataFlow, DWORD stateMask, IMMDeviceCollection **devices) override {
        std::vector<Endpoint *> found;
        {
            std::lock_guard<std::recursive_mutex> guard(g_lock);
            for (auto &ep : g_endpoints)
                if ((dataFlow == eAll || ep->flow == dataFlow) && (ep->state & stateMask)) found.push_back(ep.get());
        }
        *devices = new DeviceCollection(std::move(found));
        return S_OK;
    }
    // One default a flow, for every role.
    HRESULT GetDefaultAudioEndpoint(int dataFlow, int, IMMDevice **endpoint) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        for (auto &ep : g_endpoints) {
            if (ep->flow == dataFlow && ep->isDefault && ep->state == DEVICE_STATE_ACTIVE) {
                *endpoint = new Device(ep.get());
                return S_OK;
            }
        }
        *endpoint = nullptr;
        return E_NOTFOUND;
    }
    HRESULT GetDevice(LPCWSTR id, IMMDevice **device) override {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        Endpoint *ep = id ? FindEndpoint(id) : nullptr;
        *device = ep ? new Device(ep) : nullptr;
        return ep ? S_OK : E_NOTFOUND;
    }
    HRESULT RegisterEndpointNotificationCallback(IMMNotificationClient *client) override { return Register(g_clients, client); }
    HRESULT UnregisterEndpointNotificationCallback(IMMNotificationClient *client) override { return Unregister(g_clients, client); }
};

class PolicyConfig : public IPolicyConfigVista {
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_IPolicyConfigVista ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    HRESULT GetMixFormat(LPCWSTR, WAVEFORMATEX **) override { return E_NOTIMPL; }
    HRESULT GetDeviceFormat(LPCWSTR, int, WAVEFORMATEX **) override { return E_NOTIMPL; }
    HRESULT SetDeviceFormat(LPCWSTR, WAVEFORMATEX *, WAVEFORMATEX *) override { return E_NOTIMPL; }
    HRESULT GetProcessingPeriod(LPCWSTR, int, int64_t *, int64_t *) override { return E_NOTIMPL; }
    HRESULT SetProcessingPeriod(LPCWSTR, int64_t *) override { return E_NOTIMPL; }
    HRESULT GetShareMode(LPCWSTR, void *) override { return E_NOTIMPL; }
    HRESULT SetShareMode(LPCWSTR, void *) override { return E_NOTIMPL; }
    HRESULT GetPropertyValue(LPCWSTR, const PROPERTYKEY &, PROPVARIANT *) override { return E_NOTIMPL; }
    HRESULT SetPropertyValue(LPCWSTR, const PROPERTYKEY &, PROPVARIANT *) override { return E_NOTIMPL; }
    // Makes an active endpoint its flow's default and tells every registered client.
    HRESULT SetDefaultEndpoint(LPCWSTR deviceId, int role) override {
        int flow;
        {
            std::lock_guard<std::recursive_mutex> guard(g_lock);
            Endpoint *target = deviceId ? FindEndpoint(deviceId) : nullptr;
            if (!target) return E_NOTFOUND;
            if (target->state != DEVICE_STATE_ACTIVE) return E_INVALIDARG;
            flow = target->flow;
            for (auto &ep : g_endpoints)
                if (ep->flow == flow) ep->isDefault = ep.get() == target;
        }
        for (IMMNotificationClient *client : Snapshot(g_clients)) {
            client->OnDefaultDeviceChanged(flow, role, deviceId);
            client->Release();
        }
        return S_OK;
    }
    HRESULT SetEndpointVisibility(LPCWSTR, int) override { return E_NOTIMPL; }
};

HRESULT CreateCoreAudioClass(const GUID &clsid, const GUID &riid, void **ppv) {
    EnsureLoaded();
    if (clsid == CLSID_MMDeviceEnumerator) return HandOver(new DeviceEnumerator(), riid, ppv);
    if (clsid == CLSID_PolicyConfig) return HandOver(new PolicyConfig(), riid, ppv);
    return REGDB_E_CLASSNOTREG;
}

// ---- What hardware and other programs do ----

// Plugs, unplugs, disables or enables an endpoint (a DEVICE_STATE_ value) and tells every
// registered client.
extern "C" HRESULT CoreAudioStandIn_SetEndpointState(LPCWSTR deviceId, DWORD state) {
    EnsureLoaded();
    {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        Endpoint *ep = deviceId ? FindEndpoint(deviceId) : nullptr;
        if (!ep) return E_NOTFOUND;
        ep->state = state;
    }
    for (IMMNotificationClient *client : Snapshot(g_clients)) {
        client->OnDeviceStateChanged(deviceId, state);
        client->Release();
    }
    return S_OK;
}

// A program starts a session on an endpoint, at full volume and not muted; the endpoint's
// registered session notifications are told.
extern "C" HRESULT CoreAudioStandIn_AddSession(LPCWSTR endpointId, DWORD pid, LPCWSTR displayName, LPCWSTR identifier, BOOL active) {
    EnsureLoaded();
    Endpoint *ep;
    Session *session;
    {
        std::lock_guard<std::recursive_mutex> guard(g_lock);
        ep = endpointId ? FindEndpoint(endpointId) : nullptr;
        if (!ep || !displayName || !identifier) return E_INVALIDARG;
        session = new Session{pid, displayName, identifier, active ? AudioSessionStateActive : AudioSessionStateInactive, 1.0f, false, false};
        ep->sessions.push_back(std::unique_ptr<Session>(session));
    }
    for (IAudioSessionNotification *notification : Snapshot(ep->sessionNotifications)) {
        SessionControl *control = new SessionControl(session);
        notification->OnSessionCreated(control);
        control->Release();
        notification->Release();
    }
    return S_OK;
}

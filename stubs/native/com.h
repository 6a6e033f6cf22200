// Stand-in for the parts of Windows' COM headers that the native stand-ins need: the basic types,
// GUIDs, IUnknown and a reference count. Methods use the platform's calling convention, as Mono
// calls them on Linux.
#pragma once
#include <atomic>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <string>

typedef int32_t HRESULT;
typedef uint32_t DWORD;
typedef uint32_t UINT32;
typedef uint32_t ULONG;
typedef int32_t BOOL;
typedef uint16_t WORD;
typedef uint8_t BYTE;
typedef char16_t WCHAR;
typedef const WCHAR *LPCWSTR;
typedef WCHAR *LPWSTR;

#define S_OK ((HRESULT)0)
#define S_FALSE ((HRESULT)1)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_NOTFOUND ((HRESULT)0x80070490)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CLASS_E_NOAGGREGATION ((HRESULT)0x80040110)

struct GUID {
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
    bool operator==(const GUID &o) const { return memcmp(this, &o, sizeof(GUID)) == 0; }
};

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};

struct IUnknown {
    virtual HRESULT QueryInterface(const GUID &riid, void **ppv) = 0;
    virtual ULONG AddRef() = 0;
    virtual ULONG Release() = 0;
};

// AddRef and Release over one count; the class's Find answers QueryInterface.
#define COM_UNKNOWN_METHODS                                                       \
    std::atomic<ULONG> refs_{1};                                                  \
    ULONG AddRef() override { return ++refs_; }                                   \
    ULONG Release() override {                                                    \
        ULONG r = --refs_;                                                        \
        if (r == 0) delete this;                                                  \
        return r;                                                                 \
    }                                                                             \
    HRESULT QueryInterface(const GUID &riid, void **ppv) override {               \
        if (!ppv) return E_POINTER;                                               \
        *ppv = Find(riid);                                                        \
        if (!*ppv) return E_NOINTERFACE;                                          \
        AddRef();                                                                 \
        return S_OK;                                                              \
    }

// A copy in memory the caller frees (Mono frees it with free()).
inline LPWSTR CopyString(const std::u16string &s) {
    LPWSTR p = (LPWSTR)malloc((s.size() + 1) * sizeof(WCHAR));
    memcpy(p, s.c_str(), (s.size() + 1) * sizeof(WCHAR));
    return p;
}

// Hands a new object over as the interface riid asks for, dropping the creator's reference.
inline HRESULT HandOver(IUnknown *object, const GUID &riid, void **ppv) {
    HRESULT hr = object->QueryInterface(riid, ppv);
    object->Release();
    return hr;
}

// Each stand-in's classes; REGDB_E_CLASSNOTREG for a class it does not have.
HRESULT CreateCoreAudioClass(const GUID &clsid, const GUID &riid, void **ppv);
HRESULT CreateOutlookClass(const GUID &clsid, const GUID &riid, void **ppv);

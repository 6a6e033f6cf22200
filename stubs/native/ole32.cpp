// Stand-in for Windows' ole32.dll: CoCreateInstance, which Mono calls to create a COM class by
// its CLSID, over the classes of the stand-ins built with it.
#include "com.h"

extern "C" HRESULT CoCreateInstance(const GUID *rclsid, IUnknown *outer, DWORD, const GUID *riid, void **ppv) {
    if (!rclsid || !riid || !ppv) return E_POINTER;
    *ppv = nullptr;
    if (outer) return CLASS_E_NOAGGREGATION;
    HRESULT hr = CreateCoreAudioClass(*rclsid, *riid, ppv);
    return hr == REGDB_E_CLASSNOTREG ? CreateOutlookClass(*rclsid, *riid, ppv) : hr;
}

// Stand-in for the desktop mail client's COM class (Outlook.Application), which these machines
// lack: an Application whose CreateItem(olMailItem) gives a MailItem that keeps To, CC, Subject
// and Body. Display() shows the mail by appending it, one field per line, to the file that the
// environment variable OUTLOOK_STANDIN_OUT names. The vtables follow the declarations in
// stubs/OutlookInterop.cs.
#include "com.h"

#include <codecvt>
#include <fstream>
#include <locale>

static const GUID CLSID_OutlookApplication = {0x0006F03A, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const GUID IID_Application = {0x00063001, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const GUID IID_MailItem = {0x00063034, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
#define E_FAIL ((HRESULT)0x80004005)
enum { olMailItem = 0 };

struct Application : IUnknown {
    virtual HRESULT CreateItem(int itemType, IUnknown **item) = 0;
};

// Strings come in as BSTRs: UTF-16, null for an empty field.
struct MailItem : IUnknown {
    virtual HRESULT put_To(LPCWSTR value) = 0;
    virtual HRESULT put_Body(LPCWSTR value) = 0;
    virtual HRESULT put_CC(LPCWSTR value) = 0;
    virtual HRESULT put_Subject(LPCWSTR value) = 0;
    virtual HRESULT Display() = 0;
};

class Mail : public MailItem {
    std::u16string to_, body_, cc_, subject_;
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_MailItem ? this : nullptr; }
    static std::u16string Text(LPCWSTR value) { return value ? value : u""; }

public:
    COM_UNKNOWN_METHODS
    HRESULT put_To(LPCWSTR value) override { to_ = Text(value); return S_OK; }
    HRESULT put_Body(LPCWSTR value) override { body_ = Text(value); return S_OK; }
    HRESULT put_CC(LPCWSTR value) override { cc_ = Text(value); return S_OK; }
    HRESULT put_Subject(LPCWSTR value) override { subject_ = Text(value); return S_OK; }
    HRESULT Display() override {
        const char *path = getenv("OUTLOOK_STANDIN_OUT");
        if (!path || !*path) return E_FAIL;
        std::ofstream out(path, std::ios::app);
        std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> utf8;
        out << "To: " << utf8.to_bytes(to_) << "\n"
            << "CC: " << utf8.to_bytes(cc_) << "\n"
            << "Subject: " << utf8.to_bytes(subject_) << "\n"
            << "Body: " << utf8.to_bytes(body_) << "\n";
        return out ? S_OK : E_FAIL;
    }
};

class OutlookApplication : public Application {
    void *Find(const GUID &iid) { return iid == IID_IUnknown || iid == IID_Application ? this : nullptr; }

public:
    COM_UNKNOWN_METHODS
    HRESULT CreateItem(int itemType, IUnknown **item) override {
        *item = nullptr;
        if (itemType != olMailItem) return E_NOTIMPL;
        *item = new Mail();
        return S_OK;
    }
};

HRESULT CreateOutlookClass(const GUID &clsid, const GUID &riid, void **ppv) {
    if (clsid == CLSID_OutlookApplication) return HandOver(new OutlookApplication(), riid, ppv);
    return REGDB_E_CLASSNOTREG;
}

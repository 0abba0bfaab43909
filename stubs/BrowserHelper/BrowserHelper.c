/* Stand-in for BrowserHelper.dll, the program's native helper: written from its callers'
 * declarations (WPFCommonUI IEHostFrame, ALE VistaPerfScores) and built with mingw-w64.
 *   GetBrowserFromIEProcess - the IWebBrowser2 of the Internet Explorer started in procInfo
 *   GetSafeDocumentTitle    - the page title (LocationName) of a browser, never failing (empty when unknown)
 *   WaitWithMessageLoop     - waits for a handle while still dispatching window messages */
#define COBJMACROS
#include <windows.h>
#include <exdisp.h>
#include <mshtml.h>
#include <oleacc.h>

static const GUID SID_WebBrowserApp = {0x0002DF05, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};

typedef struct { DWORD pid; HWND server; } FindServer;

static BOOL CALLBACK FindServerChild(HWND hwnd, LPARAM lParam)
{
    char cls[64];
    FindServer *find = (FindServer *)lParam;
    GetClassNameA(hwnd, cls, sizeof(cls));
    if (lstrcmpA(cls, "Internet Explorer_Server") == 0) { find->server = hwnd; return FALSE; }
    return TRUE;
}

static BOOL CALLBACK FindServerTop(HWND hwnd, LPARAM lParam)
{
    DWORD pid = 0;
    FindServer *find = (FindServer *)lParam;
    GetWindowThreadProcessId(hwnd, &pid);
    if (pid == find->pid) EnumChildWindows(hwnd, FindServerChild, lParam);
    return find->server == NULL;
}

__declspec(dllexport) int __stdcall GetBrowserFromIEProcess(PROCESS_INFORMATION *procInfo, IUnknown **browser)
{
    FindServer find = { procInfo->dwProcessId, NULL };
    UINT msg = RegisterWindowMessageA("WM_HTML_GETOBJECT");
    int tries;
    *browser = NULL;
    /* The new process needs a moment to open its window. */
    WaitForInputIdle(procInfo->hProcess, 5000);
    for (tries = 0; tries < 50 && find.server == NULL; tries++) {
        EnumWindows(FindServerTop, (LPARAM)&find);
        if (find.server == NULL) Sleep(100);
    }
    if (find.server != NULL) {
        DWORD_PTR result = 0;
        IHTMLDocument2 *doc = NULL;
        SendMessageTimeoutA(find.server, msg, 0, 0, SMTO_ABORTIFHUNG, 1000, &result);
        if (SUCCEEDED(ObjectFromLresult(result, &IID_IHTMLDocument2, 0, (void **)&doc)) && doc != NULL) {
            IServiceProvider *sp = NULL;
            if (SUCCEEDED(IHTMLDocument2_QueryInterface(doc, &IID_IServiceProvider, (void **)&sp))) {
                IServiceProvider_QueryService(sp, &SID_WebBrowserApp, &IID_IWebBrowser2, (void **)browser);
                IServiceProvider_Release(sp);
            }
            IHTMLDocument2_Release(doc);
        }
    }
    return *browser != NULL ? 0 : 1;
}

/* LocationName is read through the browser's IDispatch, by name, so that any browser object that
 * answers it (Internet Explorer, or a .NET one) gives its title. */
__declspec(dllexport) void __stdcall GetSafeDocumentTitle(IUnknown *browser, BSTR *title)
{
    IDispatch *disp = NULL;
    *title = NULL;
    if (browser != NULL && SUCCEEDED(IUnknown_QueryInterface(browser, &IID_IDispatch, (void **)&disp))) {
        LPOLESTR name = L"LocationName";
        DISPID id;
        if (SUCCEEDED(IDispatch_GetIDsOfNames(disp, &IID_NULL, &name, 1, LOCALE_USER_DEFAULT, &id))) {
            DISPPARAMS none = { NULL, NULL, 0, 0 };
            VARIANT result;
            VariantInit(&result);
            if (SUCCEEDED(IDispatch_Invoke(disp, id, &IID_NULL, LOCALE_USER_DEFAULT, DISPATCH_PROPERTYGET, &none, &result, NULL, NULL))
                && V_VT(&result) == VT_BSTR) {
                *title = V_BSTR(&result);
            } else {
                VariantClear(&result);
            }
        }
        IDispatch_Release(disp);
    }
    if (*title == NULL) *title = SysAllocString(L"");
}

__declspec(dllexport) int __stdcall WaitWithMessageLoop(HANDLE handle)
{
    for (;;) {
        DWORD r = MsgWaitForMultipleObjects(1, &handle, FALSE, INFINITE, QS_ALLINPUT);
        if (r == WAIT_OBJECT_0) return 1;
        if (r != WAIT_OBJECT_0 + 1) return 0;
        MSG m;
        while (PeekMessageW(&m, NULL, 0, 0, PM_REMOVE)) {
            if (m.message == WM_QUIT) { PostQuitMessage((int)m.wParam); return 0; }
            TranslateMessage(&m);
            DispatchMessageW(&m);
        }
    }
}

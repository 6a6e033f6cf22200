/*
 * Signs the user in and out through the native LsfSdk library and keeps the result in one shared
 * EvritraIDData object and a LoginStatus value. Initialize must run first: it creates EvritraID,
 * registers the two callbacks with the native Init, and fills the data if the library already
 * reports a session. Native login and logout outcomes come back through LoginCallbackHandler and
 * LogoutCallbackHandler, which update the shared data and raise LogInSuccessEvent or LogOutEvent.
 * RefreshToken, RefreshEvritraIdSync and RefreshEvritraIDStatus later bring the cached token and
 * status back in line with the library.
 */
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Localization;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Process-wide wrapper around the native LsfSdk sign-on library. Every native call uses the
    /// same REALM, and results are cached in EvritraID and LoginStatus.
    /// </summary>
    public class EvritraIDPRCInstance : IEvritraIDInterface
    {
        /// <summary>
        /// Passed as the realm argument to every native call below.
        /// </summary>
        private const string REALM = "pcassistant.example";
        /// <summary>
        /// Used only as the group-name argument of GetSTByGroup; it holds the same text as REALM
        /// but fills a different parameter.
        /// </summary>
        private const string GroupName = "pcassistant.example";

        /// <summary>
        /// The delegates passed to Init are kept in fields so they stay reachable for the garbage
        /// collector for as long as the native library may call back through them.
        /// </summary>
        private LOGIN_CALLBACK LoginCallback;
        private LOGOUT_CALLBACK LogoutCallback;

        [DllImport("LsfSdk.dll", EntryPoint = "Init")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern int Init(string realm = "", LOGIN_CALLBACK login_listener = null,
        LOGOUT_CALLBACK logout_listener = null);

        [DllImport("LsfSdk.dll", EntryPoint = "Close")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern int Close();

        [DllImport("LsfSdk.dll", EntryPoint = "GetLsfLastError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern IntPtr GetLsfLastError();

        [DllImport("LsfSdk.dll", EntryPoint = "GetLoginStatusByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern int GetLoginStatusByGroup(string realm);

        [DllImport("LsfSdk.dll", EntryPoint = "LoginByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern int LoginByGroup(string realm, IntPtr parentWindow,
        LOGIN_CALLBACK listener, IntPtr loginOptions);

        [DllImport("LsfSdk.dll", EntryPoint = "LogoutByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern int LogoutByGroup(string realm, LOGOUT_CALLBACK listener);

        [DllImport("LsfSdk.dll", EntryPoint = "GetSTByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern IntPtr getSTByGroup(string realm, bool usecache, string groupName);

        [DllImport("LsfSdk.dll", EntryPoint = "GetLsfUserNameByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern IntPtr GetLsfUserNameByGroup(string realm);

        [DllImport("LsfSdk.dll", EntryPoint = "GetLsfUserIdByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        private static extern IntPtr GetLsfUserIdByGroup(string realm);

        [DllImport("LsfSdk.dll", EntryPoint = "GetNickName")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern IntPtr GetNickName(string realm, string st);

        [DllImport("LsfSdk.dll", EntryPoint = "GetHeadPortrait")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern IntPtr GetHeadPortrait(string realm, string st);

        /// <summary>
        /// Raised with the token and a code: the native error code from the login callback, 1 from
        /// RefreshEvritraIDStatus and 2 from Initialize.
        /// </summary>
        public Action<String, int> LogInSuccessEvent { get; set; }

        /// <summary>
        /// Receives 1 when a logout succeeded or a stale session was dropped, and 0 when a logout
        /// failed.
        /// </summary>
        public Action<int> LogOutEvent { get; set; }

        public Action<int> RefreshTokenEvent { get; set; }

        public Action InitializedEvent { get; set; }

        public Action<Uri, string, Action<EvritraIDData>> LogonUrlResponse { get; set; }

        /// <summary>
        /// Null until Initialize runs, so any member that reads EvritraID before then throws a
        /// NullReferenceException.
        /// </summary>
        public EvritraIDData EvritraID { get; set; }

        public EvritraIDLoginStatus LoginStatus { get; set; }

        public string S_EvritraAppID { get; set; }

        public bool IsInitialized { get; set; }

        public bool IsChinaEndPoint { get; set; } = true;

        private static EvritraIDPRCInstance _instance;
        private static object _lock = new object();
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static EvritraIDPRCInstance Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new EvritraIDPRCInstance();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private so that Instance is the only way to get an object.
        /// </summary>
        private EvritraIDPRCInstance()
        {
        }

        public async Task Initialize()
        {
            // The whole sequence runs on a thread-pool thread; the returned task completes after
            // InitializedEvent has been raised.
            await Task.Run(() =>
            {
                Logger.Instance.Info(this.GetType().Name, "Initialize", "Begin");
                try
                {
                    // AppID is copied from S_EvritraAppID at this point, so it must be set before
                    // Initialize is called.
                    EvritraID = new EvritraIDData()
                    {
                        AppID = S_EvritraAppID
                    };
                    LoginCallback = new LOGIN_CALLBACK(LoginCallbackHandler);
                    LogoutCallback = new LOGOUT_CALLBACK(LogoutCallbackHandler);
                    // Init runs on the application's UI thread through the dispatcher, and this
                    // worker blocks until it returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Init(REALM, LoginCallback, LogoutCallback);
                    });
                    if (GetEvritraIDLoginStatus() == EvritraIDLoginStatus.ONLINE)
                    {
                        EvritraID.Token = GetSTByGroup();
                        EvritraID.UserID = GetUserIdByGroup();
                        EvritraID.UserName = GetUserNameByGroup();
                        LoginStatus = EvritraIDLoginStatus.ONLINE;
                        try
                        {
                            var nickName = GetNickName();
                            // A null or empty nickname falls back to the user name.
                            EvritraID.NickName = string.IsNullOrEmpty(nickName) ? GetUserNameByGroup() : nickName;
                            EvritraID.HeadImageUrl = GetHeadPortrait();
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.Error(this.GetType().Name, "Initialize", "GetNickName and portrait failed for " + e.Message);
                        }
                        // Code 2 tells listeners that the session was found at startup rather than
                        // by a login callback.
                        LogInSuccessEvent?.Invoke(EvritraID.Token, 2);
                    }
                    else
                    {
                        LoginStatus = EvritraIDLoginStatus.OFFLINE;
                    }
                    Logger.Instance.Info(this.GetType().Name, "Initialize", "EvritraID LonginStatus is {0}", LoginStatus);

                }
                catch (Exception e)
                {
                    Logger.Instance.Error(this.GetType().Name, "Initialize", "failed for {0}", e.Message);
                }
                // Set and announced even when the try block failed, so listeners learn that
                // initialization ended, not that it succeeded.
                IsInitialized = true;
                InitializedEvent?.Invoke();
                Logger.Instance.Info(this.GetType().Name, "Initialize", "End");
            });
        }

        public String GetNickName()
        {
            Logger.Instance.Info(this.GetType().Name, "GetNickName", "Begin");
            String nickName = "";
            // Only a null token returns early; an empty token, as left by ClearEvritraIDInfo,
            // still reaches the native call.
            if (EvritraID.Token == null)
            {
                Logger.Instance.Info(this.GetType().Name, "GetNickName", "End because token is null");
                return nickName;
            }
            // The native pointer is read as an ANSI string; a zero pointer gives null.
            nickName = Marshal.PtrToStringAnsi(GetNickName(REALM, EvritraID.Token));
            Logger.Instance.Info(this.GetType().Name, "GetNickName", "End and nick name is {0}", nickName);
            return nickName;
        }

        public String GetHeadPortrait()
        {
            Logger.Instance.Info(this.GetType().Name, "GetHeadPortrait", "Begin");
            String headPortrait = "";
            if (EvritraID.Token == null)
            {
                Logger.Instance.Info(this.GetType().Name, "GetHeadPortrait", "End because token is null");
                return headPortrait;
            }
            // Same pattern as GetNickName: ANSI string from the native pointer, asked for with the
            // cached token.
            headPortrait = Marshal.PtrToStringAnsi(GetHeadPortrait(REALM, EvritraID.Token));
            Logger.Instance.Info(this.GetType().Name, "GetHeadPortrait", "end and headPortrait is {0}", headPortrait);
            return headPortrait;
        }

        /// <summary>
        /// In this callback errorCode 0 means failure and 1 means success; any other value skips
        /// both branches but is still passed to LogInSuccessEvent.
        /// </summary>
        private void LoginCallbackHandler(String st, int errorCode)
        {
            // The work is queued to a task so the native callback returns at once instead of
            // waiting for further native calls and event handlers.
            Task task = new Task(() =>
            {
                Logger.Instance.Info(this.GetType().Name, "LoginCallbackHandler", "Begin.");
                if (errorCode == 0)
                {
                    var errorMessage = GetLastError();                    
                    Logger.Instance.Error(this.GetType().Name, "LoginCallbackHandler", "Failed for {0}", errorMessage);
                    processErrorMessage(errorMessage);
                }
                else if (errorCode == 1)
                {
                    try
                    {
                        LudpWapper.Instance.TrackUserAction("EvritraID", "Login", "LoginLenovoid", "1");
                        // Status and token are set before the profile lookups, because GetNickName
                        // and GetHeadPortrait read EvritraID.Token.
                        LoginStatus = EvritraIDLoginStatus.ONLINE;
                        EvritraID.Token = st;
                        EvritraID.UserID = GetUserIdByGroup();
                        EvritraID.UserName = GetUserNameByGroup();
                        var nickName = GetNickName();
                        EvritraID.NickName = string.IsNullOrEmpty(nickName) ? GetUserNameByGroup() : nickName;
                        EvritraID.HeadImageUrl = GetHeadPortrait();
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Error(this.GetType().Name, "LoginCallbackHandler", "Failed for {0}", e.Message);
                    }
                }
                // Raised for both outcomes with the raw token and code, so listeners must check
                // the code themselves.
                LogInSuccessEvent?.Invoke(st, errorCode);
                Logger.Instance.Info(this.GetType().Name, "LoginCallbackHandler", "End.");
            });
            task.Start();
        }

        /// <summary>
        /// Runs directly on the caller's thread, unlike the login handler.
        /// </summary>
        private void LogoutCallbackHandler(int errorCode)
        {
            Logger.Instance.Info(this.GetType().Name, "LogoutCallbackHandler", "Begin.");

            // Here the native code uses the opposite convention to login: 0 means the logout
            // succeeded.
            if (errorCode == 0)
            {
                LudpWapper.Instance.TrackUserAction("EvritraID", "Logout", "LogoutLenovoid", "1");
                ClearEvritraIDInfo();
                // The code is inverted before LogOutEvent, so listeners always see 1 for success
                // and 0 for failure; for example, native 0 becomes 1.
                errorCode = 1;
            }
            else
            {
                string errorMessage = GetLastError();
                processErrorMessage(errorMessage);

                Logger.Instance.Error(this.GetType().Name, "LogoutCallbackHandler", "Failed for {0}", errorMessage);
                errorCode = 0;
            }
            LogOutEvent?.Invoke(errorCode);
            Logger.Instance.Info(this.GetType().Name, "LogoutCallbackHandler", "End.");
        }

        private void processErrorMessage(string errorInfo)
        {
            try
            {
                if(errorInfo == "CLOSELOGIN_UI")
                {
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("EvritraIDManager", "processErrorMessage", "Failed for {0}", e.Message);
            }
        }

        /// <summary>
        /// Reads the library's last error message as an ANSI string.
        /// </summary>
        private string GetLastError()
        {
            return Marshal.PtrToStringAnsi(GetLsfLastError());
        }

        /// <summary>
        /// The BSTR and the unmanaged block are released right after the call, so the library must
        /// not keep loginOptionPtr.
        /// </summary>
        private int LoginByGroup(IntPtr parentWindow, LOGIN_CALLBACK callback)
        {
            LoginOptions_SDK loginOption = default(LoginOptions_SDK);
            // Every option not set here keeps the zero value from default.
            loginOption.Portal = 0;
            loginOption.RealmImg = Marshal.StringToBSTR("1");
            loginOption.lang = CultureInfoManager.CurrentUICulture.LCID;
            var loginOptionPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LoginOptions_SDK)));
            // The block is fresh, so the marshaller has nothing old in it to free.
            Marshal.StructureToPtr(loginOption, loginOptionPtr, false);
            var result = LoginByGroup(REALM, parentWindow, callback, loginOptionPtr);
            Marshal.FreeHGlobal(loginOptionPtr);
            Marshal.FreeBSTR(loginOption.RealmImg);
            return result;
        }

        /// <summary>
        /// Each string field is copied into a new BSTR; these are freed after the call.
        /// </summary>
        private int LoginByGroup(IntPtr parentWindow, LOGIN_CALLBACK callback, LoginOptions loginOptions)
        {
            // The local has no initializer, so the compiler requires every field of
            // LoginOptions_SDK to be assigned before it is copied; a new field in that struct must
            // be assigned here too.
            LoginOptions_SDK loginOption;
            loginOption.Portal = loginOptions.Portal;
            loginOption.CustomPhotoFullPath = Marshal.StringToBSTR(loginOptions.CustomPhotoFullPath);
            loginOption.LoginTxt = Marshal.StringToBSTR(loginOptions.LoginTxt);
            loginOption.RealmImg = Marshal.StringToBSTR(loginOptions.RealmImg);
            loginOption.MainColor = Marshal.StringToBSTR(loginOptions.MainColor);
            loginOption.Hideqq = Marshal.StringToBSTR(loginOptions.Hideqq);
            loginOption.Hidesina = Marshal.StringToBSTR(loginOptions.Hidesina);
            loginOption.UserType = Marshal.StringToBSTR(loginOptions.UserType);
            loginOption.UAgreementTxt = Marshal.StringToBSTR(loginOptions.UAgreementTxt);
            loginOption.UAgreementUrl = Marshal.StringToBSTR(loginOptions.UAgreementUrl);
            loginOption.countdown = loginOptions.countdown;
            loginOption.countdown_default_action = loginOptions.countdown_default_action;
            loginOption.lang = loginOptions.lang;
            loginOption.version = loginOptions.version;
            loginOption.preserve1 = loginOptions.preserve1;
            loginOption.preserve2 = loginOptions.preserve2;
            loginOption.preserve3 = loginOptions.preserve3;
            // The block is sized from the marshalled layout of LoginOptions_SDK, not the managed
            // size.
            var loginOptionPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LoginOptions_SDK)));
            Marshal.StructureToPtr(loginOption, loginOptionPtr, false);
            var result = LoginByGroup(REALM, parentWindow, callback, loginOptionPtr);
            // FreeHGlobal releases only the struct block; the BSTRs it pointed to are separate
            // allocations released in the loop below.
            Marshal.FreeHGlobal(loginOptionPtr);
            foreach (var bstr in new[] { loginOption.CustomPhotoFullPath, loginOption.LoginTxt, loginOption.RealmImg, loginOption.MainColor,
                loginOption.Hideqq, loginOption.Hidesina, loginOption.UserType, loginOption.UAgreementTxt, loginOption.UAgreementUrl })
            {
                Marshal.FreeBSTR(bstr);
            }
            return result;
        }

        private int LogOutByGroup(LOGOUT_CALLBACK listener)
        {
            return LogoutByGroup(REALM, listener);
        }

        private string GetSTByGroup()
        {
            Logger.Instance.Info(this.GetType().Name, "GetSTByGroup", "Begin");
            // usecache is false, so the library is not told to answer from its cache; the log
            // records only whether the token is empty, never its value.
            var st = Marshal.PtrToStringAnsi(getSTByGroup(REALM, false, GroupName));
            Logger.Instance.Info(this.GetType().Name, "GetSTByGroup", "End and ST is empty: {0}", string.IsNullOrEmpty(st));
            return st;
        }

        private string GetUserNameByGroup()
        {
            return Marshal.PtrToStringAnsi(GetLsfUserNameByGroup(REALM));
        }

        private string GetUserIdByGroup()
        {
            return Marshal.PtrToStringAnsi(GetLsfUserIdByGroup(REALM));
        }

        /// <summary>
        /// Any nonzero native status counts as ONLINE; only 0 means OFFLINE.
        /// </summary>
        private EvritraIDLoginStatus GetEvritraIDLoginStatus()
        {
            var loginStatus = GetLoginStatusByGroup(REALM);
            if (loginStatus != 0)
            {
                return EvritraIDLoginStatus.ONLINE;
            }
            else
            {
                return EvritraIDLoginStatus.OFFLINE;
            }
        }

        /// <summary>
        /// Clears the fields in place, so the same EvritraIDData object and its AppID stay shared;
        /// HeadImageUrl becomes null while the string fields become empty.
        /// </summary>
        public void ClearEvritraIDInfo()
        {
            Logger.Instance.Info(this.GetType().Name, "ClearEvritraIDInfo", "Begin");
            LoginStatus = EvritraIDLoginStatus.OFFLINE;
            EvritraID.NickName = String.Empty;
            EvritraID.UserID = String.Empty;
            EvritraID.Token = String.Empty;
            EvritraID.HeadImageUrl = null;
            EvritraID.UserName = String.Empty;
            Logger.Instance.Info(this.GetType().Name, "ClearEvritraIDInfo", "End");
        }

        public async Task LoginEvritraID(Window owner = null)
        {
            if (owner != null)
            {
                // WindowInteropHelper gives a zero handle if the window has no native window yet,
                // which is the same parent value as the no-owner branch.
                IntPtr hostWindow = new WindowInteropHelper(owner).Handle;
                // The native result code is discarded; the listener argument is null.
                LoginByGroup(hostWindow, null);
            }
            else
            {
                LoginByGroup(IntPtr.Zero, null);
            }
        }

        public async Task LogOutEvritraID()
        {
            LogOutByGroup(null);
        }

        public void DisposeInstance()
        {
        }

        public void RefreshToken()
        {
            // Overwrites the cached token even when the library returns null or empty.
            EvritraID.Token = GetSTByGroup();
            if (!string.IsNullOrEmpty(EvritraID.Token))
            {
                // 1 means a non-empty token was obtained, 0 means none.
                RefreshTokenEvent?.Invoke(1);
            }
            else
            {
                RefreshTokenEvent?.Invoke(0);
            }
        }

        /// <summary>
        /// Returns the shared object itself, so the caller sees later changes made by this class.
        /// </summary>
        public EvritraIDData RefreshEvritraIdSync()
        {
            EvritraID.Token = GetSTByGroup();
            return EvritraID;
        }

        public async Task RefreshEvritraIDStatus()
        {
            await Task.Run(() =>
            {
                Logger.Instance.Info(this.GetType().Name, "RefreshEvritraIDStatus", "begin");
                try
                {
                    LoginStatus = GetEvritraIDLoginStatus();
                    // Acts only when the cached token disagrees with the library: online with no
                    // token fetches the profile, offline with a token drops it; matching states
                    // change nothing but LoginStatus.
                    if (LoginStatus == EvritraIDLoginStatus.ONLINE && string.IsNullOrEmpty(EvritraID.Token))
                    {
                        EvritraID.Token = GetSTByGroup();
                        EvritraID.HeadImageUrl = GetHeadPortrait();
                        // Unlike Initialize and the login callback, an empty nickname here is not
                        // replaced by the user name.
                        EvritraID.NickName = GetNickName();
                        EvritraID.UserName = GetUserNameByGroup();
                        EvritraID.UserID = GetUserIdByGroup();
                        LogInSuccessEvent?.Invoke(EvritraID.Token, 1);
                    }
                    else if (LoginStatus == EvritraIDLoginStatus.OFFLINE && !string.IsNullOrEmpty(EvritraID.Token))
                    {
                        // The replacement object keeps the AppID, like the one built in Initialize.
                        EvritraID = new EvritraIDData() { AppID = S_EvritraAppID };
                        // A new object replaces the shared one, so code still holding the old
                        // EvritraID keeps the old token; ClearEvritraIDInfo instead clears in
                        // place.
                        LogOutEvent?.Invoke(1);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(this.GetType().Name, "RefreshEvritraIDStatus", "Failed for {0}", e.Message);
                }
                Logger.Instance.Info(this.GetType().Name, "RefreshEvritraIDStatus", "End");
            });
        }
    }
}

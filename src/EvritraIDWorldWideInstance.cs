/*
 * Keeps one account's sign-in state for the app by driving a single SSO agent and copying its
 * responses into the shared EvritraID record and LoginStatus. Initialize builds that record and
 * tries one silent token request. LoginEvritraID either adopts a session the agent already holds
 * or hands a sign-in URL and OnLoginCallback to the UI through LogonUrlResponse; the callback then
 * stores the page result and enables SSO. RefreshEvritraIDStatus checks the stored user against
 * the profile and hands over to RefreshEvritraIDUADToken when told the token is invalid, while
 * that method and RefreshEvritraIdSync retry silent requests with waits. Listeners learn results
 * through the Action properties, which carry an int of 1, or 0 for a refresh that leaves no token.
 */
using Evritra.Account.SSO;
using Evritra.Account.SSO.Response;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Localization.PresenterDisplay;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Wraps the SSO agent for one signed-in account. Every state change writes into EvritraID, so
    /// Initialize must run first; the other methods dereference EvritraID without a null check.
    /// </summary>
    public class EvritraIDWorldWideInstance : IEvritraIDInterface
    {
        #region Field

        /// <summary>
        /// The only agent used by every request in this class; it is assigned in the constructor
        /// and never replaced, so all calls share its stored session.
        /// </summary>
        private EvritraIdSSO ssoAgent;

        #endregion

        #region  Public Property & Event

        /// <summary>
        /// Raised with an empty string and 1 after a silent or page sign-in yields a valid token.
        /// OnLoginCallback raises it whether or not EnableSSO succeeded.
        /// </summary>
        public Action<string, int> LogInSuccessEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Raised only by RefreshEvritraIDUADToken: 1 when EvritraID.Token is non-empty afterwards,
        /// 0 when it is null or empty.
        /// </summary>
        public Action<int> RefreshTokenEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Raised with 1 after a confirmed sign-out and when RefreshEvritraIDStatus decides the
        /// stored user is no longer signed in.
        /// </summary>
        public Action<int> LogOutEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the current LogonURL, the message built by Login and OnLoginCallback, which the
        /// receiver calls with the page result to finish the sign-in.
        /// </summary>
        public Action<Uri, string, Action<EvritraIDData>> LogonUrlResponse
        {
            get;
            set;
        }

        public Action<string> LogOnErrorEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked from the Task.Run thread pool thread inside Initialize, so a UI handler has to
        /// marshal back to its own thread.
        /// </summary>
        public Action InitializedEvent
        {
            get;
            set;
        }

        /// <summary>
        /// A class instance shared by every method: Initialize replaces it, and all other methods
        /// change its fields in place. A reference held by a listener therefore sees later changes
        /// until the next Initialize.
        /// </summary>
        public EvritraIDData EvritraID
        {
            get;
            set;
        }

        /// <summary>
        /// ONLINE is set only where a valid token has just been stored; OFFLINE wherever the
        /// identity fields are cleared or a login attempt returns false.
        /// </summary>
        public EvritraIDLoginStatus LoginStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Set by Login only when the agent returns an http or https URL; otherwise it keeps
        /// whatever value it had, including one from an earlier call.
        /// </summary>
        public Uri LogonURL
        {
            get;
            set;
        }

        /// <summary>
        /// Copied into EvritraID.AppID by each Initialize run.
        /// </summary>
        public string S_EvritraAppID
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true at the end of each Initialize run and never reset here.
        /// </summary>
        public bool IsInitialized
        {
            get;
            set;
        }

        public bool IsChinaEndPoint
        {
            get;
            set;
        }

        #endregion

        #region  Public Method

        public EvritraIDWorldWideInstance()
        {
            //Recognition
            S_EvritraAppID = "YOUR_APP_ID";

            // The agent is built once with the app id read at this point, so assigning
            // S_EvritraAppID later does not reach the agent.
            ssoAgent = new EvritraIdSSO(S_EvritraAppID);
        }

        /// <summary>
        /// Runs one silent token request and picks one of three outcomes. An http or https logon
        /// URL means the user must sign in on a page, so DeviceID and LogonURL are stored and the
        /// result is true. No URL but a valid token means an existing session is adopted and
        /// OnLoginCallback runs at once, also true. A failed request clears the identity and sets
        /// OFFLINE. In each case that does not throw, LogonUrlResponse is invoked afterwards; a
        /// thrown exception is logged and gives false.
        /// </summary>
        private bool Login()
        {
            Logger.Instance.Info("EvritraIDWorldWideInstance", "Login", "begin and login url is {0}",
                    LogonURL?.ToString());

            bool isSuccess = false;
            try
            {
                string logMessage = "";
                RequestTokenResponse requestTokenResponse = ssoAgent.RequestTokenSilently();
                string uadToken = "";

                // Success with a URL needs user interaction; success without one means the agent
                // already holds a session.
                if (requestTokenResponse.success)
                {
                    if (IsValidURL(requestTokenResponse.logonURL))
                    {
                        Logger.Instance.Error("EvritraIDWorldWideInstance", "Login", "RequestToken: Success, and did is " + requestTokenResponse.deviceId);
                        EvritraID.DeviceID = requestTokenResponse.deviceId;
                        LogonURL = requestTokenResponse.logonURL;
                        isSuccess = true;
                    }
                    else
                    {
                        Logger.Instance.Error("EvritraIDWorldWideInstance", "Login", "RequestToken: Success, but logonURL is null, it indicate that lenovoid has login.");
                        uadToken = requestTokenResponse.uadToken;
                        // A blank token or the "Error" marker counts as invalid here: the identity
                        // fields are left untouched and the result is false.
                        if (IsSSOTokenValid(uadToken))
                        {
                            EvritraID.Token = uadToken;
                            EvritraID.NickName = requestTokenResponse.userName;
                            EvritraID.UserID = requestTokenResponse.userId;
                            EvritraID.DeviceID = requestTokenResponse.deviceId;
                            EvritraID.UserName = requestTokenResponse.userName;

                            LoginStatus = EvritraIDLoginStatus.ONLINE;
                            isSuccess = true;

                            // Passes EvritraID itself, so OnLoginCallback copies its fields onto
                            // themselves and then classifies the token, sets ONLINE again and
                            // calls EnableSSO.
                            this.OnLoginCallback(EvritraID);

                            logMessage = "Has been Login!";
                        }
                        else
                        {
                            logMessage = StringResources.EvritraID_Error_InvalidURL;
                            isSuccess = false;
                        }
                    }
                }
                else
                {
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "Login", "RequestToken: failed");

                    // GENERAL_FAILURE gives an empty message; see GetEvritraIDErrorMessage.
                    logMessage = GetEvritraIDErrorMessage(requestTokenResponse.status);

                    LoginStatus = EvritraIDLoginStatus.OFFLINE;
                    EvritraID.Token = "";
                    EvritraID.UserID = "";
                    EvritraID.NickName = "";
                    EvritraID.DeviceID = "";
                    EvritraID.HeadImageUrl = "";
                    EvritraID.UserName = "";
                }

                // Also reached after a failed request, so the receiver still gets the message;
                // LogonURL may then be null or hold a URL from an earlier call.
                LogonUrlResponse?.Invoke(LogonURL, logMessage, this.OnLoginCallback);

            }
            catch (Exception e)
            {
                Logger.Instance.Error("EvritraIDWorldWideInstance", "Login", "Failed for {0}", e.Message);
            }

            Logger.Instance.Info("EvritraIDWorldWideInstance", "Login", "End");
            return isSuccess;
        }

        /// <summary>
        /// Maps an agent status code to a localized message. GENERAL_FAILURE yields an empty
        /// string, and any status not listed, SUCCESS included, yields the default message.
        /// </summary>
        private string GetEvritraIDErrorMessage(int status)
        {
            Logger.Instance.Info("EvritraIDWorldWideInstance", "GetEvritraIDErrorMessage", $"Begin and status is {status}");

            string logMessage = "";

            try
            {
                switch (status)
                {
                    case (int)ResponseStatus.TRANSACTION_CANCELLED:
                        logMessage = StringResources.EvritraID_Error_0008;
                        break;
                    case (int)ResponseStatus.CLIENT_CERTIFICATE_INVALID:
                        logMessage = StringResources.EvritraID_Error_1001;
                        break;
                    case (int)ResponseStatus.DOWNGRADE:
                        logMessage = StringResources.EvritraID_Error_1002;
                        break;
                    case (int)ResponseStatus.INVALID_CLIENT_APP_ID:
                        logMessage = StringResources.EvritraID_Error_1003;
                        break;
                    case (int)ResponseStatus.INVALID_CLIENT_APP_SIGNATURE:
                        logMessage = StringResources.EvritraID_Error_1004;
                        break;
                    case (int)ResponseStatus.GENERAL_FAILURE:
                        break;
                    default:
                        logMessage = StringResources.EvritraID_Error_Default;
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Info("EvritraIDWorldWideInstance", "GetEvritraIDErrorMessag", "Failed for " + e.Message);
            }

            Logger.Instance.Info("EvritraIDWorldWideInstance", "GetEvritraIDErrorMessag", "End");
            return logMessage;
        }

        /// <summary>
        /// Copies the identity returned by the sign-in page into EvritraID, then classifies the
        /// token. A valid token enables SSO, "Error" is kept as a marker, and anything else is
        /// cleared to null.
        /// </summary>
        private void OnLoginCallback(EvritraIDData evritraIDInfo)
        {
            try
            {
                // DeviceID here comes from EvritraID, not from the callback data, because the
                // page result does not carry a device id.
                Logger.Instance.Info("EvritraIDWorldWideInstance", "OnLoginCallback", "Begin and lenovoid toke is {0} and deviceid is {1}",
                    MaskToken(evritraIDInfo.Token), EvritraID.DeviceID);

                // UserGuid is set only in this method, and it is one of the values EnableSSO
                // receives below.
                EvritraID.Token = evritraIDInfo.Token;
                EvritraID.UserID = evritraIDInfo.UserID;
                EvritraID.NickName = evritraIDInfo.NickName;
                EvritraID.UserGuid = evritraIDInfo.UserGuid;
                EvritraID.UserName = evritraIDInfo.UserName;

                if (IsSSOTokenValid(EvritraID.Token))
                {
                    LoginStatus = EvritraIDLoginStatus.ONLINE;
                    // ONLINE is set before this call and stays set even when EnableSSO fails.
                    SSOResponse ssoResponse = ssoAgent.EnableSSO(EvritraID.Token, EvritraID.UserID, EvritraID.UserName, EvritraID.UserGuid);
                    int status;
                    if (!IsSSOResponseSuccess(ssoResponse, out status))
                    {
                        Logger.Instance.Error("EvritraIDWorldWideInstance", "OnLoginCallback", "EnableSSO: Failure, status = {0}", status);
                        // Only an invalid app signature triggers one more silent request; its
                        // token replaces the page token without passing IsSSOTokenValid. Any other
                        // failure status keeps the page token.
                        if (status == Convert.ToInt32(ResponseStatus.INVALID_CLIENT_APP_SIGNATURE))
                        {
                            RequestTokenResponse requestTokenResponse = ssoAgent.RequestTokenSilently();
                            if (requestTokenResponse != null && requestTokenResponse.success)
                            {
                                EvritraID.DeviceID = requestTokenResponse.deviceId;
                                EvritraID.Token = requestTokenResponse.uadToken;
                            }
                        }
                        // Raised on this failure path as well, so listeners cannot tell from the
                        // event whether EnableSSO succeeded.
                        LogInSuccessEvent?.Invoke(string.Empty, 1);
                    }
                    else
                    {
                        LogInSuccessEvent?.Invoke(string.Empty, 1);
                    }
                }
                else if (this.IsSSOTokenError(EvritraID.Token))
                {
                    EvritraID.Token = "Error";
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "OnLoginCallback", "Error: Invalid token returned from logon URL");
                }
                else
                {
                    // Null marks a sign-in that returned no token; IsSSOTokenValid treats null and
                    // empty the same.
                    EvritraID.Token = null;
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "OnLoginCallback", "Warning: No valid token returned from logon URL (assume user did not login)");
                }

            }
            catch (Exception e)
            {
                Logger.Instance.Error("EvritraIDWorldWideInstance", "OnLoginCallback", "Failed for {0}", e.Message);
            }

            Logger.Instance.Info("EvritraIDWorldWideInstance", "OnLoginCallback", "End");
        }

        /// <summary>
        /// Logs only whether a token is present, never any of its characters.
        /// </summary>
        private static string MaskToken(string token)
        {
            return string.IsNullOrEmpty(token) ? "<empty>" : "<hidden>";
        }

        /// <summary>
        /// Only http and https pass; a null URI or another scheme makes Login treat the response as
        /// an existing session.
        /// </summary>
        private bool IsValidURL(Uri url)
        {
            return (null != url) && ((Uri.UriSchemeHttp == url.Scheme) || (Uri.UriSchemeHttps == url.Scheme));
        }

        /// <summary>
        /// Needs both the success flag and the SUCCESS status code; for example success true with
        /// status 1005 gives false. status is -1 for a null response so callers can log it in every
        /// case. It is also called with RequestTokenResponse, so that type has to convert to
        /// SSOResponse.
        /// </summary>
        private bool IsSSOResponseSuccess(SSOResponse response, out int status)
        {
            status = (null != response) ? response.status : -1;
            return (null != response) && response.success && (Convert.ToInt32(ResponseStatus.SUCCESS) == response.status);
        }

        /// <summary>
        /// Case-insensitive, so "error" and "ERROR" also count as the marker, but " Error" with a
        /// space does not.
        /// </summary>
        private bool IsSSOTokenError(string token)
        {
            return !string.IsNullOrWhiteSpace(token) && string.Equals("Error", token, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Valid means not null, empty or whitespace and not the error marker: " " and "Error"
        /// fail, any other text passes.
        /// </summary>
        private bool IsSSOTokenValid(string token)
        {
            return !string.IsNullOrWhiteSpace(token) && !IsSSOTokenError(token);
        }

        /// <summary>
        /// With forceClear it only drops stored credentials through ClearCredential. Otherwise it
        /// asks the agent to sign out on a pool thread and, only when the agent reports success,
        /// clears the identity fields and sets OFFLINE. False comes back on a failed or throwing
        /// sign-out, with the state left as it was.
        /// </summary>
        private async Task<bool> ClearToken(bool forceClear)
        {
            Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearToken", "Begin and forceClear = {0}", forceClear);
            bool result = false;

            if (forceClear)
            {
                return ClearCredential();
            }

            try
            {
                await Task.Run(() =>
                {
                    Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearToken", "RequestToken: Success, but logonURL is null");
                    int status;
                    var ssoResponse = ssoAgent.SignOut(EvritraID.Token, true);
                    if (this.IsSSOResponseSuccess(ssoResponse, out status))
                    {
                        Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearToken", "Logout: Success");
                        EvritraID.Token = "";
                        EvritraID.NickName = "";
                        EvritraID.UserID = "";
                        EvritraID.DeviceID = "";
                        EvritraID.UserName = "";
                        LoginStatus = EvritraIDLoginStatus.OFFLINE;
                        // Written inside the lambda; the await finishes before the return below
                        // reads it.
                        result = true;
                    }
                    else
                    {
                        Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearToken", "Logout: Failure, status = {0}", status.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("EvritraIDWorldWideInstance", "ClearToken", "Logout: Exception = {0}", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Asks the agent to drop its stored credentials and, on success, nulls only the token;
        /// user fields and LoginStatus stay as they were. An exception is logged and gives false.
        /// </summary>
        private bool ClearCredential()
        {
            try
            {
                Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearCredential", "Begin");

                bool result = ssoAgent.ClearCredential();
                if (result)
                {
                    EvritraID.Token = null;
                    Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearCredential", " Success");
                }
                else
                {
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "ClearCredential", "Failure");
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Instance.Info("EvritraIDWorldWideInstance", "ClearCredential", "Exception = {0}", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Keeps the session only when the profile fetched for the current token names the stored
        /// UserID. Status 1005 on a failed fetch hands over to RefreshEvritraIDUADToken. Any other
        /// failure, an empty body or a different user clears the identity, sets OFFLINE and raises
        /// LogOutEvent.
        /// </summary>
        public async Task RefreshEvritraIDStatus()
        {
            await Task.Run(async () =>
            {
                //刷新lenovoid 状态
                Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIDStatus", "begin");

                try
                {
                    var response = ssoAgent.GetUserProfile(EvritraID.Token);
                    // A success with an empty body also enters this branch and, without 1005,
                    // falls through to the sign-out below.
                    if (response == null || response.success == false || string.IsNullOrEmpty(response.jsonResponse))
                    {
                        if (response?.status == 1005)
                        {
                            //这个code标示LENOVOID TOKEN INVALID
                            await RefreshEvritraIDUADToken();
                            // Returns without clearing anything; the token refresh sets the new
                            // state and raises its own event.
                            return;
                        }
                    }
                    else if (response.success == true)
                    {
                        // JObject.Parse throws on text that is not a JSON object; the catch below
                        // then logs it and nothing is cleared.
                        var jsonMsg = JObject.Parse(response.jsonResponse);

                        // Compared as strings; a missing lidId gives null, which matches only a
                        // null UserID, so any other stored user is signed out.
                        if (jsonMsg != null &&
                            (jsonMsg["lidId"])?.ToString() == EvritraID.UserID)
                        {
                            Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIDStatus", "Return because the request new user is the old user, indicate that the user has no changed .");

                            return;
                        }

                    }

                    EvritraID.Token = "";
                    EvritraID.NickName = "";
                    EvritraID.UserID = "";
                    EvritraID.DeviceID = "";
                    EvritraID.UserName = "";
                    LoginStatus = EvritraIDLoginStatus.OFFLINE;

                    LogOutEvent?.Invoke(1);

                }
                catch (Exception e)
                {
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIDStatus", "Failed for {0}", e.Message);
                }

                Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIDStatus", "End");
            });
        }

        /// <summary>
        /// Gets a new token silently and reports the outcome through RefreshTokenEvent. It waits up
        /// to ten one-second rounds for a connection and then requests anyway. Two or three
        /// requests are made: a CLIENT_CERTIFICATE_INVALID first answer is retried after a wait,
        /// and a result without success and a valid token gets one immediate extra try. Each
        /// success stores the same fields and sets ONLINE; a final failure nulls the token and sets
        /// OFFLINE.
        /// </summary>
        public async Task RefreshEvritraIDUADToken()
        {
            //刷新lenovo id uad token
            await Task.Run(async () =>
            {
                Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIDUADToken", "begin");

                try
                {
                    int delayCount = 0;

                    //检查网络情况
                    while (!WindowHelper.IsInternetConnected() && delayCount < 10)
                    {
                        await Task.Delay(1000);
                        delayCount++;
                    }

                    var requestTokenResponse = ssoAgent.RequestTokenSilently();
                    bool requestOK = false;
                    // CLIENT_CERTIFICATE_INVALID gets one extra fixed 10 second wait before the second
                    // request.
                    if (requestTokenResponse?.status == (int)ResponseStatus.CLIENT_CERTIFICATE_INVALID)
                    {
                        Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIDUADToken", $"first get failed {requestTokenResponse.status}");

                        delayCount = 0;
                        //休眠10s再去取
                        while (delayCount < 10)
                        {
                            await Task.Delay(1000);
                            delayCount++;
                        }
                        requestTokenResponse = ssoAgent.RequestTokenSilently();
                    }

                    Logger.Instance.Info("EvritraIDWorldWideInstance",
                        "RefreshEvritraIDUADToken", $"Status = {requestTokenResponse?.status} & token = {MaskToken(requestTokenResponse?.uadToken)}");
                    int status;
                    // status keeps the code of the last checked response, or -1 for a null one,
                    // for the failure log below.
                    if (IsSSOResponseSuccess(requestTokenResponse, out status) && IsSSOTokenValid(requestTokenResponse.uadToken))
                    {
                        //访问成功
                        requestOK = true;
                        EvritraID.Token = requestTokenResponse.uadToken;
                        EvritraID.UserID = requestTokenResponse.userId;
                        EvritraID.NickName = requestTokenResponse.userName;
                        EvritraID.UserName = requestTokenResponse.userName;
                        EvritraID.DeviceID = requestTokenResponse.deviceId;
                        LoginStatus = EvritraIDLoginStatus.ONLINE;
                    }

                    //再取一次uad
                    if (!requestOK)
                    {
                        Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIDUADToken",
                            $"try again and Status = {requestTokenResponse?.status} & token = {MaskToken(requestTokenResponse?.uadToken)}");

                        requestTokenResponse = ssoAgent.RequestTokenSilently();
                        // The same success test as above, applied to a fresh request with no delay
                        // before it.
                        if (this.IsSSOResponseSuccess(requestTokenResponse, out status) && IsSSOTokenValid(requestTokenResponse.uadToken))
                        {
                            //访问成功
                            requestOK = true;
                            EvritraID.Token = requestTokenResponse.uadToken;
                            EvritraID.UserID = requestTokenResponse.userId;
                            EvritraID.NickName = requestTokenResponse.userName;
                            EvritraID.UserName = requestTokenResponse.userName;
                            EvritraID.DeviceID = requestTokenResponse.deviceId;
                            LoginStatus = EvritraIDLoginStatus.ONLINE;
                        }

                    }

                    //如果两次都失败
                    if (!requestOK)
                    {
                        EvritraID.Token = null;
                        EvritraID.UserID = "";
                        EvritraID.NickName = "";
                        EvritraID.UserName = "";
                        EvritraID.DeviceID = "";
                        LoginStatus = EvritraIDLoginStatus.OFFLINE;
                        Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIDUADToken", "FAILED for " + status.ToString());
                    }

                    //通知刷新lenovoID状态
                    if (string.IsNullOrEmpty(EvritraID.Token))
                    {
                        RefreshTokenEvent?.Invoke(0);
                    }
                    else
                    {
                        RefreshTokenEvent?.Invoke(1);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIDUADToken", "Failed for {0}", e.Message);
                }

                Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIDUADToken", "End");
            });
        }
        #endregion

        #region  IEvritraIDInterface Implemention

        /// <summary>
        /// Always creates a fresh EvritraIDData, so earlier state is dropped. IsInitialized and
        /// InitializedEvent are set even when the silent request throws.
        /// </summary>
        public async Task Initialize()
        {
            // Runs on a pool thread, so LogInSuccessEvent and InitializedEvent are raised off the
            // caller's thread.
            await Task.Run(() =>
            {
                Logger.Instance.Info("EvritraIDWorldWideInstance", "Initialize", "begin");

                try
                {
                    // A new instance on each run, so listeners holding the old EvritraID stop
                    // seeing updates.
                    EvritraID = new EvritraIDData
                    {
                        AppID = S_EvritraAppID
                    };

                    //refresh token
                    var requestTokenResponse = ssoAgent.RequestTokenSilently();
                    int status;

                    // Unlike the refresh methods there is no network wait and no retry here; one
                    // failed request leaves the account OFFLINE.
                    if (IsSSOResponseSuccess(requestTokenResponse, out status))
                    {
                        //访问成功
                        Logger.Instance.Info("EvritraIDWorldWideInstance", "RequestToken", "RequestToken: Success, UAD token returned (no user interaction required) and toke = {0}", MaskToken(requestTokenResponse.uadToken));

                        if (IsSSOTokenValid(requestTokenResponse.uadToken))
                        {
                            EvritraID.Token = requestTokenResponse.uadToken;
                            EvritraID.UserID = requestTokenResponse.userId;
                            EvritraID.NickName = requestTokenResponse.userName;
                            EvritraID.UserName = requestTokenResponse.userName;
                            EvritraID.DeviceID = requestTokenResponse.deviceId;
                            LoginStatus = EvritraIDLoginStatus.ONLINE;

                            LogInSuccessEvent?.Invoke("",1);
                        }
                        else
                        {
                            EvritraID.Token = null;
                            EvritraID.UserID = "";
                            EvritraID.NickName = "";
                            EvritraID.UserName = "";
                            EvritraID.DeviceID = "";
                            LoginStatus = EvritraIDLoginStatus.OFFLINE;
                            Logger.Instance.Error("EvritraIDWorldWideInstance", "RequestToken", "RequestToken: Success, but invalid uadToken");

                        }


                    }
                    else
                    {
                        //刷新失败
                        EvritraID.Token = null;
                        EvritraID.UserID = "";
                        EvritraID.NickName = "";
                        EvritraID.UserName = "";
                        EvritraID.DeviceID = "";
                        LoginStatus = EvritraIDLoginStatus.OFFLINE;
                        Logger.Instance.Error("EvritraIDWorldWideInstance", "RequestToken", "RequestToken: Failure, status = {0}", status.ToString());
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "Initialize", "Failed for {0}", e.Message);
                }

                IsInitialized = true;
                this.InitializedEvent?.Invoke();
                Logger.Instance.Info("EvritraIDWorldWideInstance", "Initialize", "End");
            });
        }

        public async Task LoginEvritraID(Window owner = null)
        {
            // Login runs on a pool thread; a true result leaves the final state to
            // OnLoginCallback, reached through the page or straight from Login, while false forces
            // OFFLINE.
            await Task.Run(() =>
            {
                //成功交由回调
               if (!this.Login())
                {
                    LoginStatus = EvritraIDLoginStatus.OFFLINE;
                }
            });
        }

        public async Task LogOutEvritraID()
        {
            // Always takes the agent sign-out path of ClearToken, never the local credential
            // clear. OFFLINE and LogOutEvent follow only a confirmed sign-out; on failure the
            // stored identity is kept.
            Logger.Instance.Info("EvritraIDWorldWideInstance", "LogOutEvritraID", "Begin");

            if (await ClearToken(false))
            {
                LoginStatus = EvritraIDLoginStatus.OFFLINE;
                LogOutEvent?.Invoke(1);

            }
            else
            {
                Logger.Instance.Error("EvritraIDWorldWideInstance", "LogOutEvritraID", "Logout failed");
            }

            Logger.Instance.Info("EvritraIDWorldWideInstance", "LogOutEvritraID", "End");
        }

        public void DisposeInstance()
        {

        }

        /// <summary>
        /// This is async void, so exceptions and completion are not visible to the caller.
        /// RefreshEvritraIDUADToken catches its own errors.
        /// </summary>
        public async void RefreshToken()
        {
            await RefreshEvritraIDUADToken();
        }

        /// <summary>
        /// 只刷新，不调用回调函数
        /// </summary>
        /// <returns></returns>
        public EvritraIDData RefreshEvritraIdSync()
        {
            // Same request and retry sequence as RefreshEvritraIDUADToken, but it blocks the
            // calling thread with Thread.Sleep, for up to about twenty seconds plus request time,
            // and raises no event.
            Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIdSync", "begin");

            try
            {
                int delayCount = 0;

                //检查网络情况
                while (!WindowHelper.IsInternetConnected() && delayCount < 10)
                {
                    Thread.Sleep(1000);
                    delayCount++;
                }

                var requestTokenResponse = ssoAgent.RequestTokenSilently();
                bool requestOK = false;
                if (requestTokenResponse?.status == (int)ResponseStatus.CLIENT_CERTIFICATE_INVALID)
                {
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIdSync", $"first get failed {requestTokenResponse.status}");

                    delayCount = 0;
                    //休眠10s再去取
                    while (delayCount < 10)
                    {
                        Thread.Sleep(1000);
                        delayCount++;
                    }
                    requestTokenResponse = ssoAgent.RequestTokenSilently();
                }

                Logger.Instance.Info("EvritraIDWorldWideInstance",
                    "RefreshEvritraIdSync", $"Status = {requestTokenResponse?.status} & token = {MaskToken(requestTokenResponse?.uadToken)}");
                int status;
                if (IsSSOResponseSuccess(requestTokenResponse, out status) && IsSSOTokenValid(requestTokenResponse.uadToken))
                {
                    //访问成功
                    requestOK = true;
                    EvritraID.Token = requestTokenResponse.uadToken;
                    EvritraID.UserID = requestTokenResponse.userId;
                    EvritraID.NickName = requestTokenResponse.userName;
                    EvritraID.UserName = requestTokenResponse.userName;
                    EvritraID.DeviceID = requestTokenResponse.deviceId;
                    LoginStatus = EvritraIDLoginStatus.ONLINE;
                }

                //再取一次uad
                if (!requestOK)
                {
                    Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIdSync",
                        $"try again and Status = {requestTokenResponse?.status} & token = {MaskToken(requestTokenResponse?.uadToken)}");

                    requestTokenResponse = ssoAgent.RequestTokenSilently();
                    if (this.IsSSOResponseSuccess(requestTokenResponse, out status) && IsSSOTokenValid(requestTokenResponse.uadToken))
                    {
                        //访问成功
                        requestOK = true;
                        EvritraID.Token = requestTokenResponse.uadToken;
                        EvritraID.UserID = requestTokenResponse.userId;
                        EvritraID.NickName = requestTokenResponse.userName;
                        EvritraID.UserName = requestTokenResponse.userName;
                        EvritraID.DeviceID = requestTokenResponse.deviceId;
                        LoginStatus = EvritraIDLoginStatus.ONLINE;
                    }

                }

                //如果两次都失败
                if (!requestOK)
                {
                    EvritraID.Token = null;
                    EvritraID.UserID = "";
                    EvritraID.NickName = "";
                    EvritraID.UserName = "";
                    EvritraID.DeviceID = "";
                    LoginStatus = EvritraIDLoginStatus.OFFLINE;
                    Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIdSync", "FAILED for " + status.ToString());
                }

            }
            catch (Exception e)
            {
                Logger.Instance.Error("EvritraIDWorldWideInstance", "RefreshEvritraIdSync", "Failed for {0}", e.Message);
            }

            Logger.Instance.Info("EvritraIDWorldWideInstance", "RefreshEvritraIdSync", "return id " + EvritraID.UserID);
            // Returns the shared instance itself, so changes made later by other methods show
            // through it.
            return EvritraID;
        }
        #endregion

    }
}

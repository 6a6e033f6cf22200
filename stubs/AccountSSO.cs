// Stand-in for the account sign-in service's client (Evritra.Account.SSO), which these machines
// lack: a plain in-memory account store with the members EvritraIDWorldWideInstance calls. It
// signs nobody in by itself: an account exists only after EnableSSO.
using Evritra.Account.SSO.Response;
using System;

namespace Evritra.Account.SSO.Response
{
    public enum ResponseStatus
    {
        SUCCESS = 0,
        GENERAL_FAILURE = 1,
        TRANSACTION_CANCELLED = 8,
        CLIENT_CERTIFICATE_INVALID = 1001,
        DOWNGRADE = 1002,
        INVALID_CLIENT_APP_ID = 1003,
        INVALID_CLIENT_APP_SIGNATURE = 1004
    }

    public class SSOResponse
    {
        public bool success { get; set; }
        public int status { get; set; }
        public string jsonResponse { get; set; }
    }

    public class RequestTokenResponse : SSOResponse
    {
        public Uri logonURL { get; set; }
        public string uadToken { get; set; }
        public string userId { get; set; }
        public string userName { get; set; }
        public string deviceId { get; set; }
    }
}

namespace Evritra.Account.SSO
{
    public class EvritraIdSSO
    {
        private readonly string _appId;
        private readonly string _deviceId = Guid.NewGuid().ToString("N");
        private string _token;
        private string _userId;
        private string _userName;

        public EvritraIdSSO(string appId)
        {
            _appId = appId;
        }

        /// <summary>
        /// The stored account's token, or the sign-in page's address when no account is stored.
        /// </summary>
        public RequestTokenResponse RequestTokenSilently()
        {
            var response = new RequestTokenResponse { success = true, status = (int)ResponseStatus.SUCCESS, deviceId = _deviceId };
            if (_token == null)
            {
                response.logonURL = new Uri("https://account.invalid/signin?appId=" + Uri.EscapeDataString(_appId ?? ""));
            }
            else
            {
                response.uadToken = _token;
                response.userId = _userId;
                response.userName = _userName;
            }
            return response;
        }

        public SSOResponse EnableSSO(string token, string userId, string userName, string userGuid)
        {
            _token = token;
            _userId = userId;
            _userName = userName;
            return new SSOResponse { success = true, status = (int)ResponseStatus.SUCCESS };
        }

        public SSOResponse SignOut(string token, bool clearCredential)
        {
            ClearCredential();
            return new SSOResponse { success = true, status = (int)ResponseStatus.SUCCESS };
        }

        public bool ClearCredential()
        {
            _token = null;
            _userId = null;
            _userName = null;
            return true;
        }

        /// <summary>
        /// {"lidId": user id} for the current token; status 1005 (token invalid) for any other.
        /// </summary>
        public SSOResponse GetUserProfile(string token)
        {
            if (token == null || token != _token)
            {
                return new SSOResponse { success = false, status = 1005 };
            }
            return new SSOResponse
            {
                success = true,
                status = (int)ResponseStatus.SUCCESS,
                jsonResponse = Newtonsoft.Json.JsonConvert.SerializeObject(new { lidId = _userId })
            };
        }
    }
}

using Evritra.Voice.DataModels.UI;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Account sign-in, as both the PRC and the worldwide sign-in classes offer it.
    /// </summary>
    public interface IEvritraIDInterface
    {
        Action<string, int> LogInSuccessEvent { get; set; }
        Action<int> LogOutEvent { get; set; }
        Action<int> RefreshTokenEvent { get; set; }
        Action InitializedEvent { get; set; }
        Action<Uri, string, Action<EvritraIDData>> LogonUrlResponse { get; set; }
        EvritraIDData EvritraID { get; set; }
        EvritraIDLoginStatus LoginStatus { get; set; }
        string S_EvritraAppID { get; set; }
        bool IsInitialized { get; set; }
        bool IsChinaEndPoint { get; set; }

        Task Initialize();
        Task LoginEvritraID(Window owner = null);
        Task LogOutEvritraID();
        void DisposeInstance();
        void RefreshToken();
        EvritraIDData RefreshEvritraIdSync();
        Task RefreshEvritraIDStatus();
    }
}

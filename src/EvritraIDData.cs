namespace Evritra.Voice.DataModels.UI
{
    /// <summary>
    /// The signed-in account as the sign-in classes keep it.
    /// </summary>
    public class EvritraIDData
    {
        public string AppID { get; set; }
        public string Token { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string NickName { get; set; }
        public string HeadImageUrl { get; set; }
        public string DeviceID { get; set; }
        public string UserGuid { get; set; }
    }
}

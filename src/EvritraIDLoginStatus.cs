namespace Evritra.Voice.DataModels.UI
{
    public enum EvritraIDLoginStatus
    {
        OFFLINE,
        ONLINE
    }
}

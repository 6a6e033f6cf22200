namespace Evritra.VoiceClientPlugin
{
    public struct LocationInfo
    {
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
    }
}

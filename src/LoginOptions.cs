namespace Evritra.Voice.Common
{
    /// <summary>
    /// Sign-in options as plain values; LoginByGroup copies them into a LoginOptions_SDK.
    /// </summary>
    public class LoginOptions
    {
        public int Portal { get; set; }
        public string CustomPhotoFullPath { get; set; }
        public string LoginTxt { get; set; }
        public string RealmImg { get; set; }
        public string MainColor { get; set; }
        public string Hideqq { get; set; }
        public string Hidesina { get; set; }
        public string UserType { get; set; }
        public string UAgreementTxt { get; set; }
        public string UAgreementUrl { get; set; }
        public int countdown { get; set; }
        public int countdown_default_action { get; set; }
        public int lang { get; set; }
        public int version { get; set; }
        public int preserve1 { get; set; }
        public int preserve2 { get; set; }
        public int preserve3 { get; set; }
    }
}

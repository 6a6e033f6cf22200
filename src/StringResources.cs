namespace Evritra.Voice.Localization.PresenterDisplay
{
    /// <summary>
    /// Sign-in messages shown to the user.
    /// </summary>
    public static class StringResources
    {
        public static string EvritraID_Error_InvalidURL => "The sign-in page address is not valid.";
        public static string EvritraID_Error_0008 => "The sign-in was cancelled.";
        public static string EvritraID_Error_1001 => "The client certificate is not valid.";
        public static string EvritraID_Error_1002 => "The sign-in service was downgraded. Please try again later.";
        public static string EvritraID_Error_1003 => "The application ID is not valid.";
        public static string EvritraID_Error_1004 => "The application signature is not valid.";
        public static string EvritraID_Error_Default => "The sign-in failed. Please try again.";
    }
}

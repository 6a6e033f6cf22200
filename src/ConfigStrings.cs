/*
 * Gathers the section names, key names and fixed values used with the client configuration store,
 * plus a few numeric constants. Sections and keys are plain strings, so the same key name may
 * appear under different sections. Renaming any constant changes where a value is stored and
 * leaves data written under the old name unread.
 */
namespace Evritra.Voice.Common
{
    /// <summary>
    /// The private constructor blocks instances. Members are const, so their values are compiled
    /// into each caller, and changing one requires rebuilding those callers.
    /// </summary>
    public class ConfigStrings
    {
        /// <summary>
        /// AppSettings
        /// </summary>
        public const string SettingSection = "setting";
        /// <summary>
        /// When passed to ClientConfigureUWP with SettingSection, each key is appended to the text
        /// setting to form the stored name.
        /// </summary>
        public const string Key_Setting_TranslateSavePath = "Setting_TranslateSavePath";
        public const string Key_Setting_SubtitleSavePath = "Setting_SubtitleSavePath";
        public const string Key_Setting_AutoUpdateType = "Setting_AutoUpdateType";
        public const string Key_Setting_AutoUpdateSwitch = "Setting_AutoUpdateSwitch";
        public const string Key_Setting_VoIP = "Setting_VoIP";
        public const string Key_Setting_ThinkplusStart = "Thinkplus_Start";
        public const string Key_Setting_SkipPunctuation = "SkipPunctuation";
        public const string Key_AutoSaveTextInfo = "AutoSaveTextInfo";
        public const string Key_AutoSaveRecording = "AutoSaveRecording";
        public const string Key_ConfimToCloseTranslator = "ConfimToCloseTranslator";
        public const string Key_Transcribe_Composing = "Display_Composing";
        public const string Value_Single_Source = "Single_Source";
        public const string Value_Signle_Target = "Single_Target";
        public const string Value_Both = "Both";
        public const string Key_Translate_AutoPlay = "Translate_AutoPlay";
        public const string Key_VoiuceInput_AutoPlay = "VoiuceInput_AutoPlay";
        public const string Key_VoiuceInput_ConfimToClose = "VoiuceInput_ConfimToClose";
        public const string Key_UserExperiencePlan = "UserExperiencePlan";
        /// <summary>
        /// The two quick start keys further down differ only by the _RightBtn suffix, so each is
        /// stored as a separate value.
        /// </summary>
        public const string Key_AutoStartup = "AutoStartup";
        public const string Key_LastTimePrompt = "LastTimePrompt";
        public const string Key_EndPoint = "EndPoint";
        public const string Key_Language = "Language";
        public const string Key_ActiveEnable = "enable";
        public const string Key_Setting_QuickStart = "Setting_QuickStart";
        public const string Key_Setting_QuickStart_RightBtn = "Setting_QuickStart_RightBtn";
        public const string Key_MeetingNotify = "MeetingNotify";
        public const string Value_Setting_AutoUpdate = "AutoUpdate";
        public const string Value_Setting_AutoUpdateCheck = "AutoUpdateCheck";
        public const string Value_Setting_Menu = "Menu";
        /// <summary>
        /// Value_Setting_Translator and Value_Setting_VoiceInput have the same text as
        /// TranslatorSection and VoiceInputSection, so a comparison against one also matches the
        /// other.
        /// </summary>
        public const string Value_Setting_Translator = "Translator";
        public const string Value_Setting_VoiceInput = "VoiceInput";
        public const string Value_Setting_Transfer = "Transfer";
        public const string Value_Setting_TranscribeEdit = "TranscribeEdit";
        public const string Value_Setting_StartTranslating = "StartTranslating";
        public const string Value_Setting_AiSubtitle = "AiSubtitle";
        public const string Value_Setting_VoiceToText = "VoiceToText";
        /// <summary>
        /// AI Subtitle
        /// </summary>
        public const string SubtitleSection = "subtitle";

        /// <summary>
        /// Window and font keys for the subtitle section; the Red, Green and Blue strings below are
        /// the only color values defined here.
        /// </summary>
        public const string Key_Subtitle_WindowWidth= "Subtitle_WindowWidth";
        public const string Key_Subtitle_ParkingPosition = "Subtitle_ParkingPosition";
        public const string Key_Subtitle_AutoPlay = "Subtitle_AutoPlay";
        public const string Key_Subtitle_SourceTargetText = "Subtitle_SourceTargetText";
        public const string Key_Subtitle_FontSize = "Subtitle_FontSize";
        public const string Key_Subtitle_FontColor = "Subtitle_FontColor";
        public const string Key_Subtitle_TargetFontColor = "Subtitle_TargetFontColor";
        public const string Key_Subtitle_MicOpen = "Subtitle_MicOpen";

        public const string Value_Subtitle_FontColor_Red = "Red";
        public const string Value_Subtitle_FontColor_Green = "Green";
        public const string Value_Subtitle_FontColor_Blue = "Blue";


        public const string Key_Subtitle_LockerState = "Subtitle_LockerState";
        public const string Key_Subtitle_LineCount = "Subtitle_LineCount";

        /// <summary>
        /// Quick Translator 
        /// </summary>
        public const string EasyTranslatorSection = "EasyTranslator";


        /// <summary>
        /// EasyTranslatorSection above and TranslatorSection are distinct section names, so
        /// settings under one are not seen under the other.
        /// </summary>
        public const string TranslatorSection = "Translator";
        /// <summary>
        /// VoiceInput
        /// </summary>
        public const string VoiceInputSection = "VoiceInput";
        /// <summary>
        /// These key names carry no section prefix, so the same name can be stored separately under
        /// each section the caller passes.
        /// </summary>
        public const string _normalLeftKey = "NormalLeft";
        public const string _normalTopKey = "NormalTop";
        public const string size_Width = "Width";
        public const string size_Height = "Height";
        /// <summary>
        /// The stored name is VoiceInputType, not the constant's own name.
        /// </summary>
        public const string Key_MicroState = "VoiceInputType";
        public const string Key_FromLanguage = "FromLanguage";
        public const string Key_ToLanguage = "ToLanguage";
        public const string IsTranslateStickingKey = "IsSticking";

        public const string Key_FontSize = "FontSize";

        /// <summary>
        /// TranscribedInputBox
        /// </summary>
        public const string Key_FontSize_Translating = "FontSize_Translating";
        public const string Key_Transfer_SourceLanguage = "Transfer_SourceLanguage";

        /// <summary>
        /// Voicepresentation
        /// </summary>
        public const string Key_TranscribeField = "TranscribeField";
        public const string Key_OOBEShownOnFirstLaunch = "OOBEShownOnFirstLaunch";
        public const string Key_Feedbcack_Comment = "Feedbcack_Comment";
        public const string Key_Feedbcack_CommentPrompt = "Feedbcack_CommentPrompt";
        /// <summary>
        /// Product
        /// </summary>
        public const string ProductSection = "product";
        public const string Key_Product_Cuiserver = "cuiserver";
        /// <summary>
        /// FeedBack
        /// </summary>
        public const string FeedBackSection = "FeedBack";
        public const string Key_LastReplyTime = "LastReplyTime";

        /// <summary>
        /// One comma-separated string of five integers; callers must split and parse it themselves.
        /// </summary>
        public const string Value_OOBE_IntervalCheck = "2,4,7,14,30";
        /// <summary>
        /// Evaluates to 3,600,000, the number of milliseconds in one hour.
        /// </summary>
        public const int Value_OOBE_Times_MillSeconds = 60 * 60 * 1000;
        /// <summary>
        /// Fixed at zero; being const it cannot hold a changing time.
        /// </summary>
        public const int Value_OOBE_CurrentTime = 0;

        private ConfigStrings()
        {
        }
    }
}

/*
 * Collects fixed names used across the app: the database file name, keys for stored values,
 * resource and folder names, device and OS labels, and the data and video version numbers. Every
 * entry is a public static field, not a const, so code can still reassign it at run time.
 */
using System;
namespace NorlaTia
{
    public class AppConstants
    {
		public static string APPDB = "ZalteTo.db";

		public static string MailchimpAPIKey = "YOUR_MAILCHIMP_API_KEY";

		public static string MailchimpListId = "YOUR_MAILCHIMP_LIST_ID";

        /// <summary>
        /// Any lookup through this field uses the value string, which is spelled differently from
        /// the field name; renaming the field changes nothing stored, but changing the value points
        /// at a different key.
        /// </summary>
        public static string SyncableCardsListKey = "SuncableCardsList";

		public static string Device_Phone = "Smartphone";

		public static string Tablet = "Tablet/iPad";

		public static string OS_Android = "Droid";

		public static string OS_IOS = "Apple iOS";

		public static string App_Source_Code = "TP App 1.0";


		//Login Credintils Keys
		public static string User_Email_Key = "email";

		public static string User_Password_Key = "password";

		public static string RulesListKey = "PrevRulesList";

		public static string IS_User_Loggedout_Key = "isLoggedout";

		public static string IS_FIRST_LAUNCHED_ALREADY = "isFirstLaunch";

		public static string DATA_FILE_VERSION_KEY = "dataFileVersionNo";

		public static string IS_VIDEO_ALREADY_VIEWED = "isVideoPageViewed";

		public static string VIDEO_SERVER_FILE_VERSION_KEY = "videoServerFileVersionNo";

		////////////////////////////////////////////////////////////////////////
		/// To change DB file Update below number accordingly..!!!
		public static int DATA_FILE_VERSION = 6;

		public static int VIDEO_FILE_VERSION = 5;
		//////////////////////////////////////////////////////////////////////////

		public static int CODE_USER_NOT_EXIST = 30001;

		public static string FULL_DAY_VIEW = "fullDayView";

		public static string NOTIFICATIONS = "notifications";

		public static string BackgroundImageName = "bg.png";

		public static string SponserNameKey = "SponserName";

		public static string SponserLogoName = "SponserLogo.png";

		public static string BGImageFolderName = "Backgrounds";

		public static string SponserImageFolderName = "Sponsers";

		public static string BreatherPhraseListKey = "BreatherPhraseList";

		public static string BreatherSettingsKey = "BreatherSettings";

		public static string Random_Thoughts = "Random Thoughts";

		// Game Data keys...
		public static string GAME_CATEGORY_LIST_KEY = "GameCategoriesList";

		public static string GameQuestionResponseListKey = "GameResponseList";

		public static string UserGameStatsKey = "GameStats";
    }
}

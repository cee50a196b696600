/*
 * Holds the app's settings as public static strings: service endpoints, image locations, date
 * formats, default day times and header names. Static fields initialize in the order written, so
 * each endpoint is built by appending a path to BaseUrl or ImagesBaseURL after those two are read
 * from the environment. The derived values are fixed once the class is first used.
 */
namespace NorlaTia
{
    public class AppConfig
    {
        public static string AuthorizationToken;

		public static string DefaultDayStartTime = "6:30 AM";
		public static string DefaultDayEndTime = "6:30 PM";

		/// <summary>
		/// The two formats pad differently: month 7 is written 07 by the first and 7 by the second,
		/// and the second adds a 12-hour time with an AM or PM marker.
		/// </summary>
		public static string RecordDateFormat = "MM/dd/yyyy";
		public static string RecordDateTimeFormat = "M/d/yyyy h:mm tt";

		/// <summary>
		/// NORLATIA_BASE_URL and NORLATIA_IMAGES_URL, when set, point the app at another service.
		/// </summary>
		public static string BaseUrl = System.Environment.GetEnvironmentVariable("NORLATIA_BASE_URL") ?? "https://norlatia.example/api/v1/";

		/// <summary>
		/// Plain concatenation, so BaseUrl must end with a slash: a base ending in /v1 would yield
		/// /v1login. Assigning BaseUrl later changes neither this URL nor any other derived one.
		/// </summary>
		public static string LoginUrl = BaseUrl + "login";

		public static string RegisterUrl = BaseUrl + "createUser";

		public static string UpdateProfile = BaseUrl + "updateUser";

		public static string ResetPasswordUrl = BaseUrl + "resetPassword";

		public static string SyncRecordsURL = BaseUrl + "syncRecord";

		public static string VideosDataURL = BaseUrl + "getVideos";

		public static string ImagesBaseURL = System.Environment.GetEnvironmentVariable("NORLATIA_IMAGES_URL") ?? "https://norlatia.example/data-importer/filemanager/repository/";

		public static string BGImagesBaseURL = ImagesBaseURL + "NewBGImages/";

		public static string SponsorLogoURL = ImagesBaseURL + "Logos_Mobiles/";

		public static string MeditationFileUrl = ImagesBaseURL + "Meditations.txt";

		//Game URLs
		public static string GameCategoryListURL = BaseUrl + "game/categories";

		public static string UserRespondedGameCategoriesURL = BaseUrl + "game/my-answered-categories";

		public static string MyLeaderboardScore = BaseUrl + "game/my-leaderboard";

		public static string GameCategoryQuestionsListURL = BaseUrl + "game/";

		public static string SaveGameQuestionsResponse = BaseUrl + "game/question";

		public static string LeadersboardURL = BaseUrl + "game/leaderboard";

		public static string PostFunctionURL = BaseUrl + "game/add-key-code-to-my-quick-strat";
		//End

		public static string PrivacyPolicyUrl = "http://www.zalteto.example/about/legal/tqs_site_terms.cfm";

		public static string AuthorizationKey = "Authorization";

		public static string BearerKey = "Bearer";

		public static string MyBiz_Plans_Url = "https://www.gardemex.example/gardemex/plans/index.cfm";

		public static string MyBiz_Signup_Url = "https://www.gardemex.example/account/register.cfm?continue=Register";
	}
}

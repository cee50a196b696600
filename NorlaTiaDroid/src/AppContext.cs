/*
 * Sets up process-wide static state when the Android process starts, so the rest of the app can
 * read it. OnCreate runs these steps in order: it restores preferences and saved JSON objects
 * through userDataHandler, loads fonts, and prepares the SQLite rules table. Then, when the device
 * is online, it re-logs the stored user and requests the video list. Login and download results
 * come back asynchronously through UpdateUIAfterLogin and UpdateResultAfterDownloadData, which
 * update the statics and the key-value store. Database work runs as chained SQLite tasks, and each
 * chain stops at its first faulted step.
 */
using Android.App;
using Android.Content;
using System.Timers;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using SQLite;
using Newtonsoft.Json;
using NorlaTia.DAL;
using NorlaTia.Delegates;
using NorlaTia.Droid.Utils;
using NorlaTia.Models;
using NorlaTia.Network;
using Firebase;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Support.V7.Widget;
using Android.Text;
using Java.Lang;
using Android;
using Android.OS;
using Plugin.Connectivity;

namespace NorlaTia.Droid
{
   /// <summary>
   /// The Application attribute registers this class as the process's application class in the
   /// generated manifest, so OnCreate runs before any activity.
   /// </summary>
   [Application]
   public class AppContext : Application, UserAccountUIHandler, IVideoDataDownloadService
   {
      /// <summary>
      /// Restored from stored JSON in ReadUserData and stays null when nothing was saved; its Token
      /// becomes the network authorization token.
      /// </summary>
      public static User user;
      public static UserStatistics userStatistics;
      /// <summary>
      /// When set, GetUserLatestDetails skips the background re-login.
      /// </summary>
      public static bool IsUserLoggedOut;
      public static UserDataHandler userDataHandler;
      /// <summary>
      /// Assigned in OnCreate; the static notification helpers build their manager from it.
      /// </summary>
      public static Context context;
      public static DBManager dbManager;
      public static GameDBManager gameDBManager;
      public static AppBackground selectedBackground;
      public static BackgroundCategory selectedBgCategory;
      public static string prevScheduleNotfDate;
      public static Android.Graphics.Typeface tfElspeth;
      public static Android.Graphics.Typeface tfSegoeui;
      /// <summary>
      /// The card in progress, restored from storage and set back to null when it is stale, dated
      /// ahead of now, or the bundled rules data changes version.
      /// </summary>
      public static RulesInfo todayCardRule;
      public static Android.Graphics.Bitmap PersonalBitmap;
      public static System.Collections.Generic.List<RulesInfo> OldDaysRulesList;
      /// <summary>
      /// Set true in OnCreate and false once OnTrimMemory reports the UI as hidden.
      /// </summary>
      public static bool isForeground;
      public static bool isFullDayView;
      public static bool isNotification;
      public static string SponserName;
      public static BreatherSettingsInfo BreatherSettings;
      static System.Timers.Timer breatherCountdownTimer;
      public static GameStats UserGameStats;



      /// <summary>
      /// Xamarin calls this constructor when Android creates the instance through JNI.
      /// </summary>
      public AppContext (IntPtr handle, JniHandleOwnership ownerShip) : base (handle, ownerShip)
      {

      }

      public override void OnCreate ()
      {
         base.OnCreate();
         context = Application.Context;
         userDataHandler = new UserDataHandler();
         dbManager = new DBManager();
         gameDBManager = new GameDBManager();
         // Runs before InitDB, so a data version change can still discard the restored
         // todayCardRule, and before GetUserLatestDetails, which needs user and the token.
         ReadUserData();
         LoadCustomFonts();
         InitDB();
         // If it is not start of app then it means app is in foreground
         isForeground = true;

         // Get the latest user information. 
         GetUserLatestDetails();
         //Get the Latest Video List
         GetLatestVideosList();
         // Initialize the Firebase 
         FirebaseApp.InitializeApp(this);
      }
      /// <summary>
      /// Handles two cases against the stored data version. If the version differs and the file
      /// exists, RulesInfo is dropped, recreated and refilled, and the stored card is cleared. If
      /// the file is missing, it is created, the rules are inserted, and the video version is
      /// reset. Example: stored 3, constant 4, file present gives a rebuild, and the second block
      /// is skipped because the file exists. With the file missing, only the second block runs,
      /// whatever the version.
      /// </summary>
      public void InitDB()
      {
         string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
         string dbPath = Path.Combine(docsFolder, AppConstants.APPDB);
         int appDataFileVersionOnLocal = userDataHandler.getIntValue(AppConstants.DATA_FILE_VERSION_KEY);
         var connection = new SQLiteAsyncConnection(dbPath, true);
         if (appDataFileVersionOnLocal != AppConstants.DATA_FILE_VERSION && File.Exists(dbPath))
         {
            connection = new SQLiteAsyncConnection(dbPath, true);
            // The catch sees only synchronous errors from starting the tasks; errors inside the
            // continuations are checked through IsFaulted.
            try
            {
               connection.DropTableAsync<RulesInfo>().ContinueWith((arg) =>
               {
                  // A failed step ends the chain with the old version still stored.
                  if (arg.IsFaulted) return;
                  connection.CreateTableAsync<RulesInfo>().ContinueWith((arg2) =>
                  {
                     if (arg2.IsFaulted) return;
                     LocalFileReader.SaveMainRulesInDB(connection);
                     userDataHandler.saveIntValue(AppConstants.DATA_FILE_VERSION_KEY, AppConstants.DATA_FILE_VERSION);
                  });
               });
            }
            catch (SQLite.SQLiteException e)
            {
               // Probably due to database being locked by previous execution that was stopped by user
            }
            // Cleared synchronously, before the async table rebuild has finished.
            userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, "");
            todayCardRule = null;
         }
         if (!File.Exists(dbPath))
         {
            // Dispose releases the file handle that File.Create opens before SQLite uses the file.
            File.Create(dbPath).Dispose();
            try
            {
               // A fresh database has no VideoInfo rows, so resetting to 0 makes any nonzero
               // server version count as new in UpdateResultAfterDownloadData.
               userDataHandler.saveIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY, 0);
               connection.CreateTableAsync<RulesInfo>().ContinueWith((arg3) =>
               {
                  if (arg3.IsFaulted) return;
                  // After table creation, we proceed to insert the rule values in DB
                  LocalFileReader.SaveMainRulesInDB(connection);
                  userDataHandler.saveIntValue(AppConstants.DATA_FILE_VERSION_KEY, AppConstants.DATA_FILE_VERSION);
               });
            }
            catch (SQLite.SQLiteException e)
            {
               // Probably due to database being locked by previous execution that was stopped by user
            }
         }
      }
      /// <summary>
      /// Restores the statics from the key-value store; each JSON value is deserialized only when
      /// the stored string is non-empty.
      /// </summary>
      private void ReadUserData()
      {
         SponserName = userDataHandler.getStringValue(AppConstants.SponserNameKey);
         isFullDayView = userDataHandler.getBoolValue(AppConstants.FULL_DAY_VIEW);
         isNotification = userDataHandler.getBoolDefaultTrueValue(AppConstants.NOTIFICATIONS);
         string userstring = userDataHandler.getStringValue(LocalConstants.UserKey);
         if (!string.IsNullOrEmpty(userstring)) {
            user = JsonConvert.DeserializeObject<User>(userstring);
            AppConfig.AuthorizationToken = user.Token;
         }
         IsUserLoggedOut = userDataHandler.getBoolValue(AppConstants.IS_User_Loggedout_Key);
         string bgCategorystring = userDataHandler.getStringValue(LocalConstants.CatgKey);
         if (!string.IsNullOrEmpty(bgCategorystring)) {
            selectedBgCategory = JsonConvert.DeserializeObject<BackgroundCategory>(bgCategorystring);
         }
         string bgstring = userDataHandler.getStringValue(LocalConstants.BackgroundKey);
         if (!string.IsNullOrEmpty(bgstring)) {
            
            selectedBackground = JsonConvert.DeserializeObject<AppBackground>(bgstring);
            if(selectedBgCategory != null &&
              selectedBackground != null)
            {
               // The image is read from a separate file rather than from the JSON; if it cannot be
               // loaded, both default background and category are saved instead.
               selectedBackground.BGImage = BGImageHelper.GetBGImage(ApplicationContext, AppConstants.BackgroundImageName);
               if(selectedBackground.BGImage == null)
               {
                  SetDefaultAppBackground();
               }
            }
         }
         prevScheduleNotfDate = userDataHandler.getStringValue(LocalConstants.PrevScheduledNotificationsDateKey);
         string todayCardRulestring = userDataHandler.getStringValue(LocalConstants.TodayRuleKey);
         // Newtonsoft serializes a null object as the text "null", so that value is treated as no
         // card.
         if (!string.IsNullOrEmpty(todayCardRulestring) && !todayCardRulestring.Equals("null")) {
            todayCardRule = JsonConvert.DeserializeObject<RulesInfo>(todayCardRulestring);
            if(todayCardRule.userStatistics == null)
            {
               todayCardRule.userStatistics = new UserStatistics();
            }
            //We don't want to continue the card with states from last day, So check for the date
            string todayDate = DateTime.Today.ToString(AppConfig.RecordDateFormat);
            // The last entry of the day's card list marks the end of the card's cycle.
            var allList = TimewiseCardsFactory.GetAllCardsList(todayCardRule, User.GetUserStartDayTime(user));
            var lastCardTime = allList[allList.Count - 1].dateTime;
            var currentDiff = (DateTime.Now - lastCardTime).TotalHours;
            // if we crossed the last cycle After 11hr 30mins means we can save the card to sync and clear the local cache.
            if (currentDiff >= 11.50f)
            {
               // 11 hrs 30Min Passed, we are leaving old every cards, lets sync, remove the local card details
               // and start new one.
               SyncDataStorage.SaveSyncableRecordInList(todayCardRule);
               todayCardRule = null;
            }
            else if(DateTime.Now < DateTime.ParseExact(todayCardRule.Date, AppConfig.RecordDateFormat, CultureInfo.InvariantCulture) )
            {
               todayCardRule = null;
            }
         }
         string breatherSettingsstring = userDataHandler.getStringValue(AppConstants.BreatherSettingsKey);
         if (!string.IsNullOrEmpty(breatherSettingsstring)) {
            BreatherSettings = JsonConvert.DeserializeObject<BreatherSettingsInfo>(breatherSettingsstring);
         }
         if(BreatherSettings == null)
         {   // Default Settings
            // Defaults are used both when nothing is stored and when deserialization yields null.
            BreatherSettings = new BreatherSettingsInfo(4,10, "", false);
         }
         //User GameStats
         string userGameStats = userDataHandler.getStringValue(AppConstants.UserGameStatsKey);
         if (!string.IsNullOrEmpty(userGameStats)) {
            UserGameStats = JsonConvert.DeserializeObject<GameStats>(userGameStats);
         }
         else
         {
            UserGameStats = new GameStats();
         }
      }
      /// <summary>
      /// Persists both the default category and the default background, so the next ReadUserData
      /// restores them.
      /// </summary>
      public void SetDefaultAppBackground()
      {
         selectedBgCategory = BGCategoryFactory.GetDefaultCategory(this);
         selectedBackground = BGCategoryFactory.GetDefaultBackground(this);
         string bgstring = JsonConvert.SerializeObject(selectedBackground);
         userDataHandler.saveStringValue(LocalConstants.BackgroundKey, bgstring);
         string catstring = JsonConvert.SerializeObject(selectedBgCategory);
         userDataHandler.saveStringValue(LocalConstants.CatgKey, catstring);
      }
      public void LoadCustomFonts()
      {

         // Both font files must exist in the app's Assets folder.
         tfElspeth = Android.Graphics.Typeface.CreateFromAsset(Assets, "Elspeth.ttf");
         tfSegoeui = Android.Graphics.Typeface.CreateFromAsset(Assets, "segoeui.ttf");


      }
      /// <summary>
      /// Each call creates a new manager from the static context, so it needs OnCreate to have run
      /// first.
      /// </summary>
      public static void CancelAllLocalNotifications(List<TimewiseCardModel> list)
      {
         LocalNotificationManager localNotificationManager = new LocalNotificationManager(context);
         localNotificationManager.CancelAllNotifications(list);
      }
      public static void ScheduleTodayNotifications(List<TimewiseCardModel> list)
      {
         LocalNotificationManager localNotificationManager = new LocalNotificationManager(context);
         localNotificationManager.ScheduleNotifications(list);
      }
      public override void OnLowMemory()
      {
         // Asks the Java runtime for a garbage collection before the base handling.
         Java.Lang.Runtime.GetRuntime().Gc();
         
         base.OnLowMemory();
      }
      public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
      {
         base.OnTrimMemory(level);
         //app going to background, update the flag
         if (level == TrimMemory.UiHidden)
            isForeground = false;
      }

      /// <summary>
      /// Falls back to the configured default when no user is restored.
      /// </summary>
      public static string GetUserStartDayTime()
      {
         var startTime = AppConfig.DefaultDayStartTime;
         if (user != null){
            startTime = user.StartTime;
         }
         return startTime;
      } 

      /// <summary>
      /// Silently logs in again with the stored email and password to refresh profile details. It
      /// is skipped when offline, when there is no restored user, or after logout. The reply
      /// arrives in UpdateUIAfterLogin.
      /// </summary>
      public void GetUserLatestDetails()
      {
         if(!CrossConnectivity.Current.IsConnected ||
            user == null ||
            IsUserLoggedOut)
         {
            return;
         }
         string email = userDataHandler.getStringValue(AppConstants.User_Email_Key);
         string password = userDataHandler.getStringValue(AppConstants.User_Password_Key);
         //make the call to login.
         if(!string.IsNullOrEmpty(email) &&
            !string.IsNullOrEmpty(password)){
            // The static user is updated only in UpdateUIAfterLogin.
            var loginPayload = new LoginRequestPayloadModel(email, password);
            UserAccountHandler.LoginUser(loginPayload, this);
         }
      }

      /// <summary>
      /// Copies only the email, DOB, names and gender into the existing static user, so its token
      /// and other fields stay as they were. It does nothing if either user is null, then persists
      /// the merged JSON and the email.
      /// </summary>
      public void UpdateUIAfterLogin(User user, string message, int code)
      {
         if(user != null && 
            AppContext.user != null)
         {
            AppContext.user.Email = user.Email;
            AppContext.user.DOB = user.DOB;
            AppContext.user.FirstName = user.FirstName;
            AppContext.user.LastName = user.LastName;
            AppContext.user.Gender = user.Gender;
            string userstring = JsonConvert.SerializeObject(AppContext.user);
            userDataHandler.saveStringValue(LocalConstants.UserKey, userstring);
            userDataHandler.saveStringValue(AppConstants.User_Email_Key, user.Email);
         }
      }

      /// <summary>
      /// The stored version goes to the service, and its result comes back through
      /// UpdateResultAfterDownloadData.
      /// </summary>
      public void GetLatestVideosList()
      {
         if(!CrossConnectivity.Current.IsConnected){
            return;
         }
         int videoDataFileVersion = userDataHandler.getIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY);
         NorlaTia.Network.VideoDataDownloadService.DownloadVideosData(this, videoDataFileVersion);
      }

      /// <summary>
      /// Rebuilds the VideoInfo table only when the reported version differs from the stored one
      /// and the list has rows. Example: stored 0 after a fresh install and server 5 with 20 videos
      /// gives a rebuilt table of 20 rows and a stored 5. A matching version or an empty list
      /// changes nothing, so an empty list is retried on the next start.
      /// </summary>
      public void UpdateResultAfterDownloadData(List<VideoInfo> list, string message, int videoDataFileVersion)
      {
         if(userDataHandler.getIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY) != videoDataFileVersion)
         {
            if(list != null && 
            list.Count > 0)
            {
               string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
               string dbPath = Path.Combine(docsFolder, AppConstants.APPDB);
               // The download can finish before InitDB's file creation is done, so the file is
               // ensured here too.
               if (!File.Exists(dbPath))
               {
                  File.Create(dbPath).Dispose();
               }
               try
               {
                  var connection = new SQLiteAsyncConnection(dbPath, true);
                  connection.DropTableAsync<VideoInfo>().ContinueWith((arg1) =>
                  {
                     // A failed step ends the chain, and the version is stored only once the rows
                     // are in, so the next start downloads and writes them again.
                     if (arg1.IsFaulted) return;
                     connection.CreateTableAsync<VideoInfo>().ContinueWith((arg) =>
                     {
                        if (arg.IsFaulted) return;
                        // No transaction of its own: on a new install the rules' InsertAll runs on
                        // the same pooled connection meanwhile, and two interleaved savepoint
                        // transactions there can leave a whole table uncommitted.
                        connection.InsertAllAsync(list, false).ContinueWith((inserted) =>
                        {
                           if (!inserted.IsFaulted)
                              userDataHandler.saveIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY, videoDataFileVersion);
                        });
                        // This count is not chained after the insert, so the logged number can be
                        // taken before the new rows land.
                        connection.ExecuteScalarAsync<int>("select count(*) from VideoInfo").ContinueWith((t) =>
                        {
                           Console.Write(string.Format("Found '{0}' stock items.", t.Result));
                        });
                     });
                  });
               }
               catch (SQLite.SQLiteException e)
               {
                  // Probably due to database being locked by previous execution that was stopped by user
               }
            }
         }
      }

      static void OnTimedEvent(object sender, ElapsedEventArgs e)
      {
      }
   }
}

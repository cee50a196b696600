/*
 * Fills three lists on the MyBiz tab. Categories saved from an earlier download are shown at once.
 * Then, if the device is online, four requests go out: categories, answered categories, the user's
 * own stats and the leaders. Each reply comes back through one of the service interfaces this
 * fragment implements. Downloaded categories replace the saved copy, and the user's stats are kept
 * in AppContext and user data. Opening a game passes the category as JSON in GamePlayActivity's
 * "category" extra.
 */
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Delegates;
using NorlaTia.Droid.Controls;
using NorlaTia.Models;
using NorlaTia.Network;
using NorlaTia.Utils;
using Plugin.Connectivity;

namespace NorlaTia.Droid.Fragments
{
    /// <summary>
    /// The MyBiz tab: the game categories (a category or the random-game button opens
    /// GamePlayActivity), the categories the user has answered, and the leaderboard with the
    /// user's own stats.
    /// </summary>
    public class GameSelectionFragment : Android.Support.V4.App.Fragment, IGameCategoriesDownloaderService, IAnsweredCategoriesDownloaderService, ILeadersboardDownloadService, IGameResponseService
    {
        RecyclerView rvCategories, rvAnswered, rvLeaders;
        List<GameCategory> categoriesList;
        List<GameStats> leadersList;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View parentView = inflater.Inflate(Resource.Layout.fragment_game_selection, container, false);
            rvCategories = parentView.FindViewById<RecyclerView>(Resource.Id.rvGameCategories);
            rvAnswered = parentView.FindViewById<RecyclerView>(Resource.Id.rvAnsweredCategories);
            rvLeaders = parentView.FindViewById<RecyclerView>(Resource.Id.rvLeaders);
            rvCategories.SetLayoutManager(new LinearLayoutManager(Activity));
            rvAnswered.SetLayoutManager(new LinearLayoutManager(Activity));
            rvLeaders.SetLayoutManager(new LinearLayoutManager(Activity));
            parentView.FindViewById<Button>(Resource.Id.btnRandomGame).Click += delegate
            {
                // categoriesList stays null until a saved or downloaded list has been shown.
                // OpenGame ignores a null category, so in that case the button does nothing.
                OpenGame(GameUtils.GetRandomGame(categoriesList));
            };

            string storedList = AppContext.userDataHandler.getStringValue(AppConstants.GAME_CATEGORY_LIST_KEY);
            if (!string.IsNullOrEmpty(storedList))
            {
                ShowCategories(JsonConvert.DeserializeObject<List<GameCategory>>(storedList));
            }

            // Offline, only the saved categories appear, and the answered list and leaderboard
            // stay empty.
            if (!CrossConnectivity.Current.IsConnected)
            {
                Toast.MakeText(Activity, GetString(Resource.String.network_unavailable), ToastLength.Long).Show();
                return parentView;
            }
            GameLiveDataService.DownloadGameCategoryList(this);
            GameLiveDataService.GetMyAnsweredCategories(this);
            GameLiveDataService.GetLeaderboardScore(this);
            GameLiveDataService.DownloadGameLeaders(this, 10, 1);
            return parentView;
        }

        void ShowCategories(List<GameCategory> list)
        {
            categoriesList = list;
            var adapter = new GameCategoryAdapter(list, Activity, "Choose a game and earn Biz Bucks!");
            // Positions count the header row, so the category is list[position - 1].
            adapter.ItemClick += (sender, position) => OpenGame(list[position - 1]);
            rvCategories.SetAdapter(adapter);
        }

        void OpenGame(GameCategory category)
        {
            if (category == null)
                return;

            Intent intent = new Intent(Activity, typeof(GamePlayActivity));
            intent.PutExtra("category", JsonConvert.SerializeObject(category));
            StartActivity(intent);
        }

        void ShowLeaders()
        {
            // The leaders reply and the stats reply can arrive in either order, so both of them
            // call this. The adapter is rebuilt each time with the current
            // AppContext.UserGameStats and is skipped until the leaders list has arrived.
            if (leadersList != null)
                rvLeaders.SetAdapter(new LeadersboardAdapter(leadersList, Activity, "", AppContext.UserGameStats));
        }

        public void UpdateResultOnGameCategoriesDownload(List<GameCategory> list, HttpStatusCode statusCode, string message)
        {
            Activity.RunOnUiThread(() =>
            {
                if (list != null)
                {
                    // The list is saved as JSON before it is shown, so the next visit can show it
                    // before the network answers.
                    AppContext.userDataHandler.saveStringValue(AppConstants.GAME_CATEGORY_LIST_KEY, JsonConvert.SerializeObject(list));
                    ShowCategories(list);
                }
                else if (statusCode == HttpStatusCode.Unauthorized)
                {
                    // An unauthorized request means the login has to be done again.
                    Intent intent = new Intent(Activity, typeof(LoginActivity));
                    // These flags clear the task, so the back button cannot return to this screen
                    // once the login screen is open.
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.ClearTask);
                    StartActivity(intent);
                    Activity.Finish();
                }
                else
                {
                    // Any other failure shows the service's message as it is.
                    Toast.MakeText(Activity, message, ToastLength.Long).Show();
                }
            });
        }

        public void UpdateResultOnGameCategoriesDownload(List<AnsweredCategory> list, HttpStatusCode statusCode, string message)
        {
            // A null answered list leaves that section unchanged and shows no message.
            if (list != null)
                Activity.RunOnUiThread(() => rvAnswered.SetAdapter(new AnsweredGameCategoryAdapter(list, Activity, "", GameUtils.GetAnsweredQuestionsCountDesc(list))));
        }

        public void UpdateResultOnLeadersboardDownload(List<GameStats> list, HttpStatusCode statusCode, string message)
        {
            // The field is set on the calling thread and read by ShowLeaders on the UI thread. A
            // null list keeps the leaderboard from being drawn.
            leadersList = list;
            Activity.RunOnUiThread(ShowLeaders);
        }

        /// <summary>
        /// The user's own stats from GetLeaderboardScore.
        /// </summary>
        public void UpdateResultAfterGameResponseUpload(GameStats gameStats, HttpStatusCode statusCode, string message)
        {
            // A null result keeps the previous stats in AppContext and user data.
            if (gameStats == null)
                return;

            AppContext.UserGameStats = gameStats;
            AppContext.userDataHandler.saveStringValue(AppConstants.UserGameStatsKey, JsonConvert.SerializeObject(gameStats));
            Activity.RunOnUiThread(ShowLeaders);
        }
    }
}

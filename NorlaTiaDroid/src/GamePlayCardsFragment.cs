/*
 * Runs one round of the card game in a single frame, swapping in child fragments for the category
 * title, a multiple-choice question, a response review and the result. On view creation it may
 * show the title page, then looks up a random local question for the category. StartGame shows a
 * selected question, or else downloads the category's questions, stores them in SQLite and picks a
 * random unanswered one. Responses queue as JSON in user data and upload when the device is
 * online. A successful upload clears the queue and saves the returned stats.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using NorlaTia.Network;
using NorlaTia.Models;
using Android.Support.V4.Content;
using Newtonsoft.Json;
using NorlaTia.Delegates;
using Plugin.Connectivity;
using System.IO;
using Android.Support.V4.View;
using NorlaTia.Droid.Fragments.GameFragments;
using Android.App;
using Android.Content;
using System.Net;

namespace NorlaTia.Droid
{
    public class GamePlayCardsFragment : Android.Support.V4.App.Fragment, IGameQuestionsDownloaderService, IGameResponseService {
        /// <summary>
        /// The dialog is kept between downloads so that a second call does not stack a new dialog
        /// on one still showing.
        /// </summary>
        [Obsolete]
        ProgressDialog progressDialog;
        private ViewPager viewPager;
        private PagerTabStrip pager;
        List<BaseFragment> fragmentsList;
        /// <summary>
        /// Each child fragment gets one of these tags when it replaces the content frame.
        /// </summary>
        const string TAG_GameTitleFrag = "GameTitleFragment";
        const string TAG_GameQuestFrag = "GameQuestionFragment";
        const string TAG_ResponseReviewFrag = "ResponseReviewFragment";
        const string TAG_GameResultFrag = "GameResultFragment";
        GameCategoryTitleFragment catgTitleFrag;
        GameMCQuestionFragment questFrag;
        ResponseReviewFragment responseReviewFrag;
        GameResultFragment resultFrag;

        View parentView;


        /// <summary>
        /// The host sets these before the view is created. Together they decide whether the title
        /// page shows and what happens when no local question exists.
        /// </summary>
        public bool IsReplay { get; set; }
        public bool IsRandomPlay { get; set; }
        public GameCategory selectedGameCategory { get; set; }
        public GameQuestion selectedQuestion { get; set; }

        public override void OnCreate(Android.OS.Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            parentView = inflater.Inflate(Resource.Layout.fragment_gamestart, container, false);


            SetPersonalCatgImageIfNeeded();

            // The title page shows on a first play and on a random replay. A plain replay goes
            // straight to a question.
            if ((IsRandomPlay && IsReplay) || (IsReplay == false)) {
                LoadGameTitleFragment();
            }

            // This runs after the title page is committed, so a question found later replaces the
            // title in the same frame.
            GetQuestionFromDB();

            return parentView;
        }

        void SetPersonalCatgImageIfNeeded() {
            if (AppContext.selectedBgCategory != null && AppContext.selectedBgCategory.CName.Contains("Personal")) {
                BaseFragment.PersonalCatgBitmap = BitmapHelper.GetPersonalCatgImage(Activity);
            }
        }

        void LoadGameTitleFragment() {
            catgTitleFrag = new GameCategoryTitleFragment();
            catgTitleFrag.selectedGameCategory = selectedGameCategory;

            var trans = ChildFragmentManager.BeginTransaction();
            // Every page goes into the same container with Replace, so only the latest page stays
            // in the frame.
            trans.Replace(Resource.Id.mainContentFrameFull, catgTitleFrag, TAG_GameTitleFrag);
            trans.Commit();
        }

        void LoadGameQuestionFragment(GameQuestion question) {
            questFrag = new GameMCQuestionFragment();
            questFrag.selectedGameCategory = selectedGameCategory;
            questFrag.selectedQuestion = question;
            var trans = ChildFragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.mainContentFrameFull, questFrag, TAG_GameQuestFrag);
            trans.Commit();
        }

        /// <summary>
        /// Storing the question here lets a later LoadResultFragment hand the same question to the
        /// result page.
        /// </summary>
        public void LoadResponseReviewFragment(GameQuestion question) {
            selectedQuestion = question;
            responseReviewFrag = new ResponseReviewFragment();
            responseReviewFrag.selectedCategory = selectedGameCategory;
            responseReviewFrag.selectedQuestion = question;

            var trans = ChildFragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.mainContentFrameFull, responseReviewFrag, TAG_ResponseReviewFrag);
            trans.Commit();
        }

        /// <summary>
        /// This uses selectedQuestion as last set by a review, a question load or an upload, so it
        /// needs one of those to have run first.
        /// </summary>
        public void LoadResultFragment() {
            resultFrag = new GameResultFragment();
            resultFrag.selectedCategory = selectedGameCategory;
            resultFrag.selectedQuestion = selectedQuestion;

            var trans = ChildFragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.mainContentFrameFull, resultFrag, TAG_GameResultFrag);
            trans.Commit();
        }


        void GetQuestionFromDB() { // we are  using SQLitePCL via xamarin sqlite lib
            // The database file sits in the app's personal folder under the name
            // AppConstants.APPDB.
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var libFolder = Path.Combine(docsPath, AppConstants.APPDB);
            // If the database file does not exist, nothing is queried and the game is not started
            // from here.
            if (File.Exists(libFolder)) {
                try {
                    var conn = new SQLite.SQLiteAsyncConnection(libFolder);

                    // The query runs asynchronously, and its continuation is not bound to the UI
                    // thread. That is why the UI work is posted back with RunOnUiThread.
                    AppContext.gameDBManager.GetRandomQuestionOfSelectedCategory(conn, selectedGameCategory.gcc_id)
                        .ContinueWith(t => {
                            var question = t.Result;

                            Activity.RunOnUiThread(() => {
                                if (question != null) { // record found against gcc_id
                                    selectedQuestion = question;
                                    StartGame();
                                } else {
                                    // A plain replay with no local question closes the activity.
                                    // Other plays with no question stay on the title page.
                                    if (IsReplay && (IsRandomPlay == false)) {
                                        Activity.Finish();
                                    }
                                }
                            });
                        });
                }
                  catch (SQLite.SQLiteException) {
                    // An SQLite error is reported with a toast instead of ending the play.
                    Android.Widget.Toast.MakeText(Activity, "No record found.", Android.Widget.ToastLength.Long).Show();
                }

            }
        }

        /// <summary>
        /// Without a selected question, this falls back to the network download, whose callback
        /// later loads the question page.
        /// </summary>
        public void StartGame() {
            if (selectedQuestion != null) {
                LoadGameQuestionFragment(selectedQuestion);
            } else {
                DownloadGameQuestions();
            }

        }

        [Obsolete]
        void DownloadGameQuestions() {
            // A new dialog is shown only if none is already visible.
            if (progressDialog == null || !progressDialog.IsShowing) {
                progressDialog = ProgressDialog.Show(Activity, GetString(Resource.String.str_working), GetString(Resource.String.waiting), false);
                progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            }

            // The result arrives through UpdateResultOnGameQuestionDownload, because this fragment
            // is passed as the callback.
            GameLiveDataService.DownloadGameQuestionsList(this, selectedGameCategory.gcc_id);

        }

        #region IGameQuestionDownloaderService implementations

        /// <summary>
        /// Everything here runs on the UI thread because it dismisses the dialog, swaps fragments
        /// and may start an activity.
        /// </summary>
        public void UpdateResultOnGameQuestionDownload(List<GameQuestion> list, HttpStatusCode statusCode, string message) {
            Activity.RunOnUiThread(() => {
                progressDialog.Dismiss();
                if (list != null && list.Count > 0) {  // Question list for category downloaded successfully
                    var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    var libFolder = Path.Combine(docsPath, AppConstants.APPDB); //Will be create only at first time
                    // File.Create makes an empty file, and Dispose releases its handle at once so
                    // SQLite can open it.
                    if (!File.Exists(libFolder)) {
                        File.Create(libFolder).Dispose();
                    }
                    try {
                        var connection = new SQLite.SQLiteAsyncConnection(libFolder);
                        // The table is created first and the insert runs in its continuation. The
                        // row count is only written to the console.
                        connection.CreateTableAsync<GameQuestion>().ContinueWith((arg) => {
                            // Saving question in DB for offline usage
                            connection.InsertAllAsync(list);
                            // A table query:
                            connection.ExecuteScalarAsync<int>("select count(*) from GameQuestion").ContinueWith(t => {
                                // You can specify the return type.
                                Console.Write(string.Format("Found '{0}' stock items.", t.Result));
                            });
                        });

                    }
                      catch (SQLite.SQLiteException) {
                    }


                    // if do replay after background scenario. Pickup random question and reload  
                    var rand = new Random();
                    // Only unanswered questions are offered; with none left the play is closed, as
                    // a replay with no local question is.
                    var unanswered = list.FindAll(question => !question.isAnswered);
                    if (unanswered.Count == 0) {
                        Activity.Finish();
                        return;
                    }
                    // Random.Next(n) returns a value from 0 to n-1, so with 4 unanswered questions
                    // the index is 0 to 3.
                    int index = rand.Next(unanswered.Count);
                    selectedQuestion = unanswered[index];
                    LoadGameQuestionFragment(selectedQuestion);
                } else {// list is null or count is 0
                    // An unauthorized response clears the task stack and sends the user to the
                    // login screen.
                    if (statusCode == HttpStatusCode.Unauthorized) {//  unauthorized request. login again
                        Intent intent = new Intent(Activity, typeof(LoginActivity));
                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.ClearTask);
                        StartActivity(intent);
                        Activity.Finish();

                    } else { // something else
                        // Any other failure, including an empty list that came with a success
                        // code, shows the service's message.
                        Android.Widget.Toast.MakeText(Activity, message, Android.Widget.ToastLength.Long).Show();
                    }

                }

            });
        }

        #endregion


        /// <summary>
        /// The response is appended to the queue stored under GameQuestionResponseListKey, so
        /// queued responses persist until an upload succeeds.
        /// </summary>
        public void UploadGameResponses(GameQuestion question) {
            selectedQuestion = question;

            List<GameQuestion> questionResponseList = new List<GameQuestion>();
            var jsonRes = AppContext.userDataHandler.getStringValue(AppConstants.GameQuestionResponseListKey);
            if (!string.IsNullOrEmpty(jsonRes)) {
                // A missing or empty stored value starts a fresh list.
                questionResponseList = JsonConvert.DeserializeObject<List<GameQuestion>>(jsonRes);
            }
            // A null question adds nothing, but the call still uploads whatever is already queued.
            if (question != null) {
                questionResponseList.Add(question);
                AppContext.userDataHandler.saveStringValue(AppConstants.GameQuestionResponseListKey, JsonConvert.SerializeObject(questionResponseList));
            }
            // When offline, the responses stay queued and go out with the next online upload.
            if (CrossConnectivity.Current.IsConnected) {
                // The whole queue is sent, not only the new response, along with the user's
                // current level.
                GameLiveDataService.UploadGameResponse(this, questionResponseList, AppConstants.OS_Android, AppContext.UserGameStats.current_level);
            }
        }

        #region UpdateResultAfterGameResponseUpload implementations

        /// <summary>
        /// The queue is cleared only on an OK status that comes with stats. Any other result leaves
        /// the queue for the next upload.
        /// </summary>
        public void UpdateResultAfterGameResponseUpload(GameStats gameStats, HttpStatusCode statusCode, string message) {
            if (statusCode == HttpStatusCode.OK && gameStats != null) {
                // Save Game remaining question response

                AppContext.userDataHandler.saveStringValue(AppConstants.GameQuestionResponseListKey, string.Empty);
                // Save Updated Stats
                var jsonBody = JsonConvert.SerializeObject(gameStats);
                // The stats are stored as JSON and also mirrored in AppContext.UserGameStats for
                // the running app.
                AppContext.userDataHandler.saveStringValue(AppConstants.UserGameStatsKey, jsonBody);

                AppContext.UserGameStats = gameStats;


            }

        }

        #endregion
    }



}

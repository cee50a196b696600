/*
 * Shows today's rule as a list of card rows and records the answers and the time spent on screen.
 * OnCreateView starts the screen stopwatch and populates from AppContext.todayCardRule, or first
 * loads the rule from the app database behind a spinner. PopulateData expands the rule into timed
 * cards with TimewiseCardsFactory, filters them to the current time unless full-day view is on,
 * and adds one row per card. Answers are written into the rule's cards and stored by
 * SaveTodayRule, and OnDestroy adds the elapsed time in the same way. The video buttons look up a
 * matching video in the local database and open its URL.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Newtonsoft.Json;
using NorlaTia.Droid.Delegates;
using NorlaTia.Models;
using NorlaTia.Utils;

namespace NorlaTia.Droid
{
    /// <summary>
    /// The My Day tab: today's cards that are due by now (all of them in full-day view), each
    /// asking for the answer its type needs; notifiedCard is shown first.
    /// </summary>
    public class MyDayCardsListFragment : BaseFragment, LocalVideoDBResultListener
    {
        View parentView;
        TextView txtView;
        List<string> datesList;
        private AlertDialog selectionDialog;
        private TextView btnFilter;
        ProgressDialog progressDialog;
        private int selectedItemIndex = -1;

        public TimewiseCardModel notifiedCard;
        public List<TimewiseCardModel> cardsList;
        public List<TimewiseCardModel> filteredCardsList;
        public RulesInfo TodayCardRule;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.frag_my_day_card, container, false);
            btnFilter = parentView.FindViewById<TextView>(Resource.Id.txt_done);

            // The stopwatch runs from view creation until OnDestroy, where its time is added to
            // the day's statistics.
            CardScreenStopWatch.StartTimer();
            if (AppContext.todayCardRule != null)
            {
                PopulateData(AppContext.todayCardRule);
            }
            else
            {
                GetTodayCardFromDB(DateTime.Today.ToString(AppConfig.RecordDateFormat));
            }
            return parentView;
        }

        public override void OnDestroy()
        {
            // The time the list was on screen is added to today's statistics, unless the day has
            // been replaced meanwhile.
            if (TodayCardRule != null && TodayCardRule == AppContext.todayCardRule)
            {
                TodayCardRule.userStatistics.TimeSpent += CardScreenStopWatch.GetTime();
                SaveTodayRule();
            }
            CardScreenStopWatch.StopTimer();
            base.OnDestroy();
        }

        private void GetTodayCardFromDB(string date)
        {
            var folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var databasePath = Path.Combine(folderPath, AppConstants.APPDB);

            // Without a database file nothing is shown and no message appears.
            if (File.Exists(databasePath))
            {
                try
                {
                    var connection = new SQLiteAsyncConnection(databasePath, true);

                    progressDialog = ProgressDialog.Show(Activity, "Please wait...", "Loading", false);
                    progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

                    // The continuation of Task.Delay runs on a pool thread, so the query starts
                    // off the UI thread. Its result is handled back on the UI thread, where the
                    // spinner is dismissed whether or not a record was found.
                    Task.Delay(10).ContinueWith(arg => {
                        AppContext.dbManager.GetTodayCard(connection, date, true).ContinueWith((task) => {
                            var record = task.Result;

                            Activity.RunOnUiThread(() =>
                            {
                                progressDialog.Dismiss();
                                if (record != null)
                                {
                                    PopulateData(record);

                                    // Keeping the record in AppContext lets the next OnCreateView
                                    // populate directly without reading the database.
                                    AppContext.todayCardRule = record;
                                }
                                else
                                {
                                    Toast.MakeText(Activity, "No record found for this date.", ToastLength.Long).Show();
                                }
                            });

                        });
                    });
                }
                catch (SQLiteException ex)
                {
                    Toast.MakeText(Activity, "No record found for this date.", ToastLength.Long).Show();
                }
            }
        }

        private void PopulateData(RulesInfo rule)
        {
            if (rule == null)
            {
                Toast.MakeText(Activity, "No card found for the selected data.", ToastLength.Long).Show();
                return;
            }

            var layout = parentView.FindViewById<LinearLayout>(Resource.Id.mainLayout);
            // Clearing the layout first lets PopulateData run again without duplicating rows.
            layout.RemoveAllViews();
            layout.RefreshDrawableState();

            TodayCardRule = rule;
            string startTime = AppContext.GetUserStartDayTime();
            cardsList = TimewiseCardsFactory.GetAllCardsList(rule, startTime);
            // The current time is formatted with the invariant culture as "h:mm tt", such as "2:05
            // PM", and passed to the filter together with the user's start time.
            filteredCardsList = AppContext.isFullDayView ? cardsList : TimewiseCardsFactory.FilterCardsWithTimeLimit(cardsList, DateTime.Now.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture), startTime);

            // The card of a notification is opened at the top of the list.
            var openedCard = notifiedCard == null ? null : cardsList.FirstOrDefault(model => model.cardType == notifiedCard.cardType);
            // The notified card is looked up by type in the full list, so it is shown at the top
            // even when the time filter would leave it out. The loop below skips it, so it appears
            // only once.
            if (openedCard != null)
            {
                AddCardView(layout, openedCard);
            }
            foreach (TimewiseCardModel model in filteredCardsList)
            {
                if (model != openedCard)
                {
                    AddCardView(layout, model);
                }
            }
        }

        void AddCardView(LinearLayout layout, TimewiseCardModel model)
        {
            var row = Activity.LayoutInflater.Inflate(Resource.Layout.row_day_card, null);
            // A row takes the rule's background colour only when CardSolidColorSelector returns
            // one; otherwise it keeps the layout's background.
            string color = CardSolidColorSelector.GetBGColor(TodayCardRule.Color);
            if (!string.IsNullOrEmpty(color))
            {
                row.SetBackgroundColor(Color.ParseColor(color));
            }
            row.FindViewById<TextView>(Resource.Id.tvCardTime).Text = model.dateTime.ToString("h:mm tt");
            SetCardTextWithProperties(row.FindViewById<TextView>(Resource.Id.tvScreen1Text), model.card.Screen1Text);
            SetCardTextWithProperties(row.FindViewById<TextView>(Resource.Id.tvScreen2Text), model.card.Screen2Text);

            TextView tvAnswer = row.FindViewById<TextView>(Resource.Id.tvAnswer);
            // An answer already stored on the card is shown, so reopening the screen shows earlier
            // answers.
            tvAnswer.Text = model.card.Answer;
            // YesNo cards get two buttons, OK cards one, and text-input cards an editable field
            // with a submit button. Any other type has no way to answer.
            if (model.card.CardType == EnumCardType.YesNo)
            {
                ShowAnswerButton(row, Resource.Id.btnYes, model, tvAnswer, "Yes");
                ShowAnswerButton(row, Resource.Id.btnNo, model, tvAnswer, "No");
            }
            else if (model.card.CardType == EnumCardType.OK)
            {
                ShowAnswerButton(row, Resource.Id.btnOk, model, tvAnswer, "OK");
            }
            else if (model.card.CardType == EnumCardType.TextInput)
            {
                EditText edtAnswer = row.FindViewById<EditText>(Resource.Id.edtAnswer);
                Button btnSubmit = row.FindViewById<Button>(Resource.Id.btnSubmitAnswer);
                edtAnswer.Visibility = ViewStates.Visible;
                btnSubmit.Visibility = ViewStates.Visible;
                btnSubmit.Click += delegate
                {
                    // An empty answer is rejected with a field error. After a save the field is
                    // cleared, while the answer label keeps the text.
                    if (string.IsNullOrEmpty(edtAnswer.Text))
                    {
                        edtAnswer.Error = "Please write your answer.";
                        return;
                    }
                    SaveAnswer(model, tvAnswer, edtAnswer.Text);
                    edtAnswer.Text = string.Empty;
                };
            }
            if (model.card.IsVideoPlayerEnabled)
            {
                Button btnVideo = row.FindViewById<Button>(Resource.Id.btnCardVideo);
                btnVideo.Visibility = ViewStates.Visible;
                btnVideo.Click += delegate { GetCardVideo(model); };
            }
            layout.AddView(row);
        }

        void ShowAnswerButton(View row, int buttonId, TimewiseCardModel model, TextView tvAnswer, string answer)
        {
            Button button = row.FindViewById<Button>(buttonId);
            button.Visibility = ViewStates.Visible;
            button.Click += delegate { SaveAnswer(model, tvAnswer, answer); };
        }

        /// <summary>
        /// The card is the rule's own card, so the answer is kept with today's rule and synced with
        /// it once the day is over.
        /// </summary>
        void SaveAnswer(TimewiseCardModel model, TextView tvAnswer, string answer)
        {
            model.card.Answer = answer;
            tvAnswer.Text = answer;
            SaveTodayRule();
        }

        void SaveTodayRule()
        {
            // The whole rule is stored three ways: as the shared AppContext rule, in the
            // activity's old-days list, and as JSON under the today-rule key. Each answer is
            // therefore stored as soon as it is given.
            AppContext.todayCardRule = TodayCardRule;
            ((BaseActivity)Activity).SaveRuleInOldDaysRulesList(TodayCardRule);
            AppContext.userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, JsonConvert.SerializeObject(TodayCardRule));
        }

        void GetCardVideo(TimewiseCardModel model)
        {
            string code = VideoType.Factor.ToString();
            string factor = TodayCardRule.Factor;
            // Cards default to the Factor video for the rule's factor. MorningGlow cards ask for
            // the Glow video and RandomDayEnd cards for the Gratitude video, both without a
            // factor.
            if (model.cardType == TimewiseCardType.MorningGlow)
            {
                code = VideoType.Glow.ToString();
                factor = null;
            }
            else if (model.cardType == TimewiseCardType.RandomDayEnd)
            {
                code = VideoType.Gratitude.ToString();
                factor = null;
            }
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), AppConstants.APPDB);
            var connection = new SQLiteAsyncConnection(path, true);
            AppContext.dbManager.GetVideo(connection, code, factor).ContinueWith(task =>
            {
                // The lookup finishes off the UI thread, so its result is posted back before any
                // toast is shown or activity started.
                Activity.RunOnUiThread(() => ContinueResultWithVideo(task.Result));
            });
        }

        public void ContinueResultWithVideo(VideoInfo video)
        {
            // A missing video, or one without a URL, shows a message. Otherwise the URL is opened
            // with ACTION_VIEW in whichever app handles it.
            if (video == null || string.IsNullOrEmpty(video.URL))
            {
                Toast.MakeText(Activity, "No video found for this card.", ToastLength.Long).Show();
                return;
            }
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(video.URL)));
        }
    }
}

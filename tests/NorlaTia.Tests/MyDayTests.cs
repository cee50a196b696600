/*
 * Drives the Android app on a test device through the My Day and Demo tabs. Each test logs in a
 * new user from TestService, waits for today's rule in AppContext, then taps views by id and reads
 * the screen as indented text lines. AppContext, the saved user data and the app's SQLite file are
 * shared state. Tests change them on the UI thread through OnUi and check the results in three
 * places: on screen, in the JSON saved by UserDataHandler, and in the queue SyncDataStorage keeps.
 * Errors the app logs are collected on the device, and each test ends by requiring none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Newtonsoft.Json;
using NorlaTia.Droid;
using NorlaTia.Models;
using SQLite;
using Xunit;
using AppContext = NorlaTia.Droid.AppContext;

namespace NorlaTia.Tests
{
    /// <summary>
    /// The My Day tab (cards, answers, refresh and sync of finished days, sharing, time spent) and
    /// the Demo tab, driven on the device against the service stand-in.
    /// </summary>
    public class MyDayTests
    {
        /// <summary>
        /// Invariant culture keeps the AM/PM markers and date separators the same on any machine.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// An optional data folder lets a test later boot the device again on the same saved data.
        /// </summary>
        static Device.Device LogIn(string folder = null)
        {
            var device = AccountTests.LogIn(TestService.NewUser(), folder);
            // Waits for today's rule, which every test here reads or changes.
            Assert.True(device.WaitFor(() => AppContext.todayCardRule != null));
            return device;
        }

        /// <summary>Runs the action on the app's UI thread.</summary>
        static void OnUi(Device.Device device, Action action) => device.WaitFor(() => { action(); return true; }, 1);

        /// <summary>
        /// Counts screen lines whose first word is the id. The trailing space keeps a longer id
        /// that starts with the same text from being counted.
        /// </summary>
        static int Count(string screen, string id) => screen.Split('\n').Count(line => line.TrimStart().StartsWith(id + " "));

        /// <summary>
        /// Reads back a value the app saved as JSON under a key in user data.
        /// </summary>
        static T Saved<T>(string key) => JsonConvert.DeserializeObject<T>(new UserDataHandler().getStringValue(key));

        /// <summary>Leaves MainActivity for the settings screen and comes back, so it resumes.</summary>
        static void Resume(Device.Device device)
        {
            device.Do("tap btnEditSettings");
            device.Do("back");
            // Confirms that back returned to MainActivity, which has now been paused and resumed.
            Assert.IsType<MainActivity>(device.TopActivity);
        }

        /// <summary>
        /// The fragment is replaced when the list is rebuilt, so comparing instances shows whether
        /// a rebuild happened.
        /// </summary>
        static MyDayCardsListFragment CardsFragment(Device.Device device) =>
            (MyDayCardsListFragment)((MainActivity)device.TopActivity).SupportFragmentManager.FindFragmentByTag("CardFragment");

        static List<VideoInfo> Videos(Device.Device device)
        {
            // Opens the app's database file directly to see what the app stored there.
            using (var connection = new SQLiteConnection(Path.Combine(device.DataFolder, AppConstants.APPDB)))
                return connection.Table<VideoInfo>().ToList();
        }

        [Fact]
        public void MyDayShowsTheCardsDueByNowRebuiltOnResumeOrAllInFullDayViewAndNeedsAUser()
        {
            var device = LogIn();
            // The day started 65 minutes ago: the cards at the start, +30 and +60 minutes are due.
            var start = DateTime.Now.AddMinutes(-65);
            // This is the same rule object the app holds, so edits made on the UI thread reach the
            // tab.
            RulesInfo rule = AppContext.todayCardRule;
            OnUi(device, () =>
            {
                // Moving both the rule's date and the user's start time to 65 minutes ago makes
                // three cards due now.
                rule.Date = start.ToString(AppConfig.RecordDateFormat, Inv);
                AppContext.user.StartTime = start.ToString("h:mm tt", Inv);
            });
            device.Do("tap btnMyDay");
            string screen = device.Screen();
            Assert.Equal(3, Count(screen, "tvCardTime"));
            // The first card shows the start time and the morning screens, and a later due card
            // shows the lesson text. BigIdea2 is not among the three cards shown.
            Assert.Contains("tvCardTime TextView \"" + start.ToString("h:mm tt", Inv) + "\"", screen);
            Assert.Contains("tvScreen1Text TextView \"" + rule.MorningScreen1 + "\"", screen);
            Assert.Contains("tvScreen2Text TextView \"" + rule.MorningScreen2 + "\"", screen);
            Assert.Contains("tvScreen2Text TextView \"" + rule.LessonScreen2 + "\"", screen);
            Assert.DoesNotContain(rule.BigIdea2, screen);

            // Back in the app with fewer cards shown than are due now: the list is rebuilt.
            var shown = CardsFragment(device);
            // Dropping the third card makes the shown list shorter than the due count.
            OnUi(device, () => shown.filteredCardsList.RemoveAt(2));
            // OnResume is protected, so reflection calls it directly on the UI thread.
            OnUi(device, () => typeof(MainActivity).GetMethod("OnResume", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(device.TopActivity, null));
            // A new fragment instance holding three cards shows the list was rebuilt, not just
            // redrawn.
            Assert.True(device.WaitFor(() => CardsFragment(device) != shown && CardsFragment(device).filteredCardsList.Count == 3));
            Assert.Equal(3, Count(device.Screen(), "tvCardTime"));

            // Full-day view shows all 15 cards whatever the time. Leaving the tab and coming back
            // redraws it, down to the day-end card.
            OnUi(device, () => AppContext.isFullDayView = true);
            device.Do("tap btnProfile");
            device.Do("tap btnMyDay");
            screen = device.Screen();
            Assert.Equal(15, Count(screen, "tvCardTime"));
            Assert.Contains("tvScreen2Text TextView \"" + rule.DayEndScreen2 + "\"", screen);

            // With no user, the tab refuses with a toast, draws no cards and logs no error.
            OnUi(device, () => AppContext.user = null);
            device.Do("tap btnDemo");
            device.Do("tap btnMyDay");
            Assert.Contains("Please create your profile first.", device.Toasts);
            Assert.DoesNotContain("tvCardTime", device.Screen());
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void AnswersAreKeptWithTodaysRuleAndShownAfterARestartAndCardsOpenTheirVideo()
        {
            // A new data folder is kept so the app can be booted again on the same data later.
            string folder = AppStartTests.NewDataFolder();
            var device = LogIn(folder);
            OnUi(device, () =>
            {
                // Full-day view is set both in memory and in saved settings, so the rebooted app
                // reads it too.
                AppContext.isFullDayView = true;
                AppContext.userDataHandler.saveBoolValue(AppConstants.FULL_DAY_VIEW, true);
            });
            device.Do("tap btnMyDay");
            // "#1" picks the second view with that id on screen.
            device.Do("tap btnYes");
            // The first choice card (Insight) is the second text card; an empty answer is refused.
            device.Do("tap btnSubmitAnswer#1");
            // The refusal appears as the edit box's error and leaves the Insight answer unset.
            Assert.Contains("error=\"Please write your answer.\"", device.Screen());
            Assert.True(string.IsNullOrEmpty(AppContext.todayCardRule.InsightInput.Answer));
            device.Do("type edtAnswer#1 Patience");
            device.Do("tap btnSubmitAnswer#1");
            device.Do("tap btnOk");

            RulesInfo today = AppContext.todayCardRule;
            // Answers must reach three places: the rule in memory, the saved today rule, and that
            // date's entry in the saved rules list.
            foreach (var kept in new[] { today, Saved<RulesInfo>(LocalConstants.TodayRuleKey),
                Saved<List<RulesInfo>>(LocalConstants.RulesListKey).Single(r => r.Date == today.Date) })
            {
                Assert.Equal("Yes", kept.RandomYesNo.Answer);
                Assert.Equal("Patience", kept.InsightInput.Answer);
                Assert.Equal("OK", kept.RandomOK.Answer);
                // The text-response card was never answered, so it stays empty.
                Assert.True(string.IsNullOrEmpty(kept.RandomTextResponse.Answer));
            }

            // Booting from the same folder starts the app afresh on the saved data, and the
            // answers must still show.
            device = Device.Device.Boot(folder);
            device.Do("tap btnMyDay");
            string screen = device.Screen();
            Assert.Contains("tvAnswer TextView \"Yes\"", screen);
            Assert.Contains("tvAnswer TextView \"Patience\"", screen);
            Assert.Contains("tvAnswer TextView \"OK\"", screen);

            // The morning card's video is a Glow video from the table the service sent.
            Assert.True(device.WaitFor(() => Videos(device).Count > 0, 20));
            device.Do("tap btnCardVideo");
            Assert.True(device.WaitFor(() => device.OutsideIntents.Count == 1));
            var view = device.OutsideIntents[0];
            Assert.Equal(Intent.ActionView, view.Action);
            // The opened address must be one of the Glow video URLs stored in the table.
            Assert.Contains(view.Data.ToString(), Videos(device).Where(v => v.TypeCode == VideoType.Glow.ToString()).Select(v => v.URL));

            // The lesson card's video is looked up by the day's factor; none for it is a message.
            OnUi(device, () => AppContext.todayCardRule.Factor = "no such factor");
            device.Do("tap btnCardVideo#1");
            Assert.True(device.WaitFor(() => device.Toasts.Contains("No video found for this card.")));
            // No second outside intent was started.
            Assert.Single(device.OutsideIntents);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void AFinishedDayIsQueuedOnResumeAndSyncedWithItsAnswersAndTimeSpent()
        {
            var device = LogIn();
            // Full-day view shows the yes/no card regardless of the current time.
            OnUi(device, () => AppContext.isFullDayView = true);
            device.Do("tap btnMyDay");
            device.Do("tap btnYes");
            // Leaving the tab adds the time it was shown to the day's statistics.
            device.Do("tap btnProfile");
            RulesInfo day = AppContext.todayCardRule;
            // Leaving the tab adds its shown time, and the in-memory and saved rules must hold the
            // same total.
            long timeSpent = day.userStatistics.TimeSpent;
            Assert.True(timeSpent > 0);
            Assert.Equal(timeSpent, Saved<RulesInfo>(LocalConstants.TodayRuleKey).userStatistics.TimeSpent);

            // The day's last card is now more than 11.5 hours past.
            string date = DateTime.Today.AddDays(-2).ToString(AppConfig.RecordDateFormat, Inv);
            OnUi(device, () => day.Date = date);
            // While offline, resuming queues the finished day but cannot send it. The day stays
            // queued with its answer and time spent.
            device.Do("offline");
            Resume(device);
            // Once the day is queued, AppContext no longer holds a current rule.
            Assert.Null(AppContext.todayCardRule);
            var queued = SyncDataStorage.GetSyncableCardsList().Single();
            Assert.Equal(date, queued.Date);
            Assert.Equal("Yes", queued.RandomYesNo.Answer);
            Assert.Equal(timeSpent, queued.userStatistics.TimeSpent);

            // Refused by the service: the day stays queued.
            device.Do("online");
            string token = AppConfig.AuthorizationToken;
            // A token the service rejects makes the sync fail. WaitFor returning false shows the
            // queue never emptied within its wait.
            OnUi(device, () => AppConfig.AuthorizationToken = "expired");
            Resume(device);
            Assert.False(device.WaitFor(() => SyncDataStorage.GetSyncableCardsList().Count == 0, 3));

            // With the original token back, the next resume sends the day and empties the queue.
            OnUi(device, () => AppConfig.AuthorizationToken = token);
            Resume(device);
            Assert.True(device.WaitFor(() => SyncDataStorage.GetSyncableCardsList().Count == 0));

            // The tab then loads today's rule from the database again.
            device.Do("tap btnMyDay");
            // Today's rule comes back from the database with today's date, and all 15 cards show
            // again.
            Assert.True(device.WaitFor(() => AppContext.todayCardRule?.Date == DateTime.Today.ToString(AppConfig.RecordDateFormat, Inv)));
            Assert.Equal(15, Count(device.Screen(), "tvCardTime"));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void DemoTabListsTheRuleOfAChosenDateAndShowsAFieldInADialog()
        {
            var device = LogIn();
            OnUi(device, () => AppContext.isFullDayView = true);
            device.Do("tap btnMyDay");
            device.Do("tap btnYes");
            // Visiting Videos first lets the test see that Demo dims Videos again.
            device.Do("tap btnVideo");
            device.Do("tap btnDemo");
            // Demo lights only itself: My Day keeps its disabled icon and Videos is dimmed again.
            var main = (MainActivity)device.TopActivity;
            // TopDrawable holds the top icon's resource id. An alpha of 0.66 is how the dimmed tab
            // is checked.
            Assert.Equal(Resource.Drawable.myCards_disable, main.FindViewById<Android.Widget.Button>(Resource.Id.btnMyDay).TopDrawable);
            Assert.Equal(0.66F, main.FindViewById<Android.Widget.Button>(Resource.Id.btnVideo).Alpha);

            // Today is in the saved old-days list, with its answer; a field saved empty lists as empty.
            var rules = Saved<List<RulesInfo>>(LocalConstants.RulesListKey);
            // Today's Color is cleared in the saved list, so the Color row must show an empty
            // value.
            rules.Single(r => r.Date == AppContext.todayCardRule.Date).Color = null;
            new UserDataHandler().saveStringValue(LocalConstants.RulesListKey, JsonConvert.SerializeObject(rules));
            device.Do("tap tvSelectDate");
            // The picker takes yyyy-MM-dd, while the list shows the record date format.
            device.Do("date " + DateTime.Today.ToString("yyyy-MM-dd", Inv));
            device.Do("button positive");
            string screen = device.Screen();
            Assert.Contains("value_text TextView \"" + AppContext.todayCardRule.Date + "\"", screen);
            Assert.Contains("key_text TextView \"Yes No Card Answer:\"", screen);
            // Each value line directly follows its key line, so IndexOf + 1 finds the Color value.
            var shown = screen.Split('\n').Select(l => l.Trim()).ToList();
            Assert.Equal("value_text TextView \"\"", shown[shown.IndexOf("key_text TextView \"Color:\"") + 1]);

            // Another day comes from the database.
            device.Do("tap btn_filter");
            // This date is not in the saved list, so its rule comes from the database, and that
            // listing has no yes/no answer row.
            device.Do("date 2027-01-15");
            device.Do("button positive");
            var lines = device.Screen().Split('\n').Select(l => l.Trim()).ToList();
            Assert.Contains("value_text TextView \"01/15/2027\"", lines);
            Assert.DoesNotContain("key_text TextView \"Yes No Card Answer:\"", lines);
            // The Factor value is read from the list to compare with the dialog's message.
            string factor = lines[lines.IndexOf("key_text TextView \"Factor:\"") + 1];
            device.Do("tap text:Factor:");
            screen = device.Screen();
            Assert.Contains("title \"Factor\"", screen);
            // The dialog's title is the key without its colon, and its message is the same quoted
            // text as the list value.
            Assert.Contains("message " + factor.Substring("value_text TextView ".Length), screen);
            device.Do("button positive");
            // The positive button closes the dialog.
            Assert.Null(device.OpenDialog);

            device.Do("tap btn_filter");
            // A date found neither in the saved list nor in the database ends in a toast.
            device.Do("date 2025-01-01");
            device.Do("button positive");
            Assert.True(device.WaitFor(() => device.Toasts.Contains("No record found for this date.")));

            // The Demo's date selector goes with it to the other tabs.
            Assert.DoesNotContain("tvSelectDate", device.Do("tap btnVideo"));
            device.Do("tap btnDemo");
            Assert.DoesNotContain("tvSelectDate", device.Do("tap btnMyBiz"));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void ShareFromMyDaySendsTheScreenAndCountsTheShare()
        {
            var device = LogIn();
            device.Do("tap btnMyDay");
            device.Do("tap btnShare");
            // Sharing launches a chooser around a send intent that carries the share message and a
            // screenshot file.
            Assert.True(device.WaitFor(() => device.OutsideIntents.Count == 1));
            var chooser = device.OutsideIntents[0];
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            var send = (Intent)chooser.Extras[Intent.ExtraIntent];
            Assert.Equal(Host.GetString("share_message"), send.GetStringExtra(Intent.ExtraText));
            var file = ((Android.Net.Uri)send.Extras[Intent.ExtraStream]).LocalFile;
            // The screenshot is written to a fixed path under the device's data folder and must
            // exist there.
            Assert.Equal(Path.Combine(device.DataFolder, "sdcard", "NorlaTia", "TPScreen.png"), file);
            Assert.True(File.Exists(file));
            // The share is counted once in today's statistics, both in memory and in saved data.
            Assert.Equal(1, AppContext.todayCardRule.userStatistics.NoOfShares);
            Assert.Equal(1, Saved<RulesInfo>(LocalConstants.TodayRuleKey).userStatistics.NoOfShares);

            // The Demo tab leaves the button shown, but it shares nothing there.
            device.Do("tap btnDemo");
            device.Do("tap btnShare");
            // On the Demo tab, there is still only the first intent and a single counted share.
            Assert.Single(device.OutsideIntents);
            Assert.Equal(1, AppContext.todayCardRule.userStatistics.NoOfShares);
            Assert.Empty(device.Errors);
        }
    }
}

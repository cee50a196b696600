/*
 * Tests card notifications on the device. Each test logs in, sets a three-hour day starting an
 * hour before the current hour, then reads the device's alarm list, fires alarms by index, opens
 * notifications, reboots or opens the pending list. Card alarms target AlarmReceiver and carry
 * their card as JSON in the "timewiseCard" extra. A daily repeating alarm to
 * ResetNotificationsAlarmRecevier queues the finished day and schedules the new one. AppContext,
 * saved user data and Host.Alarms are shared, and some tests change them directly to set up a
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Droid;
using NorlaTia.Droid.Notifications;
using Xunit;
using AppContext = NorlaTia.Droid.AppContext;

namespace NorlaTia.Tests
{
    /// <summary>
    /// Card notifications: the alarms, the notification, the in-app alert, the daily
    /// reset, reboot and the pending list, driven through the device against the service stand-in.
    /// </summary>
    public class NotificationTests
    {
        /// <summary>The day starts an hour before the current hour, so its cards are mostly still to come; it ends three hours after that, so a card still to come is within it even when the hour turns during the tests.</summary>
        static readonly DateTime Start = DateTime.Today.AddHours(DateTime.Now.Hour).AddHours(-1);

        /// <summary>A new user logged in, today's rule loaded, and the day's times set in Edit Settings.</summary>
        static Device.Device SignedIn()
        {
            // Logging in must both load today's rule and set at least one alarm.
            var device = AccountTests.LogIn(TestService.NewUser());
            Assert.True(device.WaitFor(() => AppContext.todayCardRule != null && device.Alarms.Count > 0));
            // The form sets gender, birth date, and start and end times, with the end three hours
            // after Start. "H:mm" gives the 24-hour time the picker command takes.
            foreach (var command in new[] { "tap btnEditSettings", "tap lytGender", "choose 0", "button positive", "tap lytDOB", "date 1990-05-04",
                "button positive", "tap lytStartTime", "time " + Start.ToString("H:mm"), "button positive", "tap lytEndTime",
                "time " + Start.AddHours(3).ToString("H:mm"), "button positive", "tap btnSave" })
            {
                device.Do(command);
            }
            // Saving is finished once MainActivity is back on top and the user's start time
            // matches Start.
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity && DateTime.Parse(AppContext.user.StartTime).TimeOfDay == Start.TimeOfDay));
            return device;
        }

        /// <summary>
        /// Rebuilds today's cards from the rule and the user's start time, to compare with the
        /// alarms set.
        /// </summary>
        static List<TimewiseCardModel> Cards() => TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule, AppContext.GetUserStartDayTime());

        /// <summary>The card alarms: their index in the device's list, the card and the time set.</summary>
        static List<(int N, TimewiseCardModel Card, DateTime At)> CardAlarms(Device.Device device) => device.Alarms
            .Select((a, n) => (n, a))
            .Where(x => x.a.Operation.Intent.Component == typeof(AlarmReceiver))
            .Select(x => (x.n, JsonConvert.DeserializeObject<TimewiseCardModel>(x.a.Operation.Intent.GetStringExtra("timewiseCard")),
                DateTimeOffset.FromUnixTimeMilliseconds(x.a.TriggerAtMillis).LocalDateTime))
            .OrderBy(x => x.Item3).ToList();

        /// <summary>
        /// 86400000 ms is one day, so this is the repeating alarm. It fires 30 minutes before Start
        /// if that moment is still ahead, and otherwise 30 minutes before tomorrow's start. For
        /// example, with Start at 13:00 and the time now 13:40, it is due at 12:30 tomorrow.
        /// </summary>
        static bool ResetAlarmSet(Device.Device device) => device.Alarms.Any(a => a.IntervalMillis == 86400000L
            && a.Operation.Intent.Component == typeof(ResetNotificationsAlarmRecevier)
            && DateTimeOffset.FromUnixTimeMilliseconds(a.TriggerAtMillis).LocalDateTime == (Start.AddMinutes(-30) > DateTime.Now ? Start : Start.AddDays(1)).AddMinutes(-30));

        /// <summary>Every card still to come has an alarm at its time, and none that has passed.</summary>
        static void AssertCardsScheduled(Device.Device device)
        {
            var alarms = CardAlarms(device);
            // An alarm must be at its card's time and not in the past, allowing one minute for the
            // time between scheduling and this check.
            Assert.All(alarms, a => Assert.True(a.At == a.Card.dateTime && a.At > DateTime.Now.AddMinutes(-1)));
            // Each card more than a minute ahead must have an alarm, matched by its first screen
            // text and time.
            Assert.All(Cards().Where(c => c.dateTime > DateTime.Now.AddMinutes(1)),
                c => Assert.Contains(alarms, a => a.Card.card.Screen1Text == c.card.Screen1Text && a.At == c.dateTime));
            Assert.True(ResetAlarmSet(device));
        }

        /// <summary>
        /// Reads the first screen text of the card shown at the top of My Day.
        /// </summary>
        static string TopCardText(Device.Device device) => ((TextView)device.Find("tvScreen1Text")).Text;

        [Fact]
        public void TodaysCardsStillToComeGetAlarmsAtTheirTimesAndTheDailyResetIsSet()
        {
            var device = SignedIn();

            AssertCardsScheduled(device);
            // AssertCardsScheduled alone would also pass with no card alarms, so at least one is
            // required.
            Assert.NotEmpty(CardAlarms(device));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void NotificationsOffSchedulesNothingAndSavingCancelsTheAlarmsAsLoggingOutDoes()
        {
            var device = SignedIn();
            device.Do("tap btnEditSettings");
            device.Do("uncheck notificationSwitch");
            device.Do("tap btnSave");
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));
            // Saving with notifications off removes every alarm, the daily reset included.
            Assert.Empty(device.Alarms);

            // Today's rule loaded again with notifications off: still nothing.
            AppContext.todayCardRule = null;
            LocalDBManager.GetTodayCardFromDB((MainActivity)device.TopActivity);
            Assert.True(device.WaitFor(() => AppContext.todayCardRule != null));
            Assert.Empty(device.Alarms);

            device.Do("tap btnEditSettings");
            device.Do("check notificationSwitch");
            device.Do("tap btnSave");
            // Turning notifications back on schedules the card alarms and the daily reset again.
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity && CardAlarms(device).Count > 0));
            AssertCardsScheduled(device);

            device.Do("tap btnEditSettings");
            device.Do("tap tvLogout");
            device.Do("button positive");
            Assert.IsType<LoginActivity>(device.TopActivity);
            // Logging out cancels all alarms too.
            Assert.Empty(device.Alarms);
        }

        [Fact]
        public void CardAlarmWithTheAppElsewherePostsANotificationThatOpensTheCardInMyDay()
        {
            var device = SignedIn();
            // With Edit Settings on top, MainActivity is not in front, so fired alarms post
            // notifications.
            device.Do("tap btnEditSettings");
            // After the day's end a card is silent, on a silent channel; within the user's day it sounds.
            var last = CardAlarms(device).Last();
            // The last card alarm falls after the three-hour day ends.
            Assert.True(last.At > Start.AddHours(3));
            device.Do("fire " + last.N);
            var silent = Assert.Single(device.Notifications);
            Assert.Null(silent.Sound);
            // Neither the notification nor its channel has a sound.
            Assert.Null(Android.App.NotificationManager.Channels[silent.ChannelId].Sound);
            var first = CardAlarms(device).First();
            device.Do("fire " + first.N);

            // Each card keeps its own notification.
            Assert.Equal(2, device.Notifications.Count);
            var notification = device.Notifications[1];
            // The notification text is the card's first screen text with its "<p>" tags removed.
            Assert.Equal(first.Card.card.Screen1Text.Replace("<p>", ""), notification.Text);
            Assert.Equal("DailyCards", notification.ChannelId);
            Assert.NotNull(notification.Sound);
            Assert.NotNull(Android.App.NotificationManager.Channels["DailyCards"].Sound);

            // Opening the notification starts at the splash screen, which then shows MainActivity
            // with that card on top.
            device.Do("open-notification 1");
            Assert.IsType<SplashActivity>(device.TopActivity);
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity && TopCardText(device) == first.Card.card.Screen1Text));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void CardAlarmWithMainActivityInFrontPlaysTheSplashAndShowsTheCardInMyDay()
        {
            var device = SignedIn();
            var first = CardAlarms(device).First();
            // With MainActivity in front, no notification is posted and the card is shown
            // directly.
            device.Do("fire " + first.N);

            Assert.Empty(device.Notifications);
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity && TopCardText(device) == first.Card.card.Screen1Text));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void DailyResetQueuesTheFinishedDayAndSchedulesTheNewOne()
        {
            var device = SignedIn();
            string today = AppContext.todayCardRule.Date;
            var finished = JsonConvert.DeserializeObject<RulesInfo>(new UserDataHandler().getStringValue(LocalConstants.TodayRuleKey));
            // The saved today rule is dated yesterday, so the reset finds a finished day to queue.
            finished.Date = DateTime.Today.AddDays(-1).ToString(AppConfig.RecordDateFormat);
            new UserDataHandler().saveStringValue(LocalConstants.TodayRuleKey, JsonConvert.SerializeObject(finished));
            // Card alarms have no repeat interval. Removing them shows whether the reset sets them
            // again.
            lock (Host.Alarms) { Host.Alarms.RemoveAll(a => a.IntervalMillis == 0); }

            // Fires the first repeating alarm, which is the daily reset.
            device.Do("fire " + device.Alarms.FindIndex(a => a.IntervalMillis > 0));

            Assert.True(device.WaitFor(() => CardAlarms(device).Count > 0));
            Assert.Contains(SyncDataStorage.GetSyncableCardsList(), r => r.Date == finished.Date);
            // After the reset, the saved today rule carries today's date again.
            Assert.Equal(today, JsonConvert.DeserializeObject<RulesInfo>(new UserDataHandler().getStringValue(LocalConstants.TodayRuleKey)).Date);
            AssertCardsScheduled(device);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void RebootSetsTheAlarmsAgainFromTheSavedRuleOrForANewDayFromTheDatabase()
        {
            var device = SignedIn();
            string savedRule = new UserDataHandler().getStringValue(LocalConstants.TodayRuleKey);
            var newDay = JsonConvert.DeserializeObject<RulesInfo>(savedRule);
            newDay.Date = DateTime.Today.AddDays(-1).ToString(AppConfig.RecordDateFormat);
            // The saved rule is first today's and then dated yesterday. Both cases must end with
            // today's card alarms set.
            foreach (string rule in new[] { savedRule, JsonConvert.SerializeObject(newDay) })
            {
                new UserDataHandler().saveStringValue(LocalConstants.TodayRuleKey, rule);
                // Emptying the alarm list shows that the reboot alone sets them again.
                lock (Host.Alarms) { Host.Alarms.Clear(); }

                device.Do("reboot");

                Assert.True(device.WaitFor(() => CardAlarms(device).Count > 0));
                AssertCardsScheduled(device);
            }
            // After the second reboot, the rule dated yesterday has been replaced by today's.
            Assert.Equal(DateTime.Today.ToString(AppConfig.RecordDateFormat), JsonConvert.DeserializeObject<RulesInfo>(new UserDataHandler().getStringValue(LocalConstants.TodayRuleKey)).Date);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void PendingListShowsTheCardsStillToComeAndNoneOnceTheyPassedOrWithNotificationsOff()
        {
            var device = SignedIn();
            device.Do("tap btnEditSettings");
            device.Do("tap btnViewNotifications");
            // Pending cards are those at or after the current minute. Formatting and parsing "h:mm
            // tt" drops the seconds, so a card due this minute still counts.
            var pending = Cards().Where(c => c.dateTime >= DateTime.Parse(DateTime.Now.ToString("h:mm tt"))).ToList();
            string screen = device.Screen();
            // Each pending card appears as its time line followed by its text line.
            Assert.All(pending, c => Assert.Contains("\"" + c.dateTime.ToString("h:mm tt") + "\"\n    value_text TextView \"" + c.card.Screen1Text + "\"", screen));
            Assert.DoesNotContain("tvNoAlarms", screen);
            device.Do("back");

            // A rule dated two days back has no cards still to come, so the list shows tvNoAlarms.
            AppContext.todayCardRule.Date = DateTime.Today.AddDays(-2).ToString(AppConfig.RecordDateFormat);
            Assert.Contains("tvNoAlarms", device.Do("tap btnViewNotifications"));
            device.Do("back");
            // The date is restored, so the next check depends only on the notification switch.
            AppContext.todayCardRule.Date = DateTime.Today.ToString(AppConfig.RecordDateFormat);

            // With notifications off, the list is empty even for today's rule.
            device.Do("uncheck notificationSwitch");
            Assert.Contains("tvNoAlarms", device.Do("tap btnViewNotifications"));
            Assert.Empty(device.Errors);
        }
    }
}

/*
 * Re-creates today's card alarms and a daily reset alarm after the device boots. OnReceive first
 * tries the rule saved in preferences and discards it when its date is not today. With a valid
 * rule it expands it into timed cards and schedules them at once; otherwise it loads today's rule
 * from the SQLite file on a background continuation and schedules from that. ScheduleNotifications
 * sets one exact wake-up alarm per future card, each sending the card JSON and its list index to
 * AlarmReceiver. SetDailyResetAlarm runs last in every case and sets a repeating alarm for half an
 * hour before the user's day starts.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using SQLite;

namespace NorlaTia.Droid.Notifications
{
    /// <summary>
    /// The system's low priority makes this run after other boot receivers of the same broadcast.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted }, Priority = IntentFilter.SystemLowPriority)]
    public class DeviceRebootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            UserDataHandler userDataHandler = new UserDataHandler();
            RulesInfo todayCardRule = null;
            string ruleJsonStr = userDataHandler.getStringValue(LocalConstants.TodayRuleKey);
            if (!string.IsNullOrEmpty(ruleJsonStr))
            {
                todayCardRule = JsonConvert.DeserializeObject<RulesInfo>(ruleJsonStr);
                // Dates are compared as strings in RecordDateFormat, so the saved rule's Date must
                // be written in that same format.
                string today = DateTime.Today.ToString(AppConfig.RecordDateFormat);
                if (!today.Equals(todayCardRule.Date))
                {
                    todayCardRule = null;
                    // The stale rule is cleared so that later reads find nothing and go to the
                    // database.
                    userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, "");
                }
            }
            if (todayCardRule != null)
            {
                List<TimewiseCardModel> cardsList = TimewiseCardsFactory.GetAllCardsList(todayCardRule, AppContext.GetUserStartDayTime());
                ScheduleNotifications(context, cardsList);
            }
            else
            {
                // Returns at once; scheduling finishes later on a thread-pool continuation,
                // possibly after SetDailyResetAlarm has run.
                GetTodayCardAndScheduleNotifications(context);
            }

            SetDailyResetAlarm(context);
        }
        private void GetTodayCardAndScheduleNotifications(Context context)
        {
            UserDataHandler userDataHandler = new UserDataHandler();
            DBManager dbManager = new DBManager();
            // Initializing Local storage
            string dbpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbFile = System.IO.Path.Combine(dbpath, AppConstants.APPDB);
            string today = DateTime.Today.ToString(AppConfig.RecordDateFormat);
            // Nothing is scheduled from the database when its file does not exist.
            if (System.IO.File.Exists(dbFile))
            {
                try
                {
                    var connection = new SQLiteAsyncConnection(dbFile, true);
                    // The database lookup runs on a continuation, so OnReceive does not wait for
                    // it. The catch below covers only the synchronous connection setup.
                    Task.Delay(0).ContinueWith(arg =>
                    {

                        dbManager.GetTodayCard(connection, today, true).ContinueWith(task =>
                        {
                            // task.Result rethrows, wrapped in an AggregateException, if the
                            // lookup task failed.
                            RulesInfo savedRule = task.Result;
                            if (savedRule != null)
                            {
                                // The rule is cached in memory and in preferences, and today is
                                // recorded as the date notifications were last scheduled.
                                AppContext.todayCardRule = savedRule;
                                string ruleJsonStr = JsonConvert.SerializeObject(savedRule);
                                userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, ruleJsonStr);
                                userDataHandler.saveStringValue(LocalConstants.PrevScheduledNotificationsDateKey, today);
                                List<TimewiseCardModel> cardsList = TimewiseCardsFactory.GetAllCardsList(savedRule, AppContext.GetUserStartDayTime());
                                ScheduleNotifications(context, cardsList);


                            }

                        });
                    });
                }
                catch (SQLiteException ex)
                {

                }
            }
        }

        public void ScheduleNotifications(Context context,List<TimewiseCardModel> cardsList)
        {
            
            // A null list schedules nothing.
            if (cardsList != null)
            {
                string userStartTime = AppConfig.DefaultDayStartTime;
                string userEndTime = AppConfig.DefaultDayEndTime;
                if (AppContext.user != null)
                {
                    if (!string.IsNullOrEmpty(AppContext.user.StartTime))
                        userStartTime = AppContext.user.StartTime;
                    if (!string.IsNullOrEmpty(AppContext.user.EndTime))
                        userEndTime = AppContext.user.EndTime;
                }
                for (int i = 0; i < cardsList.Count; i++)
                {
                    // Formatting now as "h:mm tt" and parsing it back drops seconds, so a card in
                    // the current minute is not scheduled. The invariant AM/PM keeps the afternoon
                    // where the device's culture has no designators.
                    var localTimeStr = DateTime.Now.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                    TimewiseCardModel timewiseCard = cardsList[i];
                    // A card is scheduled only if it is at or after today's day start and later
                    // than the current minute. For example, with start 8:00 AM and now 9:15:40, a
                    // card at 9:15 is skipped and one at 9:16 is scheduled.
                    if (timewiseCard.dateTime >= DateTime.Parse(userStartTime) &&  timewiseCard.dateTime > DateTime.Parse(localTimeStr)) {
                        Intent myIntent = new Intent(context, typeof(AlarmReceiver));
                        // The list index becomes the notification id, so each card's notification
                        // is posted separately.
                        myIntent.PutExtra("notificationId", i);
                        string timewiseCardStr = JsonConvert.SerializeObject(timewiseCard);
                        myIntent.PutExtra("timewiseCard", timewiseCardStr);
                        // The card's text as action and its index as request code keep the
                        // PendingIntents apart, also for cards with the same text.
                        myIntent.SetAction(timewiseCard.card.Screen1Text);

                        PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, i, myIntent, PendingIntentFlags.UpdateCurrent);
                        AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                        // When the card's time is in daylight saving time, an hour is taken off
                        // before conversion. The card was already serialized above, so the extra
                        // keeps its original time.
                        if ((timewiseCard.dateTime).IsDaylightSavingTime())
                        {
                            timewiseCard.dateTime = timewiseCard.dateTime.AddHours(-1);
                        }
                        // ToLocalTime treats the unspecified epoch as UTC and converts it to local
                        // time. Subtracting it from the local card time gives the epoch
                        // milliseconds AlarmManager expects.
                        long alarmStartTime = (long)(timewiseCard.dateTime - new DateTime(1970, 1, 1).ToLocalTime()).TotalMilliseconds;
                        // Cancelling a matching intent first means that rescheduling the same
                        // index replaces its alarm instead of adding one.
                        alarmManager.Cancel(pendingIntent);
                        // RtcWakeup wakes the device at that wall-clock time even when it is
                        // asleep.
                        alarmManager.SetExact(AlarmType.RtcWakeup, alarmStartTime, pendingIntent);


                    }
                }
            }
        }
        public void SetDailyResetAlarm(Context context)
        {
            Intent myIntent = new Intent(context, typeof(ResetNotificationsAlarmRecevier));
            myIntent.PutExtra("notificationId", 1201);
            myIntent.PutExtra("cardsList", "cardListStr");
            myIntent.SetAction("Cards List");
            // The fixed request code 0 and the "Cards List" action identify this alarm, so each
            // boot replaces the previous one. Its extras are constant values.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, myIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pendingIntent);
            DateTime userStartTime = DateTime.Parse(AppContext.GetUserStartDayTime());
            // Half an hour before day start; if that moment has already passed, it moves to the
            // next day. For example, with start 7:00 AM and now 9:00 AM, the first trigger is 6:30
            // AM tomorrow.
            userStartTime = userStartTime.AddHours(-0.5);
            if (DateTime.Now > userStartTime)
                userStartTime = userStartTime.AddDays(1);
            if ((userStartTime).IsDaylightSavingTime())
            {
                userStartTime = userStartTime.AddHours(-1);
            }
            long alarmStartTime = (long)(userStartTime- new DateTime(1970, 1, 1).ToLocalTime()).TotalMilliseconds;
            alarmManager.Cancel(pendingIntent);
            // Repeats every IntervalDay after the first trigger; delivery of repeating alarms may
            // be inexact on newer Android versions.
            alarmManager.SetRepeating(AlarmType.RtcWakeup, alarmStartTime, AlarmManager.IntervalDay, pendingIntent);
        }
    }
}

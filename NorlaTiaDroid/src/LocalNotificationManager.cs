using System.Collections.Generic;
using Android.App;
using Android.Content;
using NorlaTia.Droid.Notifications;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Sets and cancels the card alarms and the daily reset alarm. The scheduling is
    /// DeviceRebootReceiver's; cancelling builds the same PendingIntents (target, action, request
    /// code: the card's index in the list, 0 for the reset) so the alarm manager matches them.
    /// </summary>
    public class LocalNotificationManager
    {
        Context context;
        DeviceRebootReceiver scheduler = new DeviceRebootReceiver();

        public LocalNotificationManager(Context context)
        {
            this.context = context;
        }

        public void ScheduleNotifications(List<TimewiseCardModel> list)
        {
            if (AppContext.isNotification)
                scheduler.ScheduleNotifications(context, list);
        }

        public void SetDailyResetAlarm(List<TimewiseCardModel> list)
        {
            if (AppContext.isNotification)
                scheduler.SetDailyResetAlarm(context);
        }

        public void CancelAllNotifications(List<TimewiseCardModel> list)
        {
            if (list == null)
                return;

            foreach (TimewiseCardModel timewiseCard in list)
            {
                Intent intent = new Intent(context, typeof(AlarmReceiver));
                intent.SetAction(timewiseCard.card.Screen1Text);
                Cancel(intent, list.IndexOf(timewiseCard));
            }
        }

        public void RemoveDailyResetAlarm()
        {
            Intent intent = new Intent(context, typeof(ResetNotificationsAlarmRecevier));
            intent.SetAction("Cards List");
            Cancel(intent);
        }

        void Cancel(Intent intent, int requestCode = 0)
        {
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, requestCode, intent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pendingIntent);
        }
    }
}

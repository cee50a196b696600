/*
 * Handles a scheduled card alarm. OnReceive reads the card JSON and a notification id from the
 * intent extras. When the app's main activity is on top and flagged as in front, the card goes to
 * it as an in-app broadcast; otherwise a system notification is posted. Whether that notification
 * has sound depends on IsNotificationSoundEnabled, which compares the card's time with the end of
 * the user's day. SendNotification uses that test to pick both the channel id and the builder's
 * sound, after CreateNotificationChannel has made the matching channel. If reading the task state
 * fails on Lollipop or later, the code falls back to a notification.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Text;
using Android.Support.V4.App;
using Android.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SQLite;

namespace NorlaTia.Droid.Notifications
{
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // A missing "notificationId" extra falls back to 0; each card's notification is posted
            // under its own id.
            int notificationId = intent.GetIntExtra("notificationId", 0);
            // The raw JSON string is kept so that SendNotification can forward it unchanged as the
            // activity's extra.
            string timewiseCard = intent.GetStringExtra("timewiseCard");
            NotifyApplication(context, timewiseCard, notificationId);
        }
        private void NotifyApplication(Context context, string timewiseCardStr,int notificationId)
        {
            // Deserialized here only for the in-app path, because SendNotification parses the
            // string again on its own.
            TimewiseCardModel timewiseCard = JsonConvert.DeserializeObject<TimewiseCardModel>(timewiseCardStr);
            // The system-wide running task list is read only below Lollipop; later versions read
            // this app's own task list instead.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                ActivityManager am = (ActivityManager)context.GetSystemService(Context.ActivityService);
                IList<ActivityManager.RunningTaskInfo> taskInfo = am.GetRunningTasks(int.MaxValue);
                // All four tests must hold: the top package is this app, the top activity's class
                // name contains "MainActivity", and the static in-front flag is set. Otherwise a
                // notification is posted.
                if (taskInfo.Count > 0 && taskInfo[0].TopActivity.PackageName.Equals(context.PackageName) && taskInfo[0].TopActivity.ClassName.Contains("MainActivity") && MainActivity.isInfront)
                {
                    // The in-app path posts no notification, and notificationId goes unused here.
                    updateMyActivity(context, timewiseCard);
                    return;          
                }
                else {
                    SendNotification(context, timewiseCardStr, notificationId);
                    return;
                }
            }
            else
            {
                try
                {
                    ActivityManager am = (ActivityManager)context.GetSystemService(Context.ActivityService);
                    // Indexing an empty task list throws, for example when the alarm fires with no
                    // app task alive. The catch below turns that into a notification.
                    IList<ActivityManager.AppTask> appTasks = am.AppTasks;
                    if (appTasks[0].TaskInfo.TopActivity != null && appTasks[0].TaskInfo.TopActivity.PackageName.Equals(context.PackageName) && appTasks[0].TaskInfo.TopActivity.ClassName.Contains("MainActivity") && MainActivity.isInfront)
                    {
                        updateMyActivity(context, timewiseCard);
                        return;
                    }
                    else {
                        SendNotification(context, timewiseCardStr, notificationId);
                        return;
                    }
                }
                catch (Exception ex) {
                    // Any failure reading the task state still posts the notification, so the card
                    // is shown anyway.
                    SendNotification(context, timewiseCardStr, notificationId);
                    return;
                }
                
            }
        }

        /// <summary>
        /// Broadcasts with action "LocalPush", carrying the card re-serialized to JSON under
        /// "card", the same extra name the notification's activity intent uses.
        /// </summary>
        private static void updateMyActivity(Context context, TimewiseCardModel card)
        {
            Intent updateUIActivity = new Intent("LocalPush");
            string strMessage = JsonConvert.SerializeObject(card);
            updateUIActivity.PutExtra("card", strMessage);
            context.SendBroadcast(updateUIActivity);
        }
        /// <summary>
        /// Does nothing for a null or empty card string. Tapping opens MainActivity with the raw
        /// card JSON. The notificationId is also the PendingIntent request code, so UpdateCurrent
        /// refreshes the extras of a matching earlier intent. A later notification with the same id
        /// replaces the shown one.
        /// </summary>
        public void SendNotification(Context context, string timewiseCardStr,int notificationId)
        {
            if (!string.IsNullOrEmpty(timewiseCardStr))
            {
                TimewiseCardModel timewiseCard = JsonConvert.DeserializeObject<TimewiseCardModel>(timewiseCardStr);
                //Instantiate an Activity
                Intent resultIntent = new Intent(context, typeof(MainActivity));
                // pass timewisecard model along with result Activity
                resultIntent.PutExtra("card", timewiseCardStr);

                //Create a content intent that will raise an Activity
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, notificationId, resultIntent, PendingIntentFlags.UpdateCurrent);

                //Create a notification manager and with notifications
                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
                //Set notification params
                NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle();
                // The card's markup is rendered to its plain text.
                string NotificationText = Html.FromHtml(timewiseCard.card.Screen1Text).ToString();
                bigTextStyle.BigText(NotificationText);
                // The channel must exist before the builder posts to it on API 26+; a card with no
                // sound goes to the silent channel.
                CreateNotificationChannel(context, timewiseCard);
                // Uses the same test as CreateNotificationChannel, so the builder targets the
                // channel that was just made.
                string channelId = IsNotificationSoundEnabled(timewiseCard) ? LocalConstants.NotificationChannelId : LocalConstants.SilentNotificationChannelId;
                //Build the notification
                NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(context, channelId)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Resource.Drawable.norlatia)
                    .SetContentTitle("NorlaTia")
                    .SetContentText(NotificationText)
                    .SetStyle(bigTextStyle)
                    .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                    .SetAutoCancel(true);
                // On API 26+ the channel's sound setting governs; the builder's sound only takes
                // effect on older versions.
                notificationBuilder = GetBuilderWithSound(notificationBuilder, timewiseCard);
                var notification = notificationBuilder.Build();
                //Raise notification
                notificationManager.Notify(notificationId, notification);
            }
        }
        NotificationCompat.Builder GetBuilderWithSound(NotificationCompat.Builder builder,TimewiseCardModel timewiseCard)
        {
            if (IsNotificationSoundEnabled(timewiseCard))
            {
                // URI of the packaged raw notification sound, the same resource the sound channel
                // is given.
                Android.Net.Uri soundUri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + Resource.Raw.notification);
                builder.SetSound(soundUri);
            }
            else
            {
                // A null sound makes the notification silent on versions that use the builder's
                // sound.
                builder.SetSound(null);
            }
            return builder;
        }
        /// <summary>
        /// Falls back to the default day times when no user or no times are saved. Parse gives
        /// today's date with that time.
        /// </summary>
        public bool IsNotificationSoundEnabled(TimewiseCardModel timewiseCard){
            string userStartTime = AppConfig.DefaultDayStartTime;
            string userEndTime = AppConfig.DefaultDayEndTime;
            if (AppContext.user!=null)
            {
                if(!string.IsNullOrEmpty(AppContext.user.StartTime))
                    userStartTime = AppContext.user.StartTime;
                if (!string.IsNullOrEmpty(AppContext.user.EndTime))
                    userEndTime = AppContext.user.EndTime;
            }
            // DateTime.Parse of a bare time gives today's date with that time, so both bounds fall
            // on today before the adjustment below.
            DateTime startTime = DateTime.Parse(userStartTime);
            DateTime endTime = DateTime.Parse(userEndTime);
            // A day that crosses midnight, for example start 8:00 PM and end 2:00 AM, moves the
            // end to 2:00 AM tomorrow. A card at 11:00 PM today then lies before it. Equal start
            // and end times give a 24-hour day.
            if (startTime >= endTime)
                endTime = endTime.AddDays(1);
            // Only the end bound is tested, and the start is not compared. For example, with the
            // end at 10:00 PM, a card at 9:59 PM gets sound and a card at 10:30 PM is silent.
            if (timewiseCard.dateTime<= endTime)
                return true;
            return false;

        }
        /// <summary>
        /// Only acts on API 26+; the card's channel, with sound or silent, is made on every
        /// notification, and the platform keeps the first one made under each id.
        /// </summary>
        public void CreateNotificationChannel(Context context,TimewiseCardModel timewiseCard)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string name = context.GetString(Resource.String.channel_name);
                string description = context.GetString(Resource.String.channel_description);
                NotificationImportance importance = NotificationImportance.High;

                // The channel's sound is played with alarm usage and sonification content
                // attributes.
                AudioAttributes audioAttributes = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Sonification)
                    .SetUsage(AudioUsageKind.Alarm)
                    .Build();



                // Once a channel exists, recreating it with the same id keeps the user's existing
                // sound and importance settings, so the silent cards have a channel of their own.
                bool isSoundEnabled = IsNotificationSoundEnabled(timewiseCard);
                NotificationChannel channel = new NotificationChannel(isSoundEnabled ? LocalConstants.NotificationChannelId : LocalConstants.SilentNotificationChannelId, name, importance);
                Android.Net.Uri soundUri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + Resource.Raw.notification);
                if (isSoundEnabled)
                {
                    channel.SetSound(soundUri, audioAttributes);

                }
                else
                {
                    channel.SetSound(null, null);
                }
                channel.Description = description;

                NotificationManager notificationManagerCompat = context.GetSystemService(Context.NotificationService) as NotificationManager;
                notificationManagerCompat.CreateNotificationChannel(channel);

            }
        }
    }
}

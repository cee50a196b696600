using System;
using Android.App;
using Android.Content;
using Newtonsoft.Json;

namespace NorlaTia.Droid.Notifications
{
    /// <summary>
    /// Fired by the daily reset alarm half an hour before the day starts: the finished day is
    /// queued for sync and cleared, then the new day's rule is loaded and scheduled as after a
    /// reboot.
    /// </summary>
    [BroadcastReceiver]
    public class ResetNotificationsAlarmRecevier : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            UserDataHandler userDataHandler = new UserDataHandler();
            string ruleJsonStr = userDataHandler.getStringValue(LocalConstants.TodayRuleKey);
            if (!string.IsNullOrEmpty(ruleJsonStr) && !ruleJsonStr.Equals("null"))
            {
                RulesInfo finishedRule = JsonConvert.DeserializeObject<RulesInfo>(ruleJsonStr);
                if (!DateTime.Today.ToString(AppConfig.RecordDateFormat).Equals(finishedRule.Date))
                {
                    SyncDataStorage.SaveSyncableRecordInList(finishedRule);
                    AppContext.todayCardRule = null;
                }
            }
            new DeviceRebootReceiver().OnReceive(context, intent);
        }
    }
}

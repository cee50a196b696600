using System;
using System.IO;
using Newtonsoft.Json;
using SQLite;

namespace NorlaTia.Droid
{
    public class LocalDBManager
    {
        /// <summary>
        /// Loads today's rule from the app database, keeps it in AppContext and saved user data,
        /// and hands it to the listener; nothing happens when the database or today's row is missing.
        /// </summary>
        public static void GetTodayCardFromDB(LocalDBResultListener listener)
        {
            var today = DateTime.Today.ToString(AppConfig.RecordDateFormat);
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), AppConstants.APPDB);
            if (!File.Exists(path))
                return;

            var connection = new SQLiteAsyncConnection(path, true);
            AppContext.dbManager.GetTodayCard(connection, today, true).ContinueWith(task =>
            {
                var rule = task.Result;
                if (rule == null)
                    return;

                AppContext.todayCardRule = rule;
                AppContext.userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, JsonConvert.SerializeObject(rule));
                AppContext.userDataHandler.saveStringValue(LocalConstants.PrevScheduledNotificationsDateKey, today);
                if (listener != null)
                    listener.ContinueResultWithTodayRule(rule);
            });
        }
    }
}

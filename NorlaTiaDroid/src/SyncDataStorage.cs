using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Finished days waiting to be synced, kept as one JSON list under
    /// AppConstants.SyncableCardsListKey, one rule a date.
    /// </summary>
    public class SyncDataStorage
    {
        public static void SaveSyncableRecordInList(RulesInfo rule)
        {
            if (rule == null)
                return;

            List<RulesInfo> rulesList = GetSyncableCardsList();
            // A day queued again replaces its earlier entry.
            rulesList.RemoveAll(savedRule => savedRule.Date == rule.Date);
            rulesList.Add(rule);
            AppContext.userDataHandler.saveStringValue(AppConstants.SyncableCardsListKey, JsonConvert.SerializeObject(rulesList));
        }

        public static List<RulesInfo> GetSyncableCardsList()
        {
            string strRules = AppContext.userDataHandler.getStringValue(AppConstants.SyncableCardsListKey);
            if (string.IsNullOrEmpty(strRules))
                return new List<RulesInfo>();
            return JsonConvert.DeserializeObject<List<RulesInfo>>(strRules);
        }

        public static void ResetSyncableCardsList()
        {
            AppContext.userDataHandler.saveStringValue(AppConstants.SyncableCardsListKey, string.Empty);
        }
    }
}

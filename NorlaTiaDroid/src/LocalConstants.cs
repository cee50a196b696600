using System;

namespace NorlaTia.Droid
{
    public class LocalConstants
    {
        /// <summary>
        /// Channel id for notifications; changing it makes the platform treat it as a new channel.
        /// </summary>
        public static string NotificationChannelId = "DailyCards";
        /// <summary>
        /// Channel id for the cards that sound nothing, since a channel keeps the sound it was made with.
        /// </summary>
        public static string SilentNotificationChannelId = "DailyCardsSilent";

        /// <summary>
        /// These strings are the preference keys; renaming one orphans the values already saved
        /// under the old name.
        /// </summary>
        public static string UserKey = "UserObject";
        public static string UserStatisticsKey = "UserStatisticsObject";
        public static string CatgKey = "CategoryObject";
        public static string BackgroundKey = "BackgroundObject";


        /// <summary>
        /// File path of the user's own camera or gallery photo for the Personal category.
        /// </summary>
        public static String PersonalCatgImgPathKey = "PersonalImagePath";
        public static String PrevScheduledNotificationsDateKey = "PrevScheduledNotfDate";

        public static String TodayRuleKey = "TodayRule";
        public static String RulesListKey = "PrevRulesList";
    }
}

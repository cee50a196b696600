/*
 * When notifications are on and a rule for today is loaded, the page builds every card of that
 * rule from the user's start-of-day time and keeps those the factory places after the current
 * clock time. Each kept card gets one inflated row showing its time and its Screen1Text rendered
 * as HTML. A message is shown when no row was added.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Lists today's cards whose notification is still to come, with their time and first text.
    /// </summary>
    [Activity(Icon = "@mipmap/icon", Label = "PendingAlarmsList", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PendingAlarmsList : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_pending_alarms);
            SetupStatusBar();

            // Nothing is scheduled while notifications are switched off.
            List<TimewiseCardModel> pendingCards = new List<TimewiseCardModel>();
            if (AppContext.todayCardRule != null && AppContext.isNotification)
            {
                List<TimewiseCardModel> cardsList = TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule, AppContext.GetUserStartDayTime());
                // Only the clock time is passed, formatted as "h:mm tt" in the invariant culture,
                // so 3:05 in the afternoon becomes "3:05 PM" with no date.
                pendingCards = TimewiseCardsFactory.FilterCardsAfterTime(cardsList, DateTime.Now.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture));
            }

            LinearLayout lytAlarms = FindViewById<LinearLayout>(Resource.Id.lytAlarms);
            foreach (TimewiseCardModel model in pendingCards)
            {
                var row = LayoutInflater.Inflate(Resource.Layout.dateItem, null);
                row.FindViewById<TextView>(Resource.Id.key_text).Text = model.dateTime.ToString("h:mm tt");
                row.FindViewById<TextView>(Resource.Id.value_text).SetText(Html.FromHtml(model.card.Screen1Text), TextView.BufferType.Spannable);
                lytAlarms.AddView(row);
            }
            // This message also appears when notifications are off or no rule is loaded, because
            // the list then stays empty.
            if (pendingCards.Count == 0)
            {
                FindViewById<TextView>(Resource.Id.tvNoAlarms).Visibility = ViewStates.Visible;
            }
        }
    }
}

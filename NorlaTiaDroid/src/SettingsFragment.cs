/*
 * Shows the saved user's profile as text, filled into the inflated layout from AppContext.user.
 * PopulateUserData can be called again later to refresh the views. It does nothing before
 * OnCreateView has stored the layout, or while there is no user.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace NorlaTia.Droid
{
    /// <summary>
    /// The Profile tab: the saved user's settings, read-only; they are changed in EditSettings.
    /// </summary>
    public class SettingsFragment : Android.Support.V4.App.Fragment
    {
        View parentView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.fragment_settings, container, false);
            PopulateUserData();
            return parentView;
        }

        public void PopulateUserData()
        {
            if (parentView == null || AppContext.user == null)
                return;

            User user = AppContext.user;
            SetText(Resource.Id.tvProfileName, user.FirstName + " " + user.LastName);
            SetText(Resource.Id.tvProfileEmail, user.Email);
            SetText(Resource.Id.tvProfileGender, user.Gender);
            SetText(Resource.Id.tvProfileDOB, user.DOB);
            SetText(Resource.Id.tvProfileStartTime, user.StartTime);
            SetText(Resource.Id.tvProfileEndTime, user.EndTime);
            SetText(Resource.Id.tvProfileScreenEffect, user.ScreenEffect);
            // The background label is the category name cut at its first dot, so "Forest.jpg"
            // shows "Forest". It is empty when no category is selected.
            SetText(Resource.Id.tvProfileBackground, AppContext.selectedBgCategory == null ? "" : AppContext.selectedBgCategory.CName.Split('.')[0]);
        }

        void SetText(int viewId, string text)
        {
            parentView.FindViewById<TextView>(viewId).Text = text;
        }
    }
}

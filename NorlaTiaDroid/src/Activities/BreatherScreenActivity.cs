/*
 * Shows one breather phrase full screen and closes itself once the session's configured seconds
 * have passed. OnCreate fills the text from GetBreatherPhrase, which reads the breather settings
 * kept in AppContext and, as a last resort, the phrase list saved as JSON in user data.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Models;

namespace NorlaTia.Droid.Activities
{
    /// <summary>
    /// Shows the breather phrase for the session's seconds, then closes.
    /// </summary>
    [Activity(Icon = "@mipmap/icon", Label = "BreatherScreenActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BreatherScreenActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_breather);
            SetupStatusBar();

            FindViewById<TextView>(Resource.Id.tvBreatherPhrase).Text = GetBreatherPhrase();
            // TimePerSession is in seconds, so 30 gives a 30000 ms delay. The continuation runs on
            // a pool thread, which is why Finish is posted back to the UI thread.
            Task.Delay(AppContext.BreatherSettings.TimePerSession * 1000).ContinueWith(t => RunOnUiThread(Finish));
        }

        /// <summary>
        /// The personal phrase when chosen, else the selected one, else one of the downloaded
        /// phrases.
        /// </summary>
        string GetBreatherPhrase()
        {
            BreatherSettingsInfo settings = AppContext.BreatherSettings;
            if (settings.IsPersonalPhrase && !string.IsNullOrEmpty(settings.PersonalPhrase))
                return settings.PersonalPhrase;
            if (!string.IsNullOrEmpty(settings.SelectedPhrase))
                return settings.SelectedPhrase;

            string phrases = AppContext.userDataHandler.getStringValue(AppConstants.BreatherPhraseListKey);
            // A missing or empty stored list becomes an empty array, so an empty string is
            // returned instead of indexing into it. With three phrases, Next(3) picks index 0, 1
            // or 2.
            string[] phraseList = string.IsNullOrEmpty(phrases) ? new string[0] : JsonConvert.DeserializeObject<string[]>(phrases);
            return phraseList.Length > 0 ? phraseList[new Random().Next(phraseList.Length)] : string.Empty;
        }
    }
}

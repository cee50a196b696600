/*
 * Tests the Help tab, the breather phrases downloaded at start, and MainActivity's breather timer
 * on a signed-in device. Timer reads MainActivity's private timer field, which is null when the
 * breather is stopped. TickNow turns the timer into a single tick a moment away instead of
 * minutes. Broadcast sends the start or stop broadcast and then runs the device's screen command,
 * after which the tests read the timer field. The phrase tests compare the saved list with a fresh
 * download, and check that a failed download leaves the saved list in place.
 */
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Droid;
using NorlaTia.Droid.Activities;
using NorlaTia.Models;
using NorlaTia.Network;
using Xunit;
using AppContext = NorlaTia.Droid.AppContext;

namespace NorlaTia.Tests
{
    /// <summary>
    /// The Help tab, the breather phrases downloaded at start, and the breather timer and screen.
    /// </summary>
    public class HelpBreatherTests
    {
        /// <summary>
        /// When the key is missing, "null" is parsed instead, so the method returns null rather
        /// than throwing.
        /// </summary>
        static string[] SavedPhrases() => JsonConvert.DeserializeObject<string[]>(new UserDataHandler().getStringValue(AppConstants.BreatherPhraseListKey) ?? "null");

        /// <summary>
        /// MainActivity's breather timer; the test makes it tick now rather than in minutes.
        /// </summary>
        static System.Timers.Timer Timer(Device.Device device) =>
            (System.Timers.Timer)typeof(MainActivity).GetField("breatherCountdownTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device.TopActivity);

        static void TickNow(System.Timers.Timer timer)
        {
            // AutoReset false gives one tick only. Setting Interval on an enabled
            // System.Timers.Timer restarts its count, so the tick comes 50 ms from now.
            timer.AutoReset = false;
            timer.Interval = 50;
        }

        static void Broadcast(Device.Device device, bool isStarted)
        {
            // An implicit intent with the IsStarted extra. True starts the timer from the saved
            // settings, and false stops it.
            Application.Context.SendBroadcast(new Intent("BreatherBroadcast").PutExtra("IsStarted", isStarted));
            device.Do("screen");
        }

        [Fact]
        public void HelpTabShowsEachHeadingFollowedByItsTextRenderedFromHtml()
        {
            var device = VideoTests.BootSignedIn();
            var help = new HelpTextManager();

            device.Do("tap btnHelp");

            VideoTests.Shows(device, "tvHelpHeading", help.GetHeadingsList());
            var texts = VideoTests.Texts(device, "tvHelpText");
            // Each description is HTML. The shown text must equal Html.FromHtml's plain-text form,
            // so no tags or entities remain, as checked next.
            Assert.Equal(help.GetHelpDescriptionList().Select(html => Html.FromHtml(html).ToString()), texts);
            Assert.DoesNotContain(texts, t => t.Contains("<") || t.Contains("&"));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void StartSavesTheDownloadedPhrasesWithRandomThoughtsFirst()
        {
            var device = VideoTests.BootSignedIn();
            // The list is downloaded again here to compare with what the app saved at start.
            var phrases = Reply.To(BreatherPhrasesDownloaderService.DownloadPhraseList).As<string[]>();

            Assert.True(device.WaitFor(() => phrases.SequenceEqual(SavedPhrases())));
            // Random_Thoughts is always the first saved entry.
            Assert.Equal(AppConstants.Random_Thoughts, SavedPhrases()[0]);
            // No downloaded phrase contains two newlines in a row.
            Assert.DoesNotContain(phrases, p => p.Contains(System.Environment.NewLine + System.Environment.NewLine));
        }

        [Fact]
        public void FailedPhraseDownloadKeepsTheSavedList()
        {
            var device = VideoTests.BootSignedIn();
            // Waits for the start-up save first, so it cannot overwrite the list the test writes
            // next.
            Assert.True(device.WaitFor(() => SavedPhrases() != null));
            var saved = new[] { AppConstants.Random_Thoughts, "Kept" };
            new UserDataHandler().saveStringValue(AppConstants.BreatherPhraseListKey, JsonConvert.SerializeObject(saved));

            string url = AppConfig.MeditationFileUrl;
            // FreePort gives a port where nothing listens, so the download fails and returns its
            // error message.
            AppConfig.MeditationFileUrl = "http://127.0.0.1:" + TestService.FreePort() + "/Meditations.txt";
            try
            {
                var failed = Reply.To(BreatherPhrasesDownloaderService.DownloadPhraseList);
                ((MainActivity)device.TopActivity).UpdateResultOnPhrasesDownload(failed.As<string[]>(), failed.Message);
            }
            finally
            {
                // The URL is static, so it is restored even when the call throws.
                AppConfig.MeditationFileUrl = url;
            }
            // A failed download leaves the saved list as it was.
            Assert.Equal(saved, SavedPhrases());
        }

        [Fact]
        public void StartedBreatherOpensTheBreatherScreenWhichClosesAfterTheSession()
        {
            var settings = new BreatherSettingsInfo(4, 2, "Breathe in, breathe out", true);
            // The settings are saved before boot, so MainActivity starts its timer from them.
            var device = VideoTests.BootSignedIn(prefs => prefs.saveStringValue(AppConstants.BreatherSettingsKey, JsonConvert.SerializeObject(settings)));
            var timer = Timer(device);

            // 60 / 4 = every 15 minutes.
            Assert.Equal(15 * 60 * 1000, timer.Interval);
            TickNow(timer);

            // The breather screen shows the phrase from the settings and then closes by itself.
            Assert.True(device.WaitFor(() => device.TopActivity is BreatherScreenActivity));
            Assert.Equal(settings.SelectedPhrase, ((TextView)device.Find("tvBreatherPhrase")).Text);
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));

            // The settings and background screens' receivers, made by the system, open it too.
            foreach (var receiver in new[] { typeof(EditSettings.BreatherBraodcastReceiver), typeof(BackgroundActivity.BreatherBraodcastReceiver) })
            {
                // An explicit intent addressed to each receiver class reaches it without the app
                // registering it.
                Application.Context.SendBroadcast(new Intent(Application.Context, receiver));
                Assert.True(device.WaitFor(() => device.TopActivity is BreatherScreenActivity));
                Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));
            }
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void BreatherTimerFollowsTheSettingsAndTheBreatherBroadcast()
        {
            // Default settings are not started: no timer.
            var device = VideoTests.BootSignedIn();
            // With no started settings, the field stays null.
            Assert.Null(Timer(device));

            // Six per hour gives 60 / 6 = 10 minutes. IsDisabled is set so the tick below opens
            // nothing.
            AppContext.BreatherSettings = new BreatherSettingsInfo(6, 2, "", true) { IsDisabled = true };
            new UserDataHandler().saveStringValue(AppConstants.BreatherSettingsKey, JsonConvert.SerializeObject(AppContext.BreatherSettings));
            Broadcast(device, true);
            var timer = Timer(device);
            Assert.Equal(10 * 60 * 1000, timer.Interval);

            // Disabled: the tick opens nothing.
            TickNow(timer);
            // The wait is limited to 2 and is expected to time out.
            Assert.False(device.WaitFor(() => device.TopActivity is BreatherScreenActivity, 2));

            // Started again, then stopped.
            Broadcast(device, true);
            // Each start builds a new timer instead of reusing the old one.
            Assert.NotSame(timer, Timer(device));
            Broadcast(device, false);
            // Stopping sets the field back to null.
            Assert.Null(Timer(device));
        }
    }
}

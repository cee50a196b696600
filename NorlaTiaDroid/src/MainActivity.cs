/*
 * Hosts the main screen, where a bottom bar of six buttons swaps fragments into one container; the
 * settings fragment is shown first, and the header buttons are shown or hidden per tab. Today's
 * rule lives in AppContext.todayCardRule: it is fetched from the local DB after a one-second delay
 * when absent, used to schedule notifications, checked for staleness on each resume and cleared on
 * destroy. Cards arriving by intent or by the "LocalPush" broadcast go through SplashActivity and
 * return through OnActivityResult to open the card list at that card. A repeating timer, started
 * and stopped through the "BreatherBroadcast" receiver, opens the breather screen. Each resume
 * syncs queued rule records when online, and the share button writes a screenshot to external
 * storage and shares it through a FileProvider URI.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Java.IO;
using System.IO;
using NorlaTia.Delegates;
using System.Collections.Generic;
using NorlaTia.Network;
using Newtonsoft.Json;
using System.Globalization;

namespace NorlaTia.Droid
{
    [Activity(Icon = "@mipmap/icon", Label = "MainActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseActivity, LocalDBResultListener, SyncDataListener, IImageDownloader, IBreatherPhrasesDownloaderService
    {
        /// <summary>
        /// Tags passed to every Replace into the container; TAG_CardFragment is also how
        /// UpdateCardsFragment finds the card list that is currently attached.
        /// </summary>
        private const string TAG_HelpFragment = "HelpFragment";
        private const string TAG_SettingsFragment = "SettingsFragment";
        private const string TAG_CardFragment = "CardFragment";
        private const string TAG_DemoFragment = "DemoFragment";
        private const string TAG_GameSelectionFragment = "GameSelectionFragment";
        private const string TAG_VideoFragment = "VideoFragment";

        /// <summary>
        /// Request code for EditSettings; OnActivityResult refreshes the settings fragment for it
        /// whatever the result code.
        /// </summary>
        public const int Code_EditSettings = 5001;
        /// <summary>
        /// Results carrying this code must be Ok and carry a "tabIndex" extra, which
        /// OnActivityResult maps to a bottom-bar click.
        /// </summary>
        public const int Code_MyDayTab = 6001;

        /// <summary>
        /// Request code for SplashActivity launches that carry a "card" extra, from a shared-card
        /// intent or a push broadcast; an Ok result returns the card JSON.
        /// </summary>
        public const int PlayGif_Code = 7001;

        /// <summary>
        /// Settings, help and card-list fragments are cached and reused; the demo, game and video
        /// fragments are rebuilt on every load.
        /// </summary>
        HelpFragment helpFragment;
        SettingsFragment settingsFragment;
        DemoCardSelectionFragment demoFrag;
        Fragments.GameSelectionFragment gameSelectionFragment;
        Fragments.VideoSelectionFragment videoFrag;
        MyDayCardsListFragment cardFragment;
        Button btnProfile, btnMyDay, btnMyBiz, btnHelp, btnDemo, btnVideo;
        ImageButton btnEditSettings, btnShareScreen;
        TextView tvSelectDate;
        PushBraodcastReceiver pushReceiver;
        BreatherBraodcastReceiver breatherReceiver;
        /// <summary>
        /// Static flag set true in OnResume and false in OnPause, so it reflects whether an
        /// instance of this activity is in the foreground.
        /// </summary>
        public static bool isInfront;
        RelativeLayout parentView;
        ProgressDialog progressDialog;
        public const int REQUEST_STORAGE = 1;

        public Android.Graphics.Bitmap SponsorLogo;

        /// <summary>
        /// Requested before a screenshot is shared, because the image is written under the external
        /// storage directory.
        /// </summary>
        public String[] PERMISSIONS_STORAGE =
        {
            Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage
        };

        // Variables for Breather
        System.Timers.Timer breatherCountdownTimer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.activity_main);

            LoadSponsorLogo();

            Com.Testfairy.TestFairy.Begin(this, "YOUR_TESTFAIRY_APP_TOKEN");

            SetupStatusBar();

            // Register to Receive Broadcasts
            pushReceiver = new PushBraodcastReceiver(this);
            // Both receivers are registered here and unregistered in OnDestroy, so the
            // registrations stay paired with this activity's lifetime.
            RegisterReceiver(pushReceiver, new IntentFilter("LocalPush"));

            breatherReceiver = new BreatherBraodcastReceiver(this);
            RegisterReceiver(breatherReceiver, new IntentFilter("BreatherBroadcast"));

            InitViews();
            // The profile tab is the starting screen and also sets the bottom-bar state and header
            // buttons for it.
            LoadSettingsFragment();

            helpFragment = new HelpFragment();

            // Getting Today Rule from DB
            if (AppContext.todayCardRule == null) {
                Task delayedTask = Task.Delay(1000).ContinueWith(t =>
                {
                    LocalDBManager.GetTodayCardFromDB(this);
                });
            }

            //Load Shared Card
            string sharedCard = Intent.GetStringExtra("card");
            // A card handed to this activity through its launch intent first plays in
            // SplashActivity; its Ok result is handled under PlayGif_Code.
            if (!string.IsNullOrEmpty(sharedCard)) {
                Intent intent = new Intent(this, typeof(SplashActivity));
                intent.PutExtra("card", sharedCard);
                StartActivityForResult(intent, PlayGif_Code);
            }

            // if user already loggedin and probably killed the app, then load today rule card directly
            bool isUserAlreadyLoggedin = Intent.GetBooleanExtra("isUserAlreadyLoggedin", false);
            // Because the DB fetch above is delayed, this only fires when a rule was already held
            // before OnCreate ran, such as one left over from an earlier instance in the same
            // process.
            if (isUserAlreadyLoggedin && AppContext.todayCardRule != null) {
                LoadCardFragment(null);
            }

            // This activity is passed as the IBreatherPhrasesDownloaderService, and
            // UpdateResultOnPhrasesDownload stores what comes back.
            BreatherPhrasesDownloaderService.DownloadPhraseList(this);

            // Has no effect unless the breather settings are marked as started.
            StartBreatherCountdown();
        }

        #region LocalDBResultListener
        // Getting Result for Query [ select * from RulesInfo where Date = [TODAY_DAY] ] in DB
        void LocalDBResultListener.ContinueResultWithTodayRule(RulesInfo rule)
        {
            // Stores the rule for the whole app, then builds the day's time-ordered cards from it
            // and the user's start-of-day time to drive the notification schedule and the daily
            // reset alarm.
            AppContext.todayCardRule = rule;

            List<TimewiseCardModel> cardsList = TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule, AppContext.GetUserStartDayTime());

            // Schedule notifications for today's rules
            var notificationManager = new LocalNotificationManager(Application.Context);
            notificationManager.ScheduleNotifications(cardsList);
            notificationManager.SetDailyResetAlarm(cardsList);

            var list = new List<RulesInfo>();
            list.Add(AppContext.todayCardRule);
        }
        #endregion

        private void InitViews()
        {
            parentView = FindViewById<RelativeLayout>(Resource.Id.mainView);

            btnEditSettings = FindViewById<ImageButton>(Resource.Id.btnEditSettings);
            btnShareScreen = FindViewById<ImageButton>(Resource.Id.btnShare);
            tvSelectDate = FindViewById<TextView>(Resource.Id.tvSelectDate);

            // EditSettings is started for a result so that OnActivityResult can repopulate the
            // settings fragment afterwards.
            btnEditSettings.Click += delegate {
                StartActivityForResult(new Intent(this, typeof(EditSettings)), Code_EditSettings);
            };
            btnShareScreen.Click += delegate
            {
                // Sharing is only offered while the card list is showing; the screenshot itself is
                // taken in onPermissionsResponse once storage permission is granted.
                if (cardFragment != null && cardFragment.IsVisible)
                {
                    RequestPermissions(PERMISSIONS_STORAGE, REQUEST_STORAGE);
                }
            };

            btnProfile = FindViewById<Button>(Resource.Id.btnProfile);
            btnHelp = FindViewById<Button>(Resource.Id.btnHelp);
            btnMyDay = FindViewById<Button>(Resource.Id.btnMyDay);
            btnDemo = FindViewById<Button>(Resource.Id.btnDemo);
            btnVideo = FindViewById<Button>(Resource.Id.btnVideo);
            btnMyBiz = FindViewById<Button>(Resource.Id.btnMyBiz);

            btnHelp.Click += delegate
            {
                SetupBottombarState(btnHelp);
                LoadHelpFragment();
            };

            btnProfile.Click += delegate
            {
                SetupBottombarState(btnProfile);
                LoadSettingsFragment();
            };

            // The My Day tab may refuse to open; LoadCardFragment shows a toast when no user
            // profile exists.
            btnMyDay.Click += delegate
            {
                LoadCardFragment(null);
            };

            btnDemo.Click += delegate
            {
                LoadDemoFragment(null);
            };
            btnVideo.Click += delegate
            {
                LoadVideoFragment();
            };
            btnMyBiz.Click += delegate
            {
                LoadGameSelectionFragment();
            };

            tvSelectDate.Click += delegate
            {
                // The date label only acts while a demo fragment exists; demoFrag keeps the last
                // one created.
                if (demoFrag != null)
                    demoFrag.OpenDatePicker();
            };
        }

        private void LoadSettingsFragment()
        {
            SetupBottombarState(btnProfile);
            // Only the profile tab shows the edit-settings button.
            btnEditSettings.Visibility = ViewStates.Visible;
            btnShareScreen.Visibility = ViewStates.Gone;
            tvSelectDate.Visibility = ViewStates.Gone;

            var transaction = SupportFragmentManager.BeginTransaction();
            if (settingsFragment == null)
                settingsFragment = new SettingsFragment();

            transaction.Replace(Resource.Id.container, settingsFragment, TAG_SettingsFragment);
            transaction.Commit();
        }

        private void LoadCardFragment(TimewiseCardModel notifCard)
        {
            // The card list needs a user profile, so without one the tab stays as it was and a
            // toast is shown.
            if (AppContext.user == null)
            {
                Toast.MakeText(this, "Please create your profile first.", ToastLength.Long).Show();
                return;
            }

            SetupBottombarState(btnMyDay);
            btnEditSettings.Visibility = ViewStates.Gone;
            btnShareScreen.Visibility = ViewStates.Visible;
            tvSelectDate.Visibility = ViewStates.Gone;

            var transaction = SupportFragmentManager.BeginTransaction();
            // The cached instance is reused unless OnActivityResult or UpdateCardsFragment
            // replaced it; notifiedCard is set on every load, and null clears any earlier notified
            // card.
            if (cardFragment == null)
                cardFragment = new MyDayCardsListFragment();


            cardFragment.notifiedCard = notifCard;
            transaction.Replace(Resource.Id.container, cardFragment, TAG_CardFragment);
            transaction.Commit();
        }

        public void LoadDemoFragment(RulesInfo rule)
        {
            SetupBottombarState(btnDemo);
            btnEditSettings.Visibility = ViewStates.Gone;
            // The date label is shown only on the demo tab, where tapping it opens that fragment's
            // date picker.
            tvSelectDate.Visibility = ViewStates.Visible;

            var transaction = SupportFragmentManager.BeginTransaction();
            // A new demo fragment is built on every load and handed the given rule, which may be
            // null, as from the Demo tab button.
            demoFrag = new DemoCardSelectionFragment();
            demoFrag.rule = rule;
            transaction.Replace(Resource.Id.container, demoFrag, TAG_DemoFragment);
            transaction.Commit();
        }
        public void LoadGameSelectionFragment()
        {
            SetupBottombarState(btnMyBiz);
            btnShareScreen.Visibility = ViewStates.Gone;
            btnEditSettings.Visibility = ViewStates.Gone;
            tvSelectDate.Visibility = ViewStates.Gone;

            var transaction = SupportFragmentManager.BeginTransaction();
            // Built fresh on each load, so this tab does not keep state between visits.
            gameSelectionFragment = new Fragments.GameSelectionFragment();
            transaction.Replace(Resource.Id.container, gameSelectionFragment, TAG_GameSelectionFragment);
            transaction.Commit();
        }
        public void LoadVideoFragment()
        {
            SetupBottombarState(btnVideo);
            btnShareScreen.Visibility = ViewStates.Gone;
            btnEditSettings.Visibility = ViewStates.Gone;
            tvSelectDate.Visibility = ViewStates.Gone;

            var transaction = SupportFragmentManager.BeginTransaction();
            videoFrag = new Fragments.VideoSelectionFragment();
            transaction.Replace(Resource.Id.container, videoFrag, TAG_VideoFragment);
            transaction.Commit();
        }

        private void LoadHelpFragment()
        {
            SetupBottombarState(btnHelp);
            btnEditSettings.Visibility = ViewStates.Gone;
            btnShareScreen.Visibility = ViewStates.Gone;
            tvSelectDate.Visibility = ViewStates.Gone;

            var transaction = SupportFragmentManager.BeginTransaction();
            // Normally already set in OnCreate; it is built here only if the field is null.
            if (helpFragment == null)
                helpFragment = new HelpFragment();

            transaction.Replace(Resource.Id.container, helpFragment, TAG_HelpFragment);
            transaction.Commit();
        }

        /// <summary>
        /// Resets all tabs to the disabled icon and 0.66 alpha, then highlights the selected one.
        /// </summary>
        private void SetupBottombarState(Button selectedBtn)
        {
            btnProfile.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.profile_disable, 0, 0);
            btnHelp.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.help_disable, 0, 0);
            btnMyDay.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.myCards_disable, 0, 0);
            // btnDemo has no icon of its own; only its alpha marks it.
            btnVideo.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.video_disable, 0, 0);
            btnMyBiz.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.myBiz_disable, 0, 0);

            btnProfile.Alpha = 0.66F;
            btnMyDay.Alpha = 0.66F;
            btnDemo.Alpha = 0.66F;
            btnVideo.Alpha = 0.66F;
            btnHelp.Alpha = 0.66F;
            btnMyBiz.Alpha = 0.66F;

            // The selected tab gets 0.86 alpha against 0.66 for the rest; the Id checks below then
            // swap in its enabled icon.
            selectedBtn.Alpha = 0.86F;
            if (selectedBtn.Id == Resource.Id.btnHelp)
            {
                btnHelp.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.help_enable, 0, 0);
            }
            else if (selectedBtn.Id == Resource.Id.btnProfile)
            {
                btnProfile.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.profile_enable, 0, 0);
            }
            else if (selectedBtn.Id == Resource.Id.btnVideo)
            {
                btnVideo.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.video_enable, 0, 0);
            }
            else if (selectedBtn.Id == Resource.Id.btnMyBiz)
            {
                btnMyBiz.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.myBiz_enable, 0, 0);
            }
            else if (selectedBtn.Id == Resource.Id.btnMyDay)
            {
                btnMyDay.SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.myCards_enable, 0, 0);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Whatever the result code, the settings fragment repopulates, so the screen catches
            // up with anything EditSettings may have saved.
            if (requestCode == Code_EditSettings)
            {
                if (settingsFragment != null)
                {
                    settingsFragment.PopulateUserData();
                }
            }
            else if (resultCode == Result.Ok && requestCode == PlayGif_Code)
            {
                // The card comes back as JSON, e.g. a serialized TimewiseCardModel, and is
                // deserialized before opening the list.
                string cardData = data.GetStringExtra("card");
                if (!string.IsNullOrEmpty(cardData))
                {
                    TimewiseCardModel notifCard = JsonConvert.DeserializeObject<TimewiseCardModel>(cardData);

                    // A fresh fragment is forced here so that the notified card is applied to a
                    // new instance instead of the cached one.
                    cardFragment = new MyDayCardsListFragment();
                    LoadCardFragment(notifCard);
                }
            }
            else if (resultCode == Result.Ok && requestCode == Code_MyDayTab)
            {
                // A missing extra defaults to 0, the profile tab; 2 opens help, and any other
                // index, such as 1, changes nothing.
                int tabIndex = data.GetIntExtra("tabIndex", 0);
                if (tabIndex == 0)
                    btnProfile.PerformClick();
                else if (tabIndex == 2)
                    btnHelp.PerformClick();
            }
        }

        #region Activity Life Cycle

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Same path as in OnCreate, for a card that arrives while this activity already exists
            // and receives the intent here instead.
            string sharedCard = intent.GetStringExtra("card");
            if (!string.IsNullOrEmpty(sharedCard))
            {
                Intent newIntent = new Intent(this, typeof(SplashActivity));
                newIntent.PutExtra("card", sharedCard);
                StartActivityForResult(newIntent, PlayGif_Code);
            }
        }

        private void ShowNotificationDialog(TimewiseCardModel card)
        {
            using (var builder = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom)))
            {
                builder.SetTitle(this.Resources.GetString(Resource.String.app_name));
                builder.SetMessage("Message");
                // The positive button gets no click listener here; a Click handler is attached to
                // it after Show to dismiss the dialog.
                builder.SetPositiveButton(this.Resources.GetString(Resource.String.button_ok), (EventHandler<DialogClickEventArgs>)null);
                builder.SetNegativeButton(this.Resources.GetString(Resource.String.button_cancel), CancelAction);

                AlertDialog dialog = builder.Create();
                // The dialog cannot be dismissed with the back button or an outside tap, only
                // through its buttons.
                dialog.SetCancelable(false);
                dialog.Show();

                // AlertDialog creates its buttons when it is shown, so GetButton is called only
                // after Show.
                Button dialogOKButton = dialog.GetButton((int)DialogButtonType.Positive);
                dialogOKButton.Click += delegate (object sender, EventArgs e)
                {
                    dialog.Dismiss();
                };
            }
        }

        void CancelAction(object sender, DialogClickEventArgs e)
        {
        }

        protected override void OnPause()
        {
            isInfront = false;
            base.OnPause();
        }

        protected override void OnResume()
        {
            // Runs before SyncData so that a rule this check moves into sync storage can be sent
            // during the same resume.
            UpdateCardsFragment();
            isInfront = true;

            SyncData();

            base.OnResume();
        }

        protected override void OnDestroy()
        {
            // free todayCardRule 
            AppContext.todayCardRule = null;
            // The timer is stopped before the breather receiver goes away, so no Elapsed event
            // outlives this activity's receivers.
            StopBreatherCountdown();
            UnregisterReceiver(breatherReceiver);
            UnregisterReceiver(pushReceiver);
            
            base.OnDestroy();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        #endregion

        #region Cards Fragment related

        private void UpdateCardsFragment()
        {
            // Null when no card list has been attached under TAG_CardFragment; the visible checks
            // below only reload the list when it is on screen.
            Android.Support.V4.App.Fragment frag = SupportFragmentManager.FindFragmentByTag(TAG_CardFragment);

            if (AppContext.todayCardRule != null)
            {
                List<TimewiseCardModel> cardsList = TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule, User.GetUserStartDayTime(AppContext.user));
                // The factory's list is taken to hold at least one card, and its last entry is
                // treated as the day's final card.
                TimewiseCardModel lastCard = cardsList[cardsList.Count - 1];

                // Here checking is if time spent 11.30 hours then this rule will be saved to local storage only
                if ((DateTime.Now - lastCard.dateTime).TotalHours >= 11.5)
                {
                    // Queued here and sent by SyncData later in the same OnResume if the device is
                    // online; otherwise it waits in storage.
                    SyncDataStorage.SaveSyncableRecordInList(AppContext.todayCardRule);

                    AppContext.todayCardRule = null;
                    AppContext.todayCardRule = null;

                    if (cardFragment != null)
                        cardFragment.notifiedCard = null;
                    // If the card list is on screen, it is rebuilt with no rule held, and the
                    // method returns before the start-of-day checks.
                    if (frag != null && frag.IsVisible)
                    {
                        // if fragment is visible then reload fragment else ignore it
                        AppContext.todayCardRule = null;
                        
                        var transaction = SupportFragmentManager.BeginTransaction();
                        cardFragment = new MyDayCardsListFragment();
                        transaction.Replace(Resource.Id.container, cardFragment, TAG_CardFragment);
                        transaction.Commit();
                        return;
                    }
                }
                else if (DateTime.Now < DateTime.ParseExact(AppContext.todayCardRule.Date, AppConfig.RecordDateFormat, CultureInfo.InvariantCulture))
                {
                    AppContext.todayCardRule = null;

                    if (cardFragment != null)
                        cardFragment.notifiedCard = null;
                    if (frag != null && frag.IsVisible)
                    {
                        // if fragment is visible then reload fragment else ignore it
                        AppContext.todayCardRule = null;
                        var transaction = SupportFragmentManager.BeginTransaction();
                        cardFragment = new MyDayCardsListFragment();
                        transaction.Replace(Resource.Id.container, cardFragment, TAG_CardFragment);
                        transaction.Commit();
                        return;
                    }
                }
            }

            // Reached when no rule is held, or when the rule is still current or was only cleared
            // while the list was hidden.
            if (frag != null && frag.IsVisible)
            {
                string todayDate = DateTime.Today.ToString(AppConfig.RecordDateFormat);
                // DateTime.Parse of a time-only string yields today's date at that time, so this
                // counts the minutes until the user's day starts. For example, a start of 9:00 AM
                // at 8:45 AM gives 15, which triggers a rebuild, while 9:10 AM gives -10 and goes
                // to the else branch.
                double min = (DateTime.Parse(AppContext.GetUserStartDayTime()) - DateTime.Now).TotalMinutes;
                if (min >= 0 && min <= 30)
                {
                    // now again check card fragment if it needs to updated time based cards list
                    AppContext.todayCardRule = null;
                    
                    // if fragment is visible then reload fragment else ignore it
                    var transaction = SupportFragmentManager.BeginTransaction();
                    cardFragment = new MyDayCardsListFragment();
                    cardFragment.notifiedCard = null;
                    transaction.Replace(Resource.Id.container, cardFragment, TAG_CardFragment);
                    transaction.Commit();
                }
                else
                {
                    // Formats the time as, e.g., "9:05 PM" with the invariant culture, the form
                    // passed to the filter together with the start-of-day time.
                    string nowTime = DateTime.Now.ToString("h:mm tt", CultureInfo.InvariantCulture);
                    // The cast holds because only MyDayCardsListFragment instances are added under
                    // TAG_CardFragment.
                    List<TimewiseCardModel> cards = TimewiseCardsFactory.FilterCardsWithTimeLimit(((MyDayCardsListFragment)frag).cardsList, nowTime, AppContext.GetUserStartDayTime());

                    // If more cards pass the time limit now than the list is showing, e.g. 4
                    // against 3, some card's time has come since the list was built, so it is
                    // rebuilt.
                    if (((MyDayCardsListFragment)frag).filteredCardsList.Count < cards.Count)
                    {
                        // The list count has been changed
                        ReLoadCardsFragment();
                        return;
                    }

                    // Matching dates for current todayCardRule 
                    if (((MyDayCardsListFragment)frag).TodayCardRule != null && DateTime.ParseExact(AppContext.todayCardRule.Date, AppConfig.RecordDateFormat, CultureInfo.InvariantCulture) > DateTime.ParseExact(((MyDayCardsListFragment)frag).TodayCardRule.Date, AppConfig.RecordDateFormat, CultureInfo.InvariantCulture))
                    {
                        ReLoadCardsFragment();
                    }
                }
            }
        }

        private void ReLoadCardsFragment()
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            // Always a new instance with no notified card, so the list starts again from the
            // current rule.
            cardFragment = new MyDayCardsListFragment();
            cardFragment.notifiedCard = null;
            transaction.Replace(Resource.Id.container, cardFragment, TAG_CardFragment);
            transaction.Commit();
        }
        #endregion
        #region Sync Data Methods
        private void SyncData()
        {
            // When offline, nothing is sent and the queued records stay in storage for a later
            // resume.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                return;
            }

            List<RulesInfo> rulesList = SyncDataStorage.GetSyncableCardsList();
            if (rulesList != null && rulesList.Count > 0 && AppContext.user != null)
            {
                // This activity is passed as the SyncDataListener whose UpdateAfterSyncData clears
                // the queue on success.
                DataSyncHandler.SyncUserResponses(AppContext.user.UserId, rulesList, AppConstants.OS_Android, this);
            }
        }

        public void UpdateAfterSyncData(bool status, string message)
        {
            // On failure the queue is kept, so the same records are sent again on the next resume.
            if (status)
            {
                SyncDataStorage.ResetSyncableCardsList();
            }
        }
        #endregion

        public void ShareScreenShot(View view)
        {
            // The spinner stays up until ShareIt dismisses it on the UI thread.
            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.progress_please_wait), GetString(Resource.String.progress_taking_screenshot), false);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

            // The part of GetScreenShotURI before its first await runs here on the UI thread, so
            // it can read the view hierarchy; the continuation then runs on a pool thread.
            Task<Android.Net.Uri> t = GetScreenShotURI(view);
            t.ContinueWith((task2) => {
                // The task is not expected to fault, because GetScreenShotURI catches its own
                // exceptions and returns null, which ShareIt turns into an error toast.
                Android.Net.Uri photoUri = task2.Result;
                // ShareIt dismisses a dialog and starts an activity, so it is moved back onto the
                // UI thread.
                RunOnUiThread(() => {
                    ShareIt(photoUri);
                });
            });
        }

        /// <summary>
        /// Captures the root view's drawing cache into a bitmap, writes it to
        /// NorlaTia/TPScreen.png, and returns a FileProvider URI. Each call overwrites the same
        /// file.
        /// </summary>
        public async Task<Android.Net.Uri> GetScreenShotURI(View view)
        {
            string path = null;
            var root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/NorlaTia/";
            var v1 = view.RootView;
            v1.DrawingCacheEnabled = true;
            // The cache bitmap is copied before the cache is switched off, because turning the
            // cache off can release the bitmap it holds.
            Bitmap btMap = Bitmap.CreateBitmap(v1.DrawingCache);
            v1.DrawingCacheEnabled = false;

            Android.Net.Uri photoUri = null;

            try
            {
                var myDir = new Java.IO.File(root);
                // Mkdir only returns false when the folder already exists, so repeat calls are
                // harmless.
                myDir.Mkdir();
                Java.IO.File file = new Java.IO.File(myDir, "TPScreen.png");


                path = file.AbsolutePath;
                FileStream fos = null;
                fos = new FileStream(file.AbsolutePath, FileMode.Create);
                // PNG compression is lossless, so Android ignores the quality value of 85 for this
                // format.
                var compressed = await btMap.CompressAsync(Bitmap.CompressFormat.Png, 85, fos);

                fos.Close();

                // The authority string must match a FileProvider declared for the app, or
                // GetUriForFile throws and null is returned.
                photoUri = FileProvider.GetUriForFile(this, this.GetString(Resource.String.file_provider_authorities), file);
            }
            catch (Exception)
            {
            }

            return photoUri;
        }


        public void ShareIt(Android.Net.Uri photoUri)
        {
            if (progressDialog != null) { progressDialog.Dismiss(); }

            // A null URI means writing the file or building the URI failed.
            if(photoUri != null)
            {
                //share the screenshot
                var shareIntent = new Intent(Intent.ActionSend);
                shareIntent.SetType("image/*");
                string msg = GetString(Resource.String.share_message);

                shareIntent.PutExtra(Intent.ExtraText, msg);
                shareIntent.PutExtra(Intent.ExtraStream, photoUri);
                StartActivity(Intent.CreateChooser(shareIntent, "Share via"));

                // The share count goes up as soon as the chooser opens, whether or not the user
                // completes a share; the rule is then saved to the old-days list and, as JSON,
                // under TodayRuleKey.
                AppContext.todayCardRule.userStatistics.NoOfShares++;
                SaveRuleInOldDaysRulesList(AppContext.todayCardRule);
                var ruleStr = JsonConvert.SerializeObject(AppContext.todayCardRule);
                AppContext.userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, ruleStr);
            }
            else
            {
                Toast.MakeText(this, "Error occured. Please try again", ToastLength.Long).Show();
            }
        }

        public override void onPermissionsResponse(int requestCode, bool isGranted)
        {
            // Completes the share-button flow: storage permission granted for REQUEST_STORAGE
            // leads to a screenshot of the whole screen.
            if (requestCode == REQUEST_STORAGE && isGranted)
            {
                ShareScreenShot(parentView);
            }
        }
        #region Receivers

        [BroadcastReceiver]
        public class PushBraodcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Static, so the context from the last constructed instance is shared by all
            /// instances, including any the system builds with the empty constructor.
            /// </summary>
            static Context mContext;

            public PushBraodcastReceiver()
            {
            }

            public PushBraodcastReceiver(Context context)
            {
                mContext = context;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                string cardData = intent.GetStringExtra("card");
                // Without a stored context there is no activity to start SplashActivity from, so
                // the broadcast is ignored.
                if (!string.IsNullOrEmpty(cardData) && mContext != null)
                {
                    PlayNotificationSound(context, cardData);
                }
            }
            private void PlayNotificationSound(Context context, string cardStr)
            {
                var mediaPlayer = MediaPlayer.Create(context, Resource.Raw.notify);
                // The player is released only when playback completes, and only then does the card
                // animation start, so the sound always comes before the splash.
                mediaPlayer.Completion += (sender, args) =>
                {
                    mediaPlayer.Release();
                    PlayNotificationAnimation(context, cardStr);
                };
                mediaPlayer.Start();
            }


            private void PlayNotificationAnimation(Context context, string cardStr)
            {
                Intent intent = new Intent(mContext, typeof(SplashActivity));
                intent.PutExtra("card", cardStr);
                ((MainActivity)mContext).StartActivityForResult(intent, PlayGif_Code);
            }
        }
        #endregion

        #region BreatherCountdownTimer
        public void UpdateResultOnPhrasesDownload(string[] array, string message)
        {
            // A null or empty download leaves any previously stored phrase list in place.
            if(array != null && array.Length > 0)
            {
                var data = JsonConvert.SerializeObject(array);
                AppContext.userDataHandler.saveStringValue(AppConstants.BreatherPhraseListKey, data);
            }
        }
        public void StartBreatherCountdown()
        {
            StopBreatherCountdown();
            // Stopping first means a call made while the breather is not started simply leaves no
            // timer running.
            if (!AppContext.BreatherSettings.IsStarted) { return; }

            breatherCountdownTimer = new System.Timers.Timer();
            // An hour in milliseconds shared out: 4 per hour gives 900000 ms, 7 per hour about
            // 514285 ms. A TimePerHour of 0 throws DivideByZeroException.
            breatherCountdownTimer.Interval = 60 * 60 * 1000 / AppContext.BreatherSettings.TimePerHour; // after x milliseconds it will raise Elapsed event
            // Elapsed is raised on a thread-pool thread, not the UI thread.
            breatherCountdownTimer.Elapsed += OnTimedEvent;
            breatherCountdownTimer.Enabled = true;
            // AutoReset keeps the timer firing at every interval until StopBreatherCountdown
            // disposes it.
            breatherCountdownTimer.AutoReset = true;
        }

        public void StopBreatherCountdown()
        {
            if (breatherCountdownTimer != null)
            {
                breatherCountdownTimer.Stop();
                breatherCountdownTimer.Dispose();
                breatherCountdownTimer = null;
            }
        }

        private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Checks the setting again on each tick, so the timer does nothing once the breather
            // is marked as not started.
            if (!AppContext.BreatherSettings.IsStarted)
            {
                return;
            }

            Intent intent = new Intent("BreatherBroadcast");
            // A disabled breather lets the timer keep running while skipping the screen, so
            // re-enabling it needs no restart.
            if (!AppContext.BreatherSettings.IsDisabled)
            {
                // Time to start Breather victory screen
                StartActivity(new Intent(this, typeof(Activities.BreatherScreenActivity)));
            }
        }

        [BroadcastReceiver]
        public class BreatherBraodcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Static field: the most recent instance built with a context replaces it for every
            /// instance, including ones the system builds with the empty constructor; with none
            /// stored, there is no timer to start or stop.
            /// </summary>
            static Context mContext;

            public BreatherBraodcastReceiver()
            {
            }

            public BreatherBraodcastReceiver(Context context)
            {
                mContext = context;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // An intent without the "IsStarted" extra counts as false and stops the countdown.
                bool isStarted = intent.GetBooleanExtra("IsStarted", false);
                if (isStarted)
                    (mContext as MainActivity)?.StartBreatherCountdown();
                else
                (mContext as MainActivity)?.StopBreatherCountdown();
            }
        }
        #endregion
    }
}

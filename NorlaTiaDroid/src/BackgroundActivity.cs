/*
 * Lets the user pick an app background in two steps hosted in one container: a category grid, then
 * the grid of backgrounds in the tapped category. The back and save buttons carry a Tag naming the
 * visible step, and their clicks act on it. Saving a background asks the background fragment to
 * persist the choice, then downloads the full image. The download service calls
 * UpdateResultOnImageDownload through IImageDownloader, which saves the image, counts the change
 * on today's rule and finishes with Result.Ok. Camera and gallery results set the personal
 * category's image, which is then saved from the category step.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using NorlaTia.Delegates;
using NorlaTia.Droid.Utils;
using NorlaTia.Network;
using NorlaTia.Utils;
using static Android.OS.Build;

namespace NorlaTia.Droid
{
    /// <summary>
    /// The screen is fixed to portrait. Because orientation and screen-size changes are declared as
    /// handled, those changes do not recreate the activity, and the fragment fields stay in place.
    /// </summary>
    [Activity(Icon = "@mipmap/icon", Label = "BackgroundActivity", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class BackgroundActivity : BaseActivity, IImageDownloader
    {
        /// <summary>
        /// Each string is both the tag under which a fragment is added and the Tag value that marks
        /// which step the buttons act on.
        /// </summary>
        private const String TAG_CategoryFragment = "CetgoryFragment";
        private const String TAG_BackgroundFragment = "BackgroundsFragment";
        BackgroundCategoryFragment catgFragment;
        BackgroundFragment bgListFragment;
        /// <summary>
        /// OnActivityResult dereferences this as the personal category, so it must be set before a
        /// camera or gallery result arrives.
        /// </summary>
        public BackgroundCategory selectedCategory { get; set; }

        public AppBackground selectedBackground { get; set; }

        /// <summary>
        /// Created in DownloadImageFromServer and dismissed in UpdateResultOnImageDownload.
        /// </summary>
        ProgressDialog progressDialog;

        ImageButton btnBack;
        ImageButton btnSave;

        TextView screenTitle;
        BreatherBraodcastReceiver breatherReceiver;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.background_activity_layout);
            SetupStatusBar();

            InitViews();

            LoadCategoryFragment();
        }



        void InitViews()
        {
            btnBack = FindViewById<ImageButton>(Resource.Id.btnback);
            btnSave = FindViewById<ImageButton>(Resource.Id.imgSave);
            screenTitle = FindViewById<TextView>(Resource.Id.appbar_title);
            btnBack.Click += (object sender, EventArgs e) =>
              {
                  // From the categories step, back closes the screen. From the background list, it
                  // drops the list and adapter references, restores the category state, removes
                  // the fragment by tag and pops the back-stack entry its add created.
                  if (btnBack.Tag.Equals(TAG_CategoryFragment))
                  {
                      this.Finish();
                  }
                  else if (btnBack.Tag.Equals(TAG_BackgroundFragment))
                  {
                      if (bgListFragment != null)
                      {
                          bgListFragment.bgList = null;
                          bgListFragment.adapter = null;
                      }
                      btnBack.Tag = TAG_CategoryFragment;
                      btnSave.Tag = TAG_CategoryFragment;
                      btnSave.Visibility = ViewStates.Gone;
                      screenTitle.Text = GetString(Resource.String.title_all_bg_themes);
                      RemoveFragmentByTag(TAG_BackgroundFragment);
                      FragmentManager.PopBackStack();
                  }

              };

            btnSave.Click += (object sender, EventArgs e) =>
            {
                // Save on the background list stores a background; save in the category step
                // stores the personal category.
                if (btnSave.Tag.Equals(TAG_BackgroundFragment))
                {
                    OnSaveBackground();
                }
                else if (btnSave.Tag.Equals(TAG_CategoryFragment))
                {
                    OnSavePersonalCatg();
                }

            };
        }

        /// <summary>
        /// catgFragment is created once and reused. Each call adds a transaction to the back stack
        /// and resets the buttons to the category state.
        /// </summary>
        public void LoadCategoryFragment()
        {
            btnBack.Tag = TAG_CategoryFragment;
            btnSave.Tag = TAG_CategoryFragment;
            btnSave.Visibility = ViewStates.Gone;
            screenTitle.Text = GetString(Resource.String.title_all_bg_themes);
            var transaction = FragmentManager.BeginTransaction();

            if (catgFragment == null)
            {
                catgFragment = new BackgroundCategoryFragment();
            }

            transaction.Add(Resource.Id.container, catgFragment, TAG_CategoryFragment);
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        /// <summary>
        /// A new fragment is made for each category. The category is set before the commit, so it
        /// is present when the fragment builds its view and reads it.
        /// </summary>
        public void LoadBackgroundsListFragment(BackgroundCategory category)
        {
            btnBack.Tag = TAG_BackgroundFragment;
            btnSave.Tag = TAG_BackgroundFragment;
            btnSave.Visibility = ViewStates.Visible;

            screenTitle.Text = GetString(Resource.String.title_bg_themes);
            var transaction = FragmentManager.BeginTransaction();

            bgListFragment = new BackgroundFragment();
            bgListFragment.selectedCategory = category;
            transaction.Add(Resource.Id.container, bgListFragment, TAG_BackgroundFragment);
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        private void RemoveFragmentByTag(String tag)
        {
            var fragmentTag = FragmentManager.FindFragmentByTag(tag);

            if (fragmentTag != null)
            {
                // CommitAllowingStateLoss lets the removal go through even after the activity
                // state was saved.
                FragmentManager.BeginTransaction().Remove(fragmentTag).CommitAllowingStateLoss();
                fragmentTag.Dispose();
            }
        }

        /// <summary>
        /// Example: category "Waterfalls.jpg" and image "GracefulFalls.jpg" give the URL base +
        /// "Waterfalls/GracefulFalls.jpg". When offline, only a toast is shown: no dialog opens and
        /// no download starts.
        /// </summary>
        public void DownloadImageFromServer(String category, String imageName)
        {
            category = category.Replace(".jpg", "");

            if (!CrossConnectivity.Current.IsConnected)
            {
                Toast.MakeText(this, Resource.String.error_internet, ToastLength.Long).Show();
                return;
            }

            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.title_wait), GetString(Resource.String.msg_downloading_image), false);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

            String url = String.Format("{0}{1}/{2}", AppConfig.BGImagesBaseURL, category, imageName);
            ImageDownloadService.DownloadImage(this, url);
        }

        /// <summary>
        /// Expects progressDialog to have been created by DownloadImageFromServer. On data, it
        /// stores the image under AppConstants.BackgroundImageName and finishes. On null, the user
        /// stays on the list to retry.
        /// </summary>
        public void UpdateResultOnImageDownload(byte[] data)
        {
            if (progressDialog.IsShowing)
            {
                progressDialog.Dismiss();
            }

            if (data != null)
            {
                BGImageHelper.SaveBGImage(data, this, AppConstants.BackgroundImageName);
                FinishOnSuccessSelection();


            }
            else
            {
                Toast.MakeText(this, "Unable to download image. Please try again.", ToastLength.Long).Show();
            }
        }



        private void OnSaveBackground()
        {
            // isBackgroundSave has already stored the selection in AppContext by the time the
            // download reads the category and name from there. With nothing selected, the fragment
            // shows a toast and nothing is downloaded.
            if (bgListFragment != null && bgListFragment.isBackgroundSave())
            {
                BaseFragment.PersonalCatgBitmap = null;
                DownloadImageFromServer(AppContext.selectedBgCategory.CName, AppContext.selectedBackground.BGName);
            }
        }


        /// <summary>
        /// If today's rule exists, its NoOfBGChanged count is raised and the rule is saved both to
        /// the old-days list and under TodayRuleKey. Then the caller gets Result.Ok.
        /// </summary>
        public void FinishOnSuccessSelection()
        {
            if (AppContext.todayCardRule != null)
            {
                AppContext.todayCardRule.userStatistics.NoOfBGChanged++;
                SaveRuleInOldDaysRulesList(AppContext.todayCardRule);
                String value = JsonConvert.SerializeObject(AppContext.todayCardRule);
                AppContext.userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, value);
            }
            this.SetResult(Result.Ok);

            this.Finish();
        }

        public override void OnBackPressed()
        {
            // On the background list, back returns to the categories as the on-screen back does.
            if (btnBack.Tag.Equals(TAG_BackgroundFragment))
            {
                btnBack.PerformClick();
                return;
            }
            // From the category step, back closes the screen.
            this.Finish();
            base.OnBackPressed();
        }

        #region onActive result
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A captured photo becomes the personal category image and is saved at once.
            if (resultCode == Result.Ok && requestCode == CapturePhoto)
            {

                btnSave.Visibility = ViewStates.Visible;

                btnSave.Tag = TAG_CategoryFragment;

                // The media scan broadcast lets other apps see the newly captured file.
                var mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                var contentUri = Android.Net.Uri.FromFile(App._file);
                mediaScanIntent.SetData(contentUri);
                this.SendBroadcast(mediaScanIntent);

                int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(this);

                Bitmap bitmap = BitmapHelper.DecodeBitmapFromPath(App._file.Path, widthHeight[0], widthHeight[1]);

                // Besides the image path, the personal category is stored as the selected
                // category. The background is cleared, and saving a null string removes the
                // BackgroundKey entry.
                if (catgFragment != null)
                {
                    selectedCategory.CameraImgPath = App._file.Path;
                    AppContext.userDataHandler.saveStringValue(LocalConstants.PersonalCatgImgPathKey, App._file.Path);
                    catgFragment.adapter.selectedCategory = selectedCategory;
                    catgFragment.adapter.LoadPersonalCatgImage();
                    catgFragment.adapter.NotifyDataSetChanged();
                    AppContext.selectedBgCategory = selectedCategory;
                    var str1 = JsonConvert.SerializeObject(selectedCategory);
                    AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, str1);
                    AppContext.selectedBackground = null;
                    AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, null);
                }

                System.GC.Collect();

            }
            else if (resultCode == Result.Ok && requestCode == ImportPhoto)
            {
                // An imported photo only updates the path and the grid. The category itself is
                // persisted later, when save calls isCategorySave.
                btnSave.Visibility = ViewStates.Visible;

                btnSave.Tag = TAG_CategoryFragment;

                btnBack.Visibility = ViewStates.Visible;

                Android.Net.Uri uri = data.Data;

                try
                {
                    // An empty or null path leaves everything unchanged; exceptions are written to
                    // the console and the screen stays as it was.
                    String path = BitmapHelper.GetPath(uri, this);

                    if (!string.IsNullOrEmpty(path))
                    {
                        int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(this);
                        if (catgFragment != null)
                        {
                            selectedCategory.CameraImgPath = path;
                            AppContext.userDataHandler.saveStringValue(LocalConstants.PersonalCatgImgPathKey, path);
                            catgFragment.adapter.selectedCategory = selectedCategory;
                            catgFragment.adapter.LoadPersonalCatgImage();
                            catgFragment.adapter.NotifyDataSetChanged();
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e);
                }






            }
        }
        #endregion



        private void OnSavePersonalCatg()
        {
            // Finishes only when the fragment found and persisted a selected category.
            if (catgFragment != null && catgFragment.isCategorySave())
            {
                FinishOnSuccessSelection();
            }
        }

        private void SelectPersonalCategory(BackgroundCategory catg)
        {
            AppContext.selectedBgCategory = catg;
            String json = JsonConvert.SerializeObject(catg);
            AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, json);
            AppContext.selectedBackground = null;
            AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, null);

            FinishOnSuccessSelection();
        }


        protected override void OnPause()
        {
            base.OnPause();
        }


        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void onPermissionsResponse(int requestCode, Boolean isGranted)
        {
            // With the non-short-circuit &, both sides are evaluated. The camera intent starts
            // only for a granted REQUEST_CAMERA response.
            if ((requestCode == REQUEST_CAMERA) & isGranted)
            {
                DispatchCameraIntent();
            }                
        }


        [BroadcastReceiver]
        public class BreatherBraodcastReceiver : BroadcastReceiver
        {
            static Context mContext;

            public BreatherBraodcastReceiver()
            {
            }

            /// <summary>
            /// mContext is static, so each call to this constructor replaces the context used by
            /// every receiver instance.
            /// </summary>
            public BreatherBraodcastReceiver(Context context)
            {
                mContext = context;
            }

            /// <summary>
            /// Uses the context from the last constructor call; instances built with the empty
            /// constructor share that static field, and with none stored use the context passed
            /// here, which is not an activity and so needs a new task.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                Context starter = mContext ?? context;
                Intent myIntent = new Intent(starter, typeof(NorlaTia.Droid.Activities.BreatherScreenActivity));
                if (mContext == null)
                    myIntent.AddFlags(ActivityFlags.NewTask);
                starter.StartActivity(myIntent);
            }
        }



    }


}

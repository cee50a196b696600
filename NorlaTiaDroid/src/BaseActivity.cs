/*
 * Serves as the common base for the app's activities. It tints the status bar, offers a
 * camera-or-gallery picker, keeps a JSON list of past days' rules in user storage, loads today's
 * rule from the SQLite database, sets up a default background, and turns runtime permission
 * results into one hook. Photo capture shares state through the nested App class:
 * CreateDirectoryForPictures must set App._dir before DispatchCameraIntent builds App._file inside
 * it. The sponsor logo is read from a local image file first. Only when that file is absent and a
 * sponsor name is set is the logo requested from the network, with the bytes coming back through
 * UpdateResultOnImageDownload.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using SQLite;
using NorlaTia.Delegates;
using NorlaTia.Droid.Utils;
using NorlaTia.Network;
using AlertDialog = Android.App.AlertDialog;

namespace NorlaTia.Droid
{
    [Activity(Label = "BaseActivity")]
    public class BaseActivity : Android.Support.V7.App.AppCompatActivity, IImageDownloader
    {
        /// <summary>
        /// The camera flow also needs the two storage permissions because the photo is written to
        /// the public Pictures folder. Passing this array whole to RequestPermissions means the
        /// hook reports true only when all three are granted.
        /// </summary>
        public static string[] PERMISSIONS_CAMERA = { Manifest.Permission.Camera, Manifest.Permission.ReadExternalStorage,Manifest.Permission.WriteExternalStorage};
        /// <summary>
        /// Request codes handed to StartActivityForResult. The result comes back under the same
        /// code, so these two values must stay distinct from each other and from any other request
        /// code the activity uses.
        /// </summary>
        public static int ImportPhoto = 5001;
        public static int CapturePhoto = 5002;
        public const int REQUEST_CAMERA = 2;
        /// <summary>
        /// Holds the sponsor logo. It stays null until LoadSponsorLogo finds a cached file or a
        /// downloaded image is saved and read back.
        /// </summary>
        public Bitmap SponsorImage;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Lollipop is the first level with Window.SetStatusBarColor, so older devices keep the
        /// theme's bar. The translucent flag is cleared and DrawsSystemBarBackgrounds is added
        /// because the colour set below only shows when the window draws the bar background itself.
        /// </summary>
        protected virtual void SetupStatusBar()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                return;
            }
            Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.SetStatusBarColor(Resources.GetColor(Resource.Color.dayTextColor));
        }

        /// <summary>
        /// Shows a two-item chooser built from the Import_Photos array. Index 0 starts the camera
        /// with a file target, index 1 opens the gallery picker, and any other index does nothing.
        /// The outcome arrives later as an activity result under CapturePhoto or ImportPhoto.
        /// </summary>
        public void DispatchCameraIntent()
        {
            var colorsAC = this.Resources.GetStringArray(Resource.Array.Import_Photos);
            using (var dialog = new AlertDialog.Builder(this))
            {
                dialog.SetTitle(this.Resources.GetString(Resource.String.Choose_option));
                dialog.SetItems(colorsAC, (object sender, DialogClickEventArgs args) =>
                {
                    if (args.Which == 0)
                    {
                        Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                        // Names the photo file by the current time in milliseconds.
                        var file = Java.Lang.JavaSystem.CurrentTimeMillis().ToString();
                        // Must run before the next line, which builds App._file inside App._dir.
                        CreateDirectoryForPictures();
                        // App._file is static so that result handling can find the full-size photo
                        // once the camera returns.
                        App._file = new Java.IO.File(App._dir, string.Format(file, Guid.NewGuid()));

                        Android.Net.Uri photoURI;
                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
                        {
                            photoURI = FileProvider.GetUriForFile(this.ApplicationContext,GetString(Resource.String.file_provider_authority),App._file);
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        }
                        else
                        {
                            photoURI = Android.Net.Uri.FromFile(App._file);
                        }
                        // ExtraOutput makes the camera write the full image to this URI rather
                        // than return only a thumbnail.
                        intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, photoURI);
                        StartActivityForResult(intent, CapturePhoto);
                    }
                    else if (args.Which == 1)
                    {
                        Intent intent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                        intent.SetType("image/*");
                        // Wrapped in a chooser so the user picks which gallery app answers.
                        StartActivityForResult(Intent.CreateChooser(intent, this.Resources.GetString(Resource.String.Choose_option)), ImportPhoto);
                    }
                });
                dialog.Show();
            }

        }

        /// <summary>
        /// Places an app-named folder under the shared public Pictures directory. Mkdirs also
        /// creates any missing parent folders, and it is skipped when the folder already exists.
        /// </summary>
        public void CreateDirectoryForPictures()
        {
            // Create a storage directory for the images
            App._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), GetString(Resource.String.app_name));
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        /// <summary>
        /// Loads the rule for today's date, formatted with AppConfig.RecordDateFormat. On a hit it
        /// caches the rule in AppContext.todayCardRule and as JSON under TodayRuleKey, and records
        /// today under PrevScheduledNotificationsDateKey. Nothing is stored when the database file
        /// is absent or the query yields null.
        /// </summary>
        void GetTodayCardFromDB()
        {
            var today = DateTime.Today.ToString(AppConfig.RecordDateFormat);
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var path = System.IO.Path.Combine(folder, AppConstants.APPDB);

            if (System.IO.File.Exists(path))
            {
                try
                {
                    SQLiteAsyncConnection connection = new SQLiteAsyncConnection(path, true);
                    //Get rule for the date.
                    System.Threading.Tasks.Task.Delay(10).ContinueWith(arg =>
                    {
                        // Runs inside a continuation after a short Task.Delay, so the query stays
                        // off the calling thread. The surrounding try/catch covers only opening
                        // the connection and scheduling, not failures inside the continuations.
                        AppContext.dbManager.GetTodayCard(connection, today, true).ContinueWith(task =>
                        {
                            // Result rethrows, wrapped in an AggregateException, if the query task
                            // faulted.
                            var rule = task.Result;
                            if (rule != null)
                            {
                                AppContext.todayCardRule = rule;
                                string ruleString = JsonConvert.SerializeObject(rule);
                                AppContext.userDataHandler.saveStringValue(LocalConstants.TodayRuleKey, ruleString);

                                var date = today;
                                AppContext.userDataHandler.saveStringValue(LocalConstants.PrevScheduledNotificationsDateKey, date);
                            }
                        });
                    });
                }
                catch (SQLiteException)
                {
                    //failed
                }
            }
        }

        /// <summary>
        /// Reads the whole JSON list under RulesListKey, changes it and writes it all back on each
        /// call. A rule whose Date matches a listed entry replaces the first such entry at the same
        /// position, keeping list order; any other rule is appended. A null rule leaves storage
        /// untouched.
        /// </summary>
        public void SaveRuleInOldDaysRulesList(RulesInfo todayRule)
        {
            if (todayRule == null)
                return;
            
            List<RulesInfo> rList = new List<RulesInfo>();
            string strRules = AppContext.userDataHandler.getStringValue(LocalConstants.RulesListKey);
            
            if (!string.IsNullOrEmpty(strRules))
            {
                rList = JsonConvert.DeserializeObject<List<RulesInfo>>(strRules);
                // Null entries are skipped so they cannot match.
                int index = rList.FindIndex(rule => rule != null && rule.Date.Equals(todayRule.Date));
                
                if (index >= 0)
                {
                    //Replace old rule with new rule and save in list.
                    rList.RemoveAt(index);
                    rList.Insert(index, todayRule);
                }
                else
                {
                    //Directly save in list.
                    rList.Add(todayRule);
                }
            }
            else
            {
                rList.Add(todayRule);
            }

            strRules = JsonConvert.SerializeObject(rList);
            AppContext.userDataHandler.saveStringValue(LocalConstants.RulesListKey, strRules);
        }

        /// <summary>
        /// Returns the first saved rule whose Date equals the given string. It returns null when
        /// nothing is stored or nothing matches. The date must be in the same format as the stored
        /// Date values, which is the RecordDateFormat string DemoCardSelectionFragment passes.
        /// </summary>
        public RulesInfo GetRuleFromOldDaysRulesList(string date)
        {
            RulesInfo rule = null;
            string strRules = AppContext.userDataHandler.getStringValue(LocalConstants.RulesListKey);

            if (!string.IsNullOrEmpty(strRules))
            {
                List<RulesInfo> rList = JsonConvert.DeserializeObject<List<RulesInfo>>(strRules);
                int index = rList.FindIndex(rule1 => rule1.Date.Equals(date));

                if (index >= 0)
                {
                    rule = rList[index];
                }
            }
            return rule;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Set on every resume of any subclass, for shared code that reads
            // AppContext.isForeground.
            AppContext.isForeground = true;
        }

        /// <summary>
        /// Only when neither a category nor a background is chosen are both defaults set and saved
        /// as JSON. If just one of them is null, nothing changes.
        /// </summary>
        public void SetDefaultAppBackgroundIfNeeded()
        {
            if (AppContext.selectedBgCategory == null && AppContext.selectedBackground == null)
            {
                AppContext.selectedBgCategory = BGCategoryFactory.GetDefaultCategory(this);
                AppContext.selectedBackground = BGCategoryFactory.GetDefaultBackground(this);

                string serializedBG = JsonConvert.SerializeObject(AppContext.selectedBackground);
                AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, serializedBG);

                string serializedCatg = JsonConvert.SerializeObject(AppContext.selectedBgCategory);
                AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, serializedCatg);
            }
        }

        /// <summary>
        /// A null field does nothing. Otherwise the keyboard is hidden for the window that holds
        /// that field.
        /// </summary>
        public void HideKeyboard(EditText tv)
        {
            if (tv != null)
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(tv.WindowToken, HideSoftInputFlags.None);
            }
        }

        /// <summary>
        /// Returns day, month and year as strings, taken from the parsed value written as
        /// day/month/year; empty or unparsable input falls back to today.
        /// </summary>
        public string[] GetDateParams(string date)
        {
            string[] dateArray = new string[3];
            try
            {
                if (!string.IsNullOrEmpty(date))
                {
                    // Parsing follows the device culture, while output uses the fixed d/M/yyyy
                    // pattern, which drops leading zeros. For example, a value on day 7 of month 3
                    // gives "7", "3" and the four-digit year.
                    var convertedDate = Convert.ToDateTime(date).ToString("d/M/yyyy", CultureInfo.InvariantCulture);
                    var simpleDate = convertedDate.Split(' ')[0];
                    // Written in a fixed day/month/year form, so the parts keep their order and
                    // separator whatever the device's culture.
                    var dates = simpleDate.Split('/');
                    dateArray[0] = dates[0];
                    dateArray[1] = dates[1];
                    dateArray[2] = dates[2];
                }
                else
                {
                    dateArray[0] = DateTime.Now.Day.ToString() ?? "";
                    dateArray[1] = DateTime.Now.Month.ToString() ?? "";
                    dateArray[2] = DateTime.Now.Year.ToString() ?? "";
                }

            }
            catch (Exception)
            {
                // Any parse failure lands here and yields today's parts, the same as empty input.
                dateArray[0] = DateTime.Now.Day.ToString() ?? "";
                dateArray[1] = DateTime.Now.Month.ToString() ?? "";
                dateArray[2] = DateTime.Now.Year.ToString() ?? "";
            }
            return dateArray;
        }

        /// <summary>
        /// The permissions are always requested, and the answer comes to onPermissionsResponse
        /// through OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            //Check permission
            int count = 0;
            // ShouldShowRequestPermissionRationale is false both before a permission was ever
            // requested and after a denial with "don't ask again". So count reaching the array
            // length does not tell those two cases apart.
            foreach (string permission in permissions)
            {
                if (!(ActivityCompat.ShouldShowRequestPermissionRationale(this, permission)))
                {
                    count = count + 1;
                }
            }

            if (count == permissions.Length)
            {
                //No permission called for any of the above mentioned permission earlier.
                //This indicates a first time call for permission and hence system permission dialogs should be shown.
                ActivityCompat.RequestPermissions(this, permissions, requestCode);
            }
            else
            {
                // Denied before: the system asks again, so the caller learns the real answer.
                ActivityCompat.RequestPermissions(this, permissions, requestCode);
            }
        }

        /// <summary>
        /// Empty hook for subclasses. OnRequestPermissionsResult calls it once per answer with the
        /// original request code.
        /// </summary>
        public virtual void onPermissionsResponse(int requestCode, bool isGranted)
        {

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            int count = 0;
            // grantResults lines up index by index with the permissions array.
            foreach (var res in grantResults)
            {
                if (res == Permission.Granted)
                    count = count + 1;
            }

            // Reports granted only when every requested permission was granted; an empty result,
            // as from an interrupted request, is not granted.
            if (permissions.Length > 0 && count == permissions.Length)
            {
                onPermissionsResponse(requestCode, true);
            }
            else
            {
                onPermissionsResponse(requestCode, false);
            }
        }

        /// <summary>
        /// For sponsor name x, the request goes to SponsorLogoURL followed by x.jpg. This activity
        /// is handed to the service as the IImageDownloader.
        /// </summary>
        public void LoadSponsorLogo()
        {
            SponsorImage = BGImageHelper.GetBGImage(this, AppConstants.SponserLogoName);
            if (!string.IsNullOrEmpty(AppContext.SponserName) && SponsorImage == null)
            {
                string BGRUrl = string.Format("{0}{1}.{2}", AppConfig.SponsorLogoURL, (AppContext.SponserName), "jpg");
                ImageDownloadService.DownloadImage(this, BGRUrl);
            }
        }




        /// <summary>
        /// Null data leaves SponsorImage as it was. Otherwise the bytes are saved under
        /// SponserLogoName and read back, so the field and the cached file agree and the next
        /// LoadSponsorLogo finds the file without a download.
        /// </summary>
        public void UpdateResultOnImageDownload(byte[] data)
        {
            if (data != null)
            {
                BGImageHelper.SaveBGImage(data, this, AppConstants.SponserLogoName);
                SponsorImage = BGImageHelper.GetBGImage(this, AppConstants.SponserLogoName);
            }
        }


        /// <summary>
        /// Static holders for the photo flow, shared by all activities; each value lasts until it
        /// is overwritten.
        /// </summary>
        public static class App
        {
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
            public static Bitmap bitmap;
        }
    }
}

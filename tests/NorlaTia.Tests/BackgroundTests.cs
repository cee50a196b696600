/*
 * Checks background choice in Edit Settings, the personal camera or gallery photo, the fallback to
 * the default background and the sponsor logo. Results are read from the Device harness and from
 * preferences stored under LocalConstants keys. Every device test logs in a new user through
 * AccountTests.LogIn, so today's rule is already saved for BGChanges to read. Views are tapped by
 * id or by shown text. A "#n" suffix picks the n-th view with that id, counting from 0: the five
 * category tiles are #0 to #4 and the background rows follow from #5. Images compare as the
 * harness's "bitmap WxH" text.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Droid;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// Backgrounds (Edit Settings → BackgroundActivity), the personal photo, the default background
    /// and the sponsor logo, on the device against the service stand-in.
    /// </summary>
    public class BackgroundTests
    {
        /// <summary>
        /// Creates a new UserDataHandler on each call, so it reads whatever value the app saved
        /// last.
        /// </summary>
        static string Pref(string key) => new UserDataHandler().getStringValue(key);

        static string Text(int id) => Application.Context.GetString(id);

        /// <summary>
        /// Returns the harness's text for the ImageView's image, such as "bitmap 150x150".
        /// </summary>
        static string Image(Device.Device device, string id) => ((ImageView)device.Find(id)).Image;

        /// <summary>A new user logged in, with today's rule loaded.</summary>
        static Device.Device LoggedIn(string folder) => AccountTests.LogIn(TestService.NewUser(), folder);

        /// <summary>
        /// Starts from MainActivity and goes Profile tab, then Edit Settings, then the background
        /// row.
        /// </summary>
        static void OpenBackgrounds(Device.Device device)
        {
            device.Do("tap btnProfile");
            device.Do("tap btnEditSettings");
            device.Do("tap lytBackground");
            Assert.IsType<BackgroundActivity>(device.TopActivity);
        }

        /// <summary>
        /// Throws if today's rule is not saved yet, which LoggedIn rules out.
        /// </summary>
        static int BGChanges() => JsonConvert.DeserializeObject<RulesInfo>(Pref(LocalConstants.TodayRuleKey)).userStatistics.NoOfBGChanged;

        [Fact]
        public void ChosenBackgroundIsDownloadedSavedCountedAndKeptAfterRestart()
        {
            string folder = AppStartTests.NewDataFolder();
            var device = LoggedIn(folder);
            int changes = BGChanges();
            OpenBackgrounds(device);
            var categories = (GridView)device.Find("grid_category");
            // Personal comes fifth, so its tile is appbar_image1#4.
            Assert.Equal(new[] { "Beach", "Mountains", "Sunsets", "Waterfalls", "Personal" },
                Enumerable.Range(0, 5).Select(i => categories.GetChildAt(i).FindViewById<TextView>(Resource.Id.txtCategory).Text));

            device.Do("tap text:Beach");
            // The category rows stay under the background grid: its second row is appbar_image1#6.
            device.Do("tap appbar_image1#6");
            var row = ((GridView)device.Find("grid_background")).GetChildAt(1);
            // The selected row is marked with the outline drawable.
            Assert.Equal(Resource.Drawable.outline, row.BackgroundResource);
            device.Do("tap imgSave");

            Assert.True(device.WaitFor(() => device.TopActivity is EditSettings));
            // "GoldenSand.jpg" is shown as "Goldensand": the extension is dropped and only the
            // first letter stays uppercase.
            Assert.Contains("tvBackground TextView \"Goldensand\"", device.Screen());
            Assert.Equal("bitmap 150x150", Image(device, "image_background"));
            Assert.True(File.Exists(Path.Combine(device.DataFolder, AppConstants.BackgroundImageName)));
            Assert.Equal("Beach", JsonConvert.DeserializeObject<BackgroundCategory>(Pref(LocalConstants.CatgKey)).CName);
            Assert.Equal("GoldenSand.jpg", JsonConvert.DeserializeObject<AppBackground>(Pref(LocalConstants.BackgroundKey)).BGName);
            // One Save counts as exactly one background change in today's statistics.
            Assert.Equal(changes + 1, BGChanges());

            // The choice survives a reboot of the same folder.
            device = Device.Device.Boot(folder);
            device.Do("tap btnProfile");
            device.Do("tap btnEditSettings");
            Assert.Contains("tvBackground TextView \"Goldensand\"", device.Screen());
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void FailedDownloadOfflineAndNothingPickedKeepTheScreenAndBackReturnsToCategories()
        {
            var device = LoggedIn(AppStartTests.NewDataFolder());
            OpenBackgrounds(device);

            // The saved default (GracefulFalls) starts outlined, and the service has no Beach file of that name.
            device.Do("tap text:Beach");
            // Saving the outlined default under Beach tries a download the service cannot serve,
            // so the screen stays open.
            device.Do("tap imgSave");
            Assert.True(device.WaitFor(() => device.Toasts.Contains("Unable to download image. Please try again.")));
            Assert.IsType<BackgroundActivity>(device.TopActivity);

            device.Do("tap btnback");
            Assert.Contains("appbar_title TextView \"All Themes\"", device.Screen());
            // Back returns to the category list. A grid_background that cannot be found counts as
            // hidden.
            Assert.False(device.Find("grid_background")?.IsShown ?? false);

            // A camera photo becomes the Personal category at once, with no single background.
            device.Do("tap text:Personal");
            // Index 0 is Camera, going by the item order checked in the gallery test.
            device.Do("choose 0");
            device.Do("camera");
            Assert.Contains("Personal", Pref(LocalConstants.CatgKey));
            Assert.True(string.IsNullOrEmpty(Pref(LocalConstants.BackgroundKey)));

            // The background preference is now empty, so nothing is outlined and Save has no
            // background to use.
            device.Do("tap text:Beach");
            device.Do("tap imgSave");
            Assert.Contains(Text(Resource.String.msg_no_bg_selected), device.Toasts);

            // #5 is the first background row, right after the five category tiles.
            device.Do("tap appbar_image1#5");
            device.Do("offline");
            device.Do("tap imgSave");
            device.Do("online");
            Assert.Contains(Text(Resource.String.error_internet), device.Toasts);
            Assert.IsType<BackgroundActivity>(device.TopActivity);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void GalleryPhotoIsCommittedBySaveAndShowsOnTheTileAndBehindTheGame()
        {
            var device = LoggedIn(AppStartTests.NewDataFolder());
            OpenBackgrounds(device);
            device.Do("tap text:Personal");
            Assert.Equal(new[] { "Camera", "Gallery" }, ((AlertDialog)device.OpenDialog).Items);
            device.Do("choose 1");
            device.Do("gallery");

            // A gallery photo stores its path at once, but the category stays Waterfalls until
            // Save commits it.
            Assert.Contains("DCIM", Pref(LocalConstants.PersonalCatgImgPathKey));
            Assert.Contains("Waterfalls", Pref(LocalConstants.CatgKey));
            Assert.Equal("bitmap 160x120", Image(device, "appbar_image1#4"));
            device.Do("tap imgSave");
            Assert.True(device.WaitFor(() => device.TopActivity is EditSettings));
            Assert.Contains("tvBackground TextView \"Personal\"", device.Screen());
            Assert.Contains("Personal", Pref(LocalConstants.CatgKey));

            // Leaves Edit Settings and starts a game from the My Biz tab, whose container should
            // draw the same photo.
            device.Do("tap btnCancel2");
            device.Do("tap btnMyBiz");
            Assert.True(device.WaitFor(() => device.Find("myButton") != null));
            device.Do("tap myButton");
            Assert.True(device.WaitFor(() => device.TopActivity is GamePlayActivity && device.Find("parent_container") != null));
            var background = (BitmapDrawable)device.Find("parent_container").Background;
            Assert.Equal("bitmap 160x120", background.Bitmap.ToString());
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void NewUserGetsTheDefaultBackgroundAndAMissingImageFallsBackToIt()
        {
            string folder = AppStartTests.NewDataFolder();
            var device = LoggedIn(folder);
            // A new user starts on Waterfalls with GracefulFalls.jpg.
            Assert.Equal("Waterfalls", JsonConvert.DeserializeObject<BackgroundCategory>(Pref(LocalConstants.CatgKey)).CName);
            Assert.Equal("GracefulFalls.jpg", JsonConvert.DeserializeObject<AppBackground>(Pref(LocalConstants.BackgroundKey)).BGName);

            // A saved choice whose bg.png is gone.
            var handler = new UserDataHandler();
            // Only the name fields are written, and no image for Beach exists in the folder.
            handler.saveStringValue(LocalConstants.CatgKey, "{\"CName\":\"Beach\"}");
            handler.saveStringValue(LocalConstants.BackgroundKey, "{\"BGName\":\"GoldenSand.jpg\"}");
            device = Device.Device.Boot(folder);
            // The start replaces the saved choice with the default.
            Assert.Equal("GracefulFalls.jpg", JsonConvert.DeserializeObject<AppBackground>(Pref(LocalConstants.BackgroundKey)).BGName);
            device.Do("tap btnProfile");
            device.Do("tap btnEditSettings");
            Assert.Contains("tvBackground TextView \"Gracefulfalls\"", device.Screen());
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void ImageStreamsAreDecodedInBothPassesAndSavedFromWhereTheyStand()
        {
            // Booting first sets up the application context and the assets that the decoders read.
            Device.Device.Boot(AppStartTests.NewDataFolder());
            var context = Application.Context;
            byte[] photo;
            // Each decoder gets its own newly opened stream, since decoding reads it forward.
            using (var asset = context.Assets.Open("Thumbnails/Categories/Beach.jpg"))
            {
                Assert.NotNull(BGCategoryFactory.DecodeSampledBitmapFromResource(asset, 50, 50));
            }
            using (var asset = context.Assets.Open("Thumbnails/Categories/Beach.jpg"))
            {
                Assert.NotNull(BitmapHelper.DecodeBitmapFromStream(context, asset, 50, 50));
            }
            using (var asset = context.Assets.Open("Thumbnails/Categories/Beach.jpg"))
            using (var copy = new MemoryStream())
            {
                // Keeps the bytes so the saved file can be compared with them.
                asset.CopyTo(copy);
                photo = copy.ToArray();
            }

            // A stream whose first bytes were already read.
            new NorlaTia.Droid.Utils.BGImageHelper().SavePicture("photo.jpg", new MemoryStream(photo) { Position = 2 });
            string saved = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Orders", "temp", "photo.jpg");
            // SavePicture writes from the stream's current position, so the file holds every byte
            // except the first two.
            Assert.Equal(photo.Skip(2), File.ReadAllBytes(saved));
        }

        [Fact]
        public void SponsorLogoIsDownloadedStoredAndShownInFootersAndOnTheQuestion()
        {
            string folder = AppStartTests.NewDataFolder();
            LoggedIn(folder);
            // With a sponsor name saved, the next start downloads the logo into the data folder
            // and sets SponsorImage on the activity.
            new UserDataHandler().saveStringValue(AppConstants.SponserNameKey, "Zalteto");
            var device = Device.Device.Boot(folder);
            string logo = Path.Combine(device.DataFolder, AppConstants.SponserLogoName);
            Assert.True(device.WaitFor(() => ((BaseActivity)device.TopActivity).SponsorImage != null));
            Assert.True(File.Exists(logo));

            device.Do("tap btnMyBiz");
            Assert.True(device.WaitFor(() => device.Find("myButton") != null));
            // The same stored logo appears in the My Biz footer and later on the question screen.
            Assert.Equal("bitmap 360x640", Image(device, "imgfooterLogo"));
            device.Do("tap myButton");
            Assert.True(device.WaitFor(() => device.Find("btn_play") != null));
            device.Do("tap btn_play");
            Assert.True(device.WaitFor(() => device.Find("iv_sponser") != null));
            Assert.Equal("bitmap 360x640", Image(device, "iv_sponser"));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void UnknownSponsorLeavesNoLogo()
        {
            string folder = AppStartTests.NewDataFolder();
            LoggedIn(folder);
            new UserDataHandler().saveStringValue(AppConstants.SponserNameKey, "Nobody");
            var device = Device.Device.Boot(folder);
            // The 3-unit wait timing out shows that no logo file was written for a name the
            // service doesn't know.
            Assert.False(device.WaitFor(() => File.Exists(Path.Combine(device.DataFolder, AppConstants.SponserLogoName)), 3));
            Assert.Null(((BaseActivity)device.TopActivity).SponsorImage);
        }
    }
}

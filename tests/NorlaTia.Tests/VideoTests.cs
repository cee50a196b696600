using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Droid;
using NorlaTia.Models;
using NorlaTia.Network;
using SQLite;
using Xunit;
using AppContext = NorlaTia.Droid.AppContext;

namespace NorlaTia.Tests
{
    /// <summary>
    /// The video list that the app downloads at start, and the Video tab.
    /// </summary>
    public class VideoTests
    {
        /// <summary>
        /// Rows of a table as another process sees them, so rows left uncommitted do not count.
        /// </summary>
        internal static int Count(Device.Device device, string table)
        {
            using (var db = new SQLiteConnection(Path.Combine(device.DataFolder, AppConstants.APPDB), SQLiteOpenFlags.ReadOnly))
                return db.ExecuteScalar<int>("select count(*) from " + table);
        }

        static Reply Service(int version) => Reply.To(r => VideoDataDownloadService.DownloadVideosData(r, version));

        /// <summary>
        /// A new install whose first start has written its tables, then a signed-up user saved as login saves it and
        /// the app started again: MainActivity opens on the saved user.
        /// </summary>
        internal static Device.Device BootSignedIn(Action<UserDataHandler> save = null)
        {
            string folder = AppStartTests.NewDataFolder();
            var device = Device.Device.Boot(folder);
            int videos = Service(0).As<List<VideoInfo>>().Count;
            Assert.True(device.WaitFor(() => Count(device, "RulesInfo") == 121 && Count(device, "VideoInfo") == videos, 20), "rules and videos: " + Count(device, "RulesInfo") + ", " + Count(device, "VideoInfo") + " of " + videos);
            var prefs = new UserDataHandler();
            prefs.saveStringValue(LocalConstants.UserKey, JsonConvert.SerializeObject(User.SetUserDefaultValues(TestService.NewUser())));
            save?.Invoke(prefs);
            device = Device.Device.Boot(folder);
            Assert.IsType<MainActivity>(device.TopActivity);
            return device;
        }

        /// <summary>
        /// The shown texts of the views with this id, in screen order.
        /// </summary>
        internal static List<string> Texts(Device.Device device, string id)
        {
            var texts = new List<string>();
            for (int i = 0; device.Find(id + "#" + i) is TextView view && view.IsShown; i++)
                texts.Add(view.Text);
            return texts;
        }

        /// <summary>
        /// Waits for the views with this id to show these texts; the tab loads each level off the UI thread.
        /// </summary>
        internal static void Shows(Device.Device device, string id, IEnumerable<string> texts)
        {
            Assert.True(device.WaitFor(() => Texts(device, id).SequenceEqual(texts)), string.Join(", ", Texts(device, id)));
        }

        [Fact]
        public void NewInstallWritesTheServiceVideoListAndItsVersion()
        {
            var device = Device.Device.Boot(AppStartTests.NewDataFolder());
            var service = Service(0);
            var videos = service.As<List<VideoInfo>>();

            // The rules are written at the same time on the same connection; both must be whole.
            Assert.True(device.WaitFor(() => Count(device, "VideoInfo") == videos.Count && Count(device, "RulesInfo") == 121, 20));
            Assert.Equal(service.Code, new UserDataHandler().getIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY));
            using (var db = new SQLiteConnection(Path.Combine(device.DataFolder, AppConstants.APPDB), SQLiteOpenFlags.ReadOnly))
                Assert.Equal(videos.Select(v => v.CategoryCode + v.TypeCode + v.Name + v.URL), db.Table<VideoInfo>().OrderBy(v => v.Id).ToList().Select(v => v.CategoryCode + v.TypeCode + v.Name + v.URL));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public async Task SameVersionOfflineOrAFailedDownloadLeaveTheTableAndVersionAsTheyWere()
        {
            var device = Device.Device.Boot(AppStartTests.NewDataFolder());
            var app = (AppContext)Application.Context;
            var prefs = new UserDataHandler();
            var service = Service(0);
            var videos = service.As<List<VideoInfo>>();
            Assert.True(device.WaitFor(() => Count(device, "VideoInfo") == videos.Count, 20));
            // One row left, so that a rewrite would show.
            await new SQLiteAsyncConnection(Path.Combine(device.DataFolder, AppConstants.APPDB), true).ExecuteAsync("delete from VideoInfo where Id <> ?", videos[0].Id);

            // The same version again.
            var same = Service(service.Code);
            app.UpdateResultAfterDownloadData(same.As<List<VideoInfo>>(), same.Message, same.Code);

            // Offline, and a failed download, with an older version stored.
            prefs.saveIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY, service.Code - 1);
            device.Do("offline");
            app.GetLatestVideosList();
            device.Do("online");

            string url = AppConfig.VideosDataURL;
            AppConfig.VideosDataURL = "http://127.0.0.1:" + TestService.FreePort() + "/getVideos";
            try
            {
                app.GetLatestVideosList();
            }
            finally
            {
                AppConfig.VideosDataURL = url;
            }

            Assert.False(device.WaitFor(() => Count(device, "VideoInfo") != 1 || prefs.getIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY) != service.Code - 1, 3));

            // Online with an older version stored, the list is written again.
            app.GetLatestVideosList();
            Assert.True(device.WaitFor(() => Count(device, "VideoInfo") == videos.Count && prefs.getIntValue(AppConstants.VIDEO_SERVER_FILE_VERSION_KEY) == service.Code));
        }

        [Fact]
        public async Task VideoTabStepsFromCategoriesToTypesToVideosAndBackUp()
        {
            var device = BootSignedIn();
            var videos = Service(0).As<List<VideoInfo>>();
            // A video whose type has more videos, in a category of more types.
            var video = videos.First(v => videos.Count(w => w.TypeCode == v.TypeCode) > 1 && videos.Where(w => w.CategoryCode == v.CategoryCode).Select(w => w.TypeCode).Distinct().Count() > 1);
            var categories = videos.Select(v => v.CategoryCode).Distinct().ToList();
            var types = videos.Where(v => v.CategoryCode == video.CategoryCode).Select(v => v.TypeCode).Distinct().ToList();

            device.Do("tap btnVideo");
            Shows(device, "myButton", categories);
            Assert.Empty(Texts(device, "btnVideoBack"));

            device.Do("tap text:" + video.CategoryCode);
            Shows(device, "tv_header_title", new[] { video.CategoryCode });
            Shows(device, "myButton", types);

            device.Do("tap text:" + video.TypeCode);
            Shows(device, "tv_header_title", new[] { video.TypeCode });
            Shows(device, "myButton", videos.Where(v => v.TypeCode == video.TypeCode).Select(v => v.Name).OrderBy(n => n));

            device.Do("tap text:" + video.Name);
            Assert.Equal(video.URL, device.OutsideIntents.Last().Data.ToString());

            device.Do("tap btnVideoBack");
            Shows(device, "myButton", types);
            device.Do("tap btnVideoBack");
            Shows(device, "myButton", categories);
            Assert.Empty(Texts(device, "btnVideoBack"));

            // Without a video table the tab says so.
            await new SQLiteAsyncConnection(Path.Combine(device.DataFolder, AppConstants.APPDB), true).DropTableAsync<VideoInfo>();
            device.Do("tap btnHelp");
            device.Do("tap btnVideo");
            Assert.True(device.WaitFor(() => device.Toasts.Any(t => t.StartsWith("No videos yet"))));
            Assert.Empty(device.Errors);
        }
    }
}

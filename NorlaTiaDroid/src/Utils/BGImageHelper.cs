/*
 * Saves, loads and deletes image files by name in the app's personal folder, and copies streams
 * into an Orders subfolder. Images are loaded through BitmapHelper, decoded against the device's
 * screen size.
 */
using System;
using System.IO;

using Android.Content;
using Android.Graphics;
using Environment = System.Environment;
using Path = System.IO.Path;

namespace NorlaTia.Droid.Utils
{
    public class BGImageHelper
    {
        public static void SaveBGImage(byte[] data, Context context, string imageName) {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var sdcardPath = Path.Combine(docsPath, imageName);

            // An existing file with the same name is overwritten.
            File.WriteAllBytes(sdcardPath, data);
        }

        public static Bitmap GetBGImage(Context context, string imageName) {
            // A null or empty name returns null, and so does a name with no file behind it.
            if (string.IsNullOrEmpty(imageName)) {
                return null;
            }
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var sdcardPath = Path.Combine(docsPath, imageName);

            if (File.Exists(sdcardPath)) {
                var screenWidthHeight = EnvironmentInfo.GetDeviceWidthHeight(context);

                // The bitmap is decoded against the screen width and height that EnvironmentInfo
                // reports for this device.
                return BitmapHelper.DecodeBitmapFromPath(sdcardPath, screenWidthHeight[0], screenWidthHeight[1]);
            }
            return null;
        }

        public static void DeleteImage(Context context, string imageName) {
            if (string.IsNullOrEmpty(imageName)) {
                return;

            }
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var sdcardPath = Path.Combine(docsPath, imageName);

            // A missing file is ignored, so deleting the same image twice does no harm.
            if (File.Exists(sdcardPath)) {

                File.Delete(sdcardPath);
            }
        }

        public void SavePicture(string name, Stream data, string location = "temp") {
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Files go to Personal/Orders/<location>, with "temp" as the default location.
            docsPath = Path.Combine(docsPath, "Orders", location);
            // CreateDirectory builds any missing folders and does nothing if they already exist.
            Directory.CreateDirectory(docsPath);

            var sdcardPath = Path.Combine(docsPath, name);
            // FileMode.Create replaces an existing file of that name.
            using (var fs = new FileStream(sdcardPath, FileMode.Create)) {
                // The stream is disposed here even though the caller passed it in. All of it, from
                // where it stands, is copied.
                using (data) data.CopyTo(fs);
            }

        }
    }
}

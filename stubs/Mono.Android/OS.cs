// Stand-in for Mono.Android's smaller namespaces that the app calls: Android.OS, Android.Net,
// Android.Media, Android.Provider, Android.Database, Android.Util, Android.Text and
// Android.Manifest. External storage is a folder in the app's data folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        N = 24,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 9 (API 28).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Host.DataFolder, "sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageDirectory, type);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text, string localFile)
        {
            this.text = text;
            LocalFile = localFile;
        }

        /// <summary>The file on this machine that the uri stands for (file: and file-provider uris), or null.</summary>
        public string LocalFile { get; }

        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : text;

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString, uriString.StartsWith("file://") ? uriString.Substring(7) : null);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            // The path goes into the text without percent-encoding, so a space stays a space in
            // ToString. Android's fromFile writes it as %20.
            return new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        }

        internal static Uri ForFile(string uriString, string file)
        {
            return new Uri(uriString, file);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    /// <summary>Reads the orientation tag from a JPEG file's EXIF block.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly int orientation = -1;

        public ExifInterface(string filename)
        {
            var d = File.ReadAllBytes(filename);
            for (int i = 2; i + 4 < d.Length && d[i] == 0xFF && d[i + 1] != 0xDA;)
            {
                int length = (d[i + 2] << 8) | d[i + 3];
                if (d[i + 1] == 0xE1 && i + 10 < d.Length && d[i + 4] == 'E' && d[i + 5] == 'x' && d[i + 6] == 'i' && d[i + 7] == 'f')
                {
                    int tiff = i + 10;
                    bool little = d[tiff] == 'I';
                    Func<int, int> u16 = at => little ? d[at] | (d[at + 1] << 8) : (d[at] << 8) | d[at + 1];
                    Func<int, int> u32 = at => little ? u16(at) | (u16(at + 2) << 16) : (u16(at) << 16) | u16(at + 2);
                    int ifd = tiff + u32(tiff + 4);
                    for (int n = 0, count = u16(ifd); n < count; n++)
                    {
                        int entry = ifd + 2 + 12 * n;
                        if (u16(entry) == 0x0112)
                        {
                            orientation = u16(entry + 8);
                        }
                    }
                    return;
                }
                i += 2 + length;
            }
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            return tag == TagOrientation && orientation >= 0 ? orientation : defaultValue;
        }
    }

    /// <summary>Playing a sound takes no time here: Completion is raised on the UI thread after Start.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public event EventHandler Completion;

        public static MediaPlayer Create(Context context, int resid)
        {
            return Host.ResourceName("Raw", resid) == null ? null : new MediaPlayer();
        }

        /// <summary>
        /// Start also works after Release and raises Completion each time it is called. Android's
        /// player throws IllegalStateException when started after release.
        /// </summary>
        public void Start()
        {
            Host.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>No player resources are held here.</summary>
        public void Release()
        {
        }
    }

    public enum AudioContentType
    {
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        Alarm = 4
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }

        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType)
            {
                attributes.ContentType = contentType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            public AudioAttributes Build() => attributes;
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int GetColumnIndexOrThrow(string columnName);
        bool MoveToFirst();
        string GetString(int columnIndex);
    }

    /// <summary>The one row that a file uri has: its "_data" column is the file's path.</summary>
    class FileCursor : ICursor
    {
        readonly Android.Net.Uri uri;

        public FileCursor(Android.Net.Uri uri)
        {
            this.uri = uri;
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            return columnName == "_data" ? 0 : throw new ArgumentException("column '" + columnName + "' does not exist");
        }

        public bool MoveToFirst() => true;

        public string GetString(int columnIndex) => uri.LocalFile ?? uri.Path;
    }
}

namespace Android.Util
{
    /// <summary>The phone's screen: 1080 x 1920 pixels at density 3.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; } = 1080;

        public int HeightPixels { get; } = 1920;

        public float Density { get; } = 3f;
    }

    public class TypedValue : Java.Lang.Object
    {
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        /// <summary>The text that the HTML shows: tags dropped, line and paragraph breaks kept, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            string text = Regex.Replace(source ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</p>", "\n\n", RegexOptions.IgnoreCase);
            // Whitespace in the source, newlines included, is kept as it stands, so "a\nb" keeps
            // its line break here. Android folds runs of whitespace into one space and gives "a
            // b". No styling spans are kept either.
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return new Spanned(text.TrimEnd('\n'));
        }

        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }
}

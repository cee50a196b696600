// Stand-in for Mono.Android's Android.Graphics: plain bitmaps (width, height and source bytes,
// sizes read from PNG/JPEG headers, no pixels drawn), typefaces, colours and drawables.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height, byte[] source)
        {
            Width = width;
            Height = height;
            Source = source;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>The encoded image the bitmap was decoded from, or null.</summary>
        public byte[] Source { get; }

        public bool IsRecycled { get; private set; }

        public class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }

        public class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Png = new CompressFormat();
        }

        internal static Bitmap Of(int width, int height, byte[] source) => new Bitmap(width, height, source);

        public static Bitmap CreateBitmap(Bitmap src) => new Bitmap(src.Width, src.Height, src.Source);

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, null);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // x and y are not used and nothing checks that the region lies inside the source,
            // where Android throws IllegalArgumentException. Only quarter turns change the size:
            // at other angles the size stays unrotated, where Android gives the bounding box of
            // the rotated region.
            var size = m.Map(width, height);
            return new Bitmap(size.Width, size.Height, source.Source);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Source);

        public void Recycle()
        {
            // Only the flag is set, and the size and source stay usable. Android frees the pixels,
            // and drawing a recycled bitmap throws there.
            IsRecycled = true;
        }

        /// <summary>Writes a blank PNG image of the bitmap's size.</summary>
        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[Width + 1];
                for (int i = 0; i < Height; i++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BigEndian(header, 0, Width);
            BigEndian(header, 4, Height);
            header[8] = 8;
            Chunk(stream, "IHDR", header);
            Chunk(stream, "IDAT", raw.ToArray());
            Chunk(stream, "IEND", new byte[0]);
            return Task.FromResult(true);
        }

        static void BigEndian(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24);
            b[at + 1] = (byte)(value >> 16);
            b[at + 2] = (byte)(value >> 8);
            b[at + 3] = (byte)value;
        }

        static void Chunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BigEndian(chunk, 0, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            BigEndian(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }

        public override string ToString()
        {
            return "bitmap " + Width + "x" + Height;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            return File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            return Decode(data.ToArray(), opts);
        }

        public static Bitmap DecodeResourceStream(Resources res, Android.Util.TypedValue value, Stream stream, Rect pad, Options opts)
        {
            return DecodeStream(stream, pad, opts);
        }

        /// <summary>Bounds only: the image's own size; else a bitmap reduced by InSampleSize. Null when the data is no PNG or JPEG.</summary>
        static Bitmap Decode(byte[] data, Options opts)
        {
            var size = ImageSize(data);
            // GIF, WebP and BMP data, which Android's decoder reads, give null here.
            if (size == null)
            {
                if (opts != null) opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
            // The sample size is used as given, so 3 turns a 900-pixel side into 300. Android
            // rounds it down to a power of two and gives 450.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            int width = Math.Max(1, size.Value.Width / sample), height = Math.Max(1, size.Value.Height / sample);
            if (opts != null)
            {
                opts.OutWidth = opts.InJustDecodeBounds ? size.Value.Width : width;
                opts.OutHeight = opts.InJustDecodeBounds ? size.Value.Height : height;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            return Bitmap.Of(width, height, data);
        }

        internal static (int Width, int Height)? ImageSize(byte[] d)
        {
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                return ((d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19], (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23]);
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
            {
                return null;
            }
            for (int i = 2; i + 9 < d.Length && d[i] == 0xFF;)
            {
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return null;
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class Typeface : Java.Lang.Object
    {
        public string Name { get; private set; }

        /// <summary>The font file must be among the app's assets.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            using (mgr.Open(path))
            {
                return new Typeface { Name = path };
            }
        }
    }

    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red", which Android accepts, throw FormatException here. Other
            // lengths are not rejected: "#FFF" becomes 0x00000FFF with no alpha, where Android
            // throws IllegalArgumentException.
            uint value = Convert.ToUInt32(colorString.TrimStart('#'), 16);
            return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left, Top, Right, Bottom;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(Rect r)
        {
            Left = r.Left;
            Top = r.Top;
            Right = r.Right;
            Bottom = r.Bottom;
        }

        public float Left, Top, Right, Bottom;
    }

    public class Xfermode : Java.Lang.Object
    {
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn = 5
        }
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public Color Color { get; set; }

        public Xfermode SetXfermode(Xfermode xfermode)
        {
            return xfermode;
        }
    }

    /// <summary>Draws nothing: the stand-in's bitmaps have no pixels.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawARGB(int a, int r, int g, int b)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
        }
    }

    /// <summary>Keeps the rotation and scale, which decide the size of a transformed bitmap.</summary>
    public class Matrix : Java.Lang.Object
    {
        float degrees, scaleX = 1, scaleY = 1;

        public void SetScale(float sx, float sy)
        {
            degrees = 0;
            scaleX = sx;
            scaleY = sy;
        }

        public void SetRotate(float degrees)
        {
            this.degrees = degrees;
            scaleX = scaleY = 1;
        }

        public bool PostScale(float sx, float sy)
        {
            scaleX *= sx;
            scaleY *= sy;
            return true;
        }

        internal (int Width, int Height) Map(int width, int height)
        {
            int w = (int)Math.Abs(width * scaleX), h = (int)Math.Abs(height * scaleY);
            // The scale is applied before the quarter-turn swap whatever the call order. After
            // SetRotate(90) and PostScale(2, 1), a 100 x 50 region gives 50 x 200 here, where
            // Android scales after rotating and gives 100 x 100.
            return Math.Abs(degrees % 180) == 90 ? (h, w) : (w, h);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>A bitmap drawable of the image in the stream, or null when it is no image.</summary>
        public static Drawable CreateFromStream(Stream stream, string srcName)
        {
            var bitmap = BitmapFactory.DecodeStream(stream, null, null);
            return bitmap == null ? null : new BitmapDrawable(Resources.Instance, bitmap);
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}

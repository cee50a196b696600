/*
 * Decodes image files and streams into bitmaps scaled down toward a requested size, reads EXIF
 * orientation and turns bitmaps upright, and clips bitmaps to rounded corners.
 * DecodeBitmapFromPath and DecodeBitmapFromStream both decode twice: a bounds-only pass fills the
 * option's OutWidth and OutHeight, CalculateImageSize turns those into a power-of-two sample size,
 * then a full decode uses it. GetPersonalCatgImage ties the pieces together: it reads a stored
 * photo path, decodes it to about the screen size that EnvironmentInfo reports, then rotates it by
 * the orientation read from the same file.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Java.IO;
using Android.Media;
using Android.Net;
using Android.Content.PM;
using Android.App;

namespace NorlaTia.Droid
{
    public static class BitmapHelper
    {


		/// <summary>
		/// Picks the sample size by dividing the shorter side by its requested size, as a plain
		/// integer. For example, 4000x3000 with a request of 1000x1000 gives 3000 / 1000 = 3.
		/// </summary>
		public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
		{
			// First we get the the dimensions of the file on disk
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
			// With InJustDecodeBounds set, this call only fills OutWidth and OutHeight on the
			// options; no pixels are loaded.
			BitmapFactory.DecodeFile(fileName, options);

			// Next we calculate the ratio that we need to resize the image by
			// in order to fit the requested dimensions.
			int outHeight = options.OutHeight;
			int outWidth = options.OutWidth;
			int inSampleSize = 1;

			if (outHeight > height || outWidth > width)
			{
				inSampleSize = outWidth > outHeight
									? outHeight / height
									: outWidth / width;
			}

			// Now we will load the image and have BitmapFactory resize it for us.
			options.InSampleSize = inSampleSize;
			// The bounds flag must be cleared, or the second decode would again yield no bitmap.
			options.InJustDecodeBounds = false;
			Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

			return resizedBitmap;
		}

		public static Bitmap DecodeBitmapFromPath(string path,int reqWidth,int reqHeight)
		{
			BitmapFactory.Options options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			BitmapFactory.DecodeFile(path, options);
			options.InSampleSize = CalculateImageSize(options, reqWidth, reqHeight);
			options.InJustDecodeBounds = false;
			return BitmapFactory.DecodeFile(path, options);
		}

		public static Bitmap DecodeBitmapFromStream(Context context,Stream str, int reqWidth, int reqHeight)
		{
			BitmapFactory.Options options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			// Takes the padding that the decoder reports; the same rectangle is handed to the
			// second decode.
			Rect r = new Rect(-1, -1, -1, -1);
			// The bounds pass reads the stream through, so both passes read one copy in memory.
			var image = new MemoryStream();
			str.CopyTo(image);
			image.Position = 0;
			BitmapFactory.DecodeStream(image, r, options);

			// The bounds pass left the stream at its end, so the position is reset before the real
			// decode.
			options.InSampleSize = CalculateImageSize(options, reqWidth, reqHeight);
			options.InJustDecodeBounds = false;
			image.Position = 0;
			return BitmapFactory.DecodeResourceStream(context.Resources, null, image, r, options);
		}
		/// <summary>
		/// Doubles the sample size while both halved sides, divided by it, still exceed the
		/// request, so the decoded image stays at least as large as the request on one side. For
		/// example, 4000x3000 against 1000x750 gives halves 2000x1500; at 1 both are larger, so it
		/// doubles to 2; at 2, 2000 / 2 = 1000 is not above 1000, so 2 is returned, which decodes
		/// to 2000x1500. Images within the request keep 1.
		/// </summary>
		public static int CalculateImageSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			int actualHeight = options.OutHeight;
			int actualWidth = options.OutWidth;
			int inSampleSize = 1;
			if(actualHeight > reqHeight || actualWidth > reqWidth)
			{
				var halfHeight = actualHeight / 2;
				var halfWidth = actualWidth / 2;
				while(halfHeight / inSampleSize > reqHeight && halfWidth / inSampleSize > reqWidth)
				{
					inSampleSize *= 2;
				}
			}
			return inSampleSize;
		}


		/// <summary>
		/// Queries the content provider for the "_data" column of the given uri and returns the
		/// first row's value.
		/// </summary>
		public static string GetPath(Android.Net.Uri uri, Activity context)
		{
			string[] projection = new[] { "_data" };
			Android.Database.ICursor cursor = context.ManagedQuery(uri, projection, null, null, null);
			int columnIndex = cursor.GetColumnIndexOrThrow("_data");
			cursor.MoveToFirst();
			return cursor.GetString(columnIndex);
		}

		/// <summary>
		/// Returns the EXIF orientation tag, defaulting to Normal when the tag is absent, or 0 if
		/// reading fails; 0 matches no case in RotateBitmap, so that bitmap comes back unchanged.
		/// </summary>
		public static int GetPhotoOrientation(Context context, string imagePath)
		{
			try
			{
				Java.IO.File imageFile = new Java.IO.File(imagePath);
				ExifInterface exif = new ExifInterface(imageFile.AbsolutePath);
				int orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal);
				return orientation;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Normal and unmatched values return the input bitmap itself. On success the input is
		/// recycled and a new bitmap is returned, so callers must use only the result. Running out
		/// of memory, or any other exception, yields null.
		/// </summary>
		public static Bitmap RotateBitmap(Bitmap bitmap, int orientation)
		{
			try
			{
				Bitmap bmRotated = null;
				Matrix matrix = new Matrix();
				switch (orientation)
				{
					case (int)Android.Media.Orientation.Normal:
						return bitmap;
					case (int)Android.Media.Orientation.FlipHorizontal:
						matrix.SetScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Rotate180:
						matrix.SetRotate(180);
						break;
					case (int)Android.Media.Orientation.FlipVertical:
						matrix.SetRotate(180);
						matrix.PostScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Transpose:
						matrix.SetRotate(90);
						matrix.PostScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Rotate90:
						matrix.SetRotate(90);
						break;
					case (int)Android.Media.Orientation.Transverse:
						matrix.SetRotate(-90);
						matrix.PostScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Rotate270:
						matrix.SetRotate(-90);
						break;
					default:
						return bitmap;
				}
				try
				{
					bmRotated = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
					bitmap.Recycle();


				}
				catch (OutOfMemoryException)
				{
					return null;
				}
				return bmRotated;
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Paints a rounded rectangle as a mask, then draws the source with SrcIn so its pixels
		/// remain only where the mask was painted, leaving the corners transparent.
		/// </summary>
		public static Bitmap getRoundedCornerBitmap(Bitmap bitmap, int pixels)
		{
			Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(output);

			int color = unchecked((int)0xff424242);
			Paint paint = new Paint();
			Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
			RectF rectF = new RectF(rect);
			float roundPx = pixels;

			paint.AntiAlias = true;
			// Clears the new canvas to fully transparent, so the area outside the mask stays
			// empty.
			canvas.DrawARGB(0, 0, 0, 0);
			paint.Color = new Android.Graphics.Color(color);
			canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);

			paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
			canvas.DrawBitmap(bitmap, rect, rect, paint);

			return output;
		}

		/// <summary>
		/// Returns null when no path is stored; otherwise the decode result passes straight to
		/// rotation.
		/// </summary>
		public static Bitmap GetPersonalCatgImage(Context _context)
		{
			Bitmap photo = null;
			string photoPath = AppContext.userDataHandler.getStringValue(LocalConstants.PersonalCatgImgPathKey);
			if(!string.IsNullOrEmpty(photoPath))
			{
				int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(_context);

				// Orientation is read from the file before decoding, because the decoded bitmap
				// carries no EXIF data.
				int imageOrientation = GetPhotoOrientation(_context, photoPath);
				photo = DecodeBitmapFromPath(photoPath, widthHeight[0], widthHeight[1]);
				photo = RotateBitmap(photo, imageOrientation);
			}
			return photo;
		}

	}

	public class EnvironmentInfo
	{
		/// <summary>
		/// Returns width and height in dp rather than pixels; for example, 1080 pixels at density
		/// 3.0 gives 360.
		/// </summary>
		public static int[] GetDeviceWidthHeight(Context context)
		{
			int[] info = new int[2];
			DisplayMetrics displayMetrics = context.Resources.DisplayMetrics;
			info[0] = ConvertPixelsToDp(context, displayMetrics.WidthPixels);
			info[1] = ConvertPixelsToDp(context, displayMetrics.HeightPixels);
			return info;
		}

		private static int ConvertPixelsToDp(Context context, float pixelValue)
		{
			int dp = (int)((pixelValue) / context.Resources.DisplayMetrics.Density);
			return dp;
		}

	}
}

/*
 * Builds the lists and images for the background picker from the app's assets: category
 * thumbnails, the thumbnails within one category folder, and the full-screen image of a chosen
 * background. The list methods decode every asset in a folder into a Drawable on the item.
 * SetSelectedBackgroundImage turns a category name into its folder name, then stretches the
 * matching AppBackgrounds image to the device size. If that fails, it switches AppContext and the
 * stored user data to the default category and background. The sampling helpers decode large
 * images at a power-of-two reduced size.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorlaTia.Droid.Utils;
using NorlaTia.Models;

namespace NorlaTia.Droid
{
    public class BGCategoryFactory
    {
        /// <summary>
        /// Makes one entry per file in Thumbnails/Categories, in the order AssetManager lists them.
        /// The entry whose name contains "Personal" is moved to the end and gets the stored
        /// personal image path, which is null if none was saved. If several names match, only the
        /// last one is moved. Example: Beach.jpg, Personal.jpg, Waterfalls.jpg gives Beach,
        /// Waterfalls, Personal.
        /// </summary>
        public static List<BackgroundCategory> GetCategoryBackgroundsList(Context context)
        {
            String personalCatgImgFilePath = AppContext.userDataHandler.getStringValue(LocalConstants.PersonalCatgImgPathKey);
            List<BackgroundCategory> categoryList = new List<BackgroundCategory>();

            Android.Content.Res.AssetManager assets = context.Assets;
            String[] fileNames = assets.List("Thumbnails/Categories");

            int personalCatgIndex = -1;

            for (int i = 0; i < fileNames.Length; i++)
            {
                Drawable d;
                // The using block closes each asset stream once its drawable is decoded.
                using (Stream str = assets.Open("Thumbnails/Categories/" + fileNames[i]))
                    d = Drawable.CreateFromStream(str, null);

                BackgroundCategory catg = new BackgroundCategory();
                catg.CName = fileNames[i];
                catg.CImage = d;
                if (catg.CName.Contains("Personal"))
                {
                    personalCatgIndex = i;
                }
                categoryList.Add(catg);
            }

            // Removing and re-adding the entry puts it last in the list.
            if (personalCatgIndex != -1)
            {
                BackgroundCategory catg = categoryList[personalCatgIndex];
                categoryList.RemoveAt(personalCatgIndex);
                catg.CameraImgPath = personalCatgImgFilePath;
                categoryList.Add(catg);
            }

            return categoryList;
        }

        /// <summary>
        /// categoryName is used as the folder name exactly as given, so callers pass the recased
        /// form, e.g. "Waterfalls".
        /// </summary>
        public static List<AppBackground> GetBackgroundsList(Context context, String categoryName)
        {
            List<AppBackground> bgList = new List<AppBackground>();

            Android.Content.Res.AssetManager assets = context.Assets;
            String[] fileNames = assets.List("Thumbnails/" + categoryName);
            for (int i = 0; i < fileNames.Length; i++)
            {
                Drawable d;
                using (Stream str = assets.Open("Thumbnails/" + categoryName + "/" + fileNames[i]))
                    d = Drawable.CreateFromStream(str, null);

                AppBackground bg = new AppBackground();
                bg.BGName = fileNames[i];
                bg.BGImage = d;
                bgList.Add(bg);
            }

            return bgList;
        }

        /// <summary>
        /// Loads AppBackgrounds/{folder}/{BGName}, stretches it to exactly the device width and
        /// height without keeping its aspect ratio, and stores the Bitmap in background.BGImage. It
        /// returns the same object it was given.
        /// </summary>
        public static AppBackground SetSelectedBackgroundImage(Context context, String categoryName, AppBackground background)
        {

            Android.Content.Res.AssetManager assets = context.Assets;

            try
            {
                // Every ".jpg" is removed, then the name is lowercased and its first letter
                // uppercased: "WATERFALLS.jpg" becomes "Waterfalls". An empty name makes First()
                // throw, which takes the fallback path.
                String catgrName = categoryName.Replace(".jpg", "");
                catgrName = catgrName.ToLower();
                char first = catgrName.First();

                catgrName = first.ToString().ToUpper() + String.Join("", catgrName.Skip(1));
                Drawable d;
                using (Stream str = assets.Open("AppBackgrounds/" + catgrName + "/" + background.BGName))
                    d = Drawable.CreateFromStream(str, null);
                // The cast throws if the decoded drawable is not a bitmap; that also lands in the
                // fallback.
                Bitmap oldBitmap = ((BitmapDrawable)d).Bitmap;

                int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(context);


                // The last argument turns on filtering, which smooths the stretched image.
                Bitmap bitmap = Bitmap.CreateScaledBitmap(oldBitmap, widthHeight[0], widthHeight[1], true);

                // Recycling the source at once frees its native memory before the next decode,
                // unless the scale gave back the source itself, as it does at the same size.
                if (bitmap != oldBitmap)
                    oldBitmap.Recycle();
                oldBitmap = null;

                d = null;


                background.BGImage = bitmap;

                System.GC.Collect();
            }
            catch (Exception e)
            {
                // The fallback selects the default category and background and loads the default
                // image by calling this method again. It then saves both as JSON under
                // BackgroundKey and CatgKey, so later reads of user data find them.
                AppContext.selectedBgCategory = GetDefaultCategory(context);
                AppContext.selectedBackground = GetDefaultBackground(context);
                AppContext.selectedBackground = SetSelectedBackgroundImage(context, AppContext.selectedBgCategory.CName, AppContext.selectedBackground);
                String str1 = JsonConvert.SerializeObject(AppContext.selectedBackground);
                AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, str1);
                String str2 = JsonConvert.SerializeObject(AppContext.selectedBgCategory);
                AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, str2);

                String catgrName = categoryName.Replace(".jpg", "");
                catgrName = catgrName.ToLower();
                char first = catgrName.First();

                catgrName = first.ToString().ToUpper() + String.Join("", catgrName.Skip(1));

                Drawable d;
                // The default image is loaded again and written into the caller's object. The
                // returned background therefore keeps the caller's BGName but shows the default
                // picture.
                using (Stream str = assets.Open("AppBackgrounds/" + AppContext.selectedBgCategory.CName + "/" + AppContext.selectedBackground.BGName))
                    d = Drawable.CreateFromStream(str, null);
                Bitmap oldBitmap = ((BitmapDrawable)d).Bitmap;

                int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(context);


                Bitmap bitmap = Bitmap.CreateScaledBitmap(oldBitmap, widthHeight[0], widthHeight[1], true);

                if (bitmap != oldBitmap)
                    oldBitmap.Recycle();
                oldBitmap = null;

                d = null;

                background.BGImage = bitmap;


            }


            return background;
        }

        /// <summary>
        /// Applies the same folder-name rule as SetSelectedBackgroundImage, but reads from
        /// Thumbnails and scales to 150 by 150. Any exception is swallowed, and null is returned.
        /// </summary>
        public static Bitmap GetSelectedBackgroundThumbnail(Context context, String categoryName, AppBackground background)
        {
            Android.Content.Res.AssetManager assets = context.Assets;
            Bitmap bitmap = null;
            try
            {
                String catgrName = categoryName.Replace(".jpg", "");
                catgrName = catgrName.ToLower();
                char first = catgrName.First();
                catgrName = first.ToString().ToUpper() + String.Join("", catgrName.Skip(1));
                Drawable d;
                using (Stream str = assets.Open("Thumbnails/" + catgrName + "/" + background.BGName))
                    d = Drawable.CreateFromStream(str, null);
                Bitmap oldBitmap = ((BitmapDrawable)d).Bitmap;

                bitmap = Bitmap.CreateScaledBitmap(oldBitmap, 150, 150, true);
                if (bitmap != oldBitmap)
                    oldBitmap.Recycle();

                d = null;

                System.GC.Collect();
            }
            catch (Exception e)
            {
            }

            return bitmap;
        }

        /// <summary>
        /// A null stream gives null. Otherwise the device width and height are passed to
        /// BitmapHelper as the decode bounds.
        /// </summary>
        public static Bitmap GetCategoryBitmap(Context _context, Stream str)
        {
            Bitmap photoModified = null;

            if (str != null)
            {
                int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(_context);
                photoModified = BitmapHelper.DecodeBitmapFromStream(_context, str, widthHeight[0], widthHeight[1]);
            }
            return photoModified;

        }


        /// <summary>
        /// The fallback in SetSelectedBackgroundImage only succeeds while AppBackgrounds/Waterfalls
        /// holds the default background file.
        /// </summary>
        public static BackgroundCategory GetDefaultCategory(Context context)
        {
            BackgroundCategory category = new BackgroundCategory();
            category.CName = "Waterfalls";
            return category;
        }

        public static AppBackground GetDefaultBackground(Context context)
        {
           
            AppBackground bg = new AppBackground();
            bg.BGName = "GracefulFalls.jpg";

            return bg;
        }



        /// <summary>
        /// Example: a 3000 by 4000 image with a 1000 by 1000 request halves to 1500 by 2000. A
        /// factor of 2 still gives 1000 and 750 against the loop test, which fails on the width, so
        /// 2 is returned. An image that already fits returns 1.
        /// </summary>
        public static int CalculateInSampleSize(
            BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) >= reqHeight
                        && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// Reads the caller's stream to its end without closing it. The result is decoded at
        /// 1/InSampleSize of each side, e.g. 4000 by 3000 at 2 gives 2000 by 1500.
        /// </summary>
        public static Bitmap DecodeSampledBitmapFromResource(Stream stream, int reqWidth, int reqHeight)
        {

            // First decode with inJustDecodeBounds=true to check dimensions
            var options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // The first pass reads the stream through, so the image is copied into memory once and
            // each pass reads that copy from the start.
            var image = new MemoryStream();
            stream.CopyTo(image);
            image.Position = 0;
            BitmapFactory.DecodeStream(image, null, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            image.Position = 0;

            return BitmapFactory.DecodeStream(image, null, options);
        }
    }

}

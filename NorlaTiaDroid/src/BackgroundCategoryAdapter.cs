/*
 * Feeds the category grid. Each row shows a category's asset thumbnail and its name up to the
 * first dot. The Personal row swaps in the user's photo, decoded at screen size and rotated
 * upright, and is outlined when Personal is the selected category. After a new photo is chosen,
 * the activity sets selectedCategory, calls LoadPersonalCatgImage and then NotifyDataSetChanged,
 * so the grid redraws with the photo. Taps go through a per-row listener that reads the shared
 * list by position and calls back into the hosting activity, whose casts need it to be a
 * BackgroundActivity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaTia.Droid.Activities;
using NorlaTia.Utils;

using Android.Content.PM;
using Android.Support.V4.App;

using static Android.OS.Build;


namespace NorlaTia.Droid
{
    /// <summary>
    /// Category grid; the Personal tile shows the user's photo in place of its asset thumbnail when
    /// one exists.
    /// </summary>
    public class BackgroundCategoryAdapter : BaseAdapter
    {
        private Activity _context;
        public BackgroundCategory selectedCategory { get; set; }
        private List<BackgroundCategory> list;

        /// <summary>
        /// The decoded user photo is shared by every Personal row. It stays null until a saved path
        /// exists, and a later empty path leaves an earlier bitmap in place.
        /// </summary>
        private Bitmap PersonalCatgBitmap;

        public BackgroundCategoryAdapter(Activity c, List<BackgroundCategory> catList, BackgroundCategory prevSelectedCategory)
        {
            _context = c;
            this.list = catList;

            selectedCategory = prevSelectedCategory;

            // Decoding at construction lets the first draw of the Personal tile show the photo
            // already.
            LoadPersonalCatgImage();

        }

        /// <summary>
        /// Reloads the saved photo path, decodes it at screen size and applies its rotation so the
        /// tile is upright.
        /// </summary>
        public void LoadPersonalCatgImage()
        {
            String personalCatgImgFilePath = AppContext.userDataHandler.getStringValue(LocalConstants.PersonalCatgImgPathKey);
            if (!String.IsNullOrEmpty(personalCatgImgFilePath))
            {

                int[] widthHeight = EnvironmentInfo.GetDeviceWidthHeight(_context);
                // Orientation is read from the file before decoding, and the decoded bitmap is
                // then replaced by what RotateBitmap returns for that rotation.
                var rotation = BitmapHelper.GetPhotoOrientation(_context, personalCatgImgFilePath);
                PersonalCatgBitmap = BitmapHelper.DecodeBitmapFromPath(personalCatgImgFilePath, widthHeight[0], widthHeight[1]);
                PersonalCatgBitmap = BitmapHelper.RotateBitmap(PersonalCatgBitmap, rotation);
            }
        }

        /// <summary>
        /// The row count follows the list passed to the constructor, which is held by reference, so
        /// later changes to that list show after a redraw.
        /// </summary>
        public override int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Rows and the click listener read list directly by position, so nothing in this adapter
        /// goes through this method.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MyViewHolder holder = null;

            View view = convertView;

            if (view != null)
            {
                // A recycled view carries its holder in Tag, which spares the FindViewById
                // lookups; a view whose Tag is not a holder falls through to a fresh inflate.
                holder = view.Tag as MyViewHolder;
            }

            if (holder == null)
            {
                holder = new MyViewHolder();

                view = _context.LayoutInflater.Inflate(Resource.Layout.grid_category_item, null);

                holder.imageView = view.FindViewById<ImageView>(Resource.Id.appbar_image1);

                holder.txtCategory = view.FindViewById<TextView>(Resource.Id.txtCategory);


                view.Tag = holder;
            }

            BackgroundCategory catg = list[position];
            // CImage holds the Drawable that BGCategoryFactory decoded from the asset; this cast
            // requires that type.
            Drawable category = (Drawable)catg.CImage;

            holder.imageView.SetImageDrawable(category);

            // The label is the name up to the first dot, e.g. "Waterfalls.jpg" shows "Waterfalls".
            String[] catgg = catg.CName.Split('.');

            holder.txtCategory.Text = catgg[0];
            // A reused row may carry the Personal tile's outline; it is set again below if it belongs.
            view.SetBackgroundResource(0);

            if (catg.CName.Contains("Personal"))
            {
                // Without a decoded photo, the Personal row keeps its asset thumbnail and gets no
                // outline.
                if (PersonalCatgBitmap != null)
                {
                    holder.imageView.SetImageBitmap(PersonalCatgBitmap);
                   if(selectedCategory != null && selectedCategory.CName.Contains("Personal"))
                    {
                        view.SetBackgroundResource(Resource.Drawable.outline);
                    }
                }

            }


            // A fresh listener on every bind ties a reused row to its current position rather than
            // the one it was first drawn for.
            view.SetOnClickListener(new LocalOnclickListener(position, this));

            return view;
        }

        private class MyViewHolder : Java.Lang.Object
        {
            public ImageView imageView { get; set; }

            public TextView txtCategory { get; set; }
        }

        public class LocalOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            private int position;

            private BackgroundCategoryAdapter adapter;


            public LocalOnclickListener(int pos, BackgroundCategoryAdapter adp)
            {
                position = pos;
                adapter = adp;
            }

            /// <summary>
            /// Personal asks for camera permission, whose grant opens the camera; others open the
            /// thumbnail list. Both record the tapped category on the activity.
            /// </summary>
            public void OnClick(View v)
            {

                // This is the same name test that GetView uses, so the row showing the photo is
                // the one that asks for the camera.
                if (adapter.list[position].CName.Contains("Personal"))
                {
                    ((BaseActivity)adapter._context).RequestPermissions(BaseActivity.PERMISSIONS_CAMERA, BaseActivity.REQUEST_CAMERA);
                }
                else
                {

                    ((BackgroundActivity)adapter._context).LoadBackgroundsListFragment(adapter.list[position]);

                }

                ((BackgroundActivity)adapter._context).selectedCategory = adapter.list[position];
            }
        }



    }
}

/*
 * Backs the grid of backgrounds within one category. Each cell shows the item's Drawable and gets
 * an outline when its BGName matches selectedBackground. That selection starts as
 * AppContext.selectedBackground and changes when a cell is tapped; BackgroundFragment reads it on
 * save. selectedView remembers the outlined cell so the next tap can clear it.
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
using NorlaTia.Droid.Activities;
using NorlaTia.Utils;

namespace NorlaTia.Droid
{
    public class BackgroundAdapter : BaseAdapter
    {
        private Activity _context;
        public AppBackground selectedBackground { get; set; }
        private List<AppBackground> list;
        private View selectedView;

        public BackgroundAdapter(Activity c, List<AppBackground> bgList)
        {
            _context = c;
            this.list = bgList;
            this.selectedBackground = AppContext.selectedBackground;

        }

        public override int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// No item objects are exposed; items are reached through list by position, and the
        /// position serves as the id.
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

            // A recycled view keeps its holder in Tag, so its child lookups are skipped; a view
            // without a holder is inflated anew.
            if (view != null)
            {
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

            AppBackground bg = list[position];
            // BGImage must hold a Drawable, as GetBackgroundsList sets; any other type throws
            // here.
            Drawable image = (Drawable)bg.BGImage;

            holder.imageView.SetImageDrawable(image);
            holder.txtCategory.Visibility = ViewStates.Gone;

            // Matching is by name, so every item sharing the selected BGName is outlined. Other
            // cells have their background cleared, since recycled views may carry an old outline.
            if (selectedBackground != null && bg.BGName.Equals(selectedBackground.BGName))
            {
                view.SetBackgroundResource(Resource.Drawable.outline);
                selectedView = view;
            }
            else
            {
                view.SetBackgroundResource(0);
            }

            // A new listener is attached on each bind, holding the current position and view.
            view.SetOnClickListener(new LocalOnclickListener(position, this, view));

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

            private BackgroundAdapter adapter;

            private View view;


            public LocalOnclickListener(int pos, BackgroundAdapter adp, View selectedview)
            {
                position = pos;
                adapter = adp;
                view = selectedview;
            }

            /// <summary>
            /// The previous outline is cleared and the new one set. NotifyDataSetChanged then
            /// redraws the cells, and GetView reapplies the outline by name.
            /// </summary>
            public void OnClick(View v)
            {

                if (adapter.selectedView != null)
                {
                    adapter.selectedView.SetBackgroundResource(0);
                }

                adapter.selectedBackground = adapter.list[position];
                adapter.selectedView = view;
                adapter.selectedView.SetBackgroundResource(Resource.Drawable.outline);
                adapter.NotifyDataSetChanged();


            }
        }



    }
}

/*
 * Fills a RecyclerView with game categories between one header row and one footer row.
 * GetItemViewType maps each adapter position to a row kind. OnCreateViewHolder inflates the
 * matching layout and holder, and OnBindViewHolder writes the header text, a category title or the
 * sponsor image. A tap on a category button goes from the holder's click handler through OnClick
 * to the ItemClick event, and it carries the adapter position rather than the list index.
 */
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using NorlaTia.Droid.Utils;
using NorlaTia.Models;
using Android.Content;
using NorlaTia.Network;
using Android.Graphics;
using static Android.Support.V7.Widget.RecyclerView;
using Android.Views;
using Plugin.Connectivity;
using Android.Widget;
using Newtonsoft.Json;
using Android.Support.V7.App;

namespace NorlaTia.Droid.Controls
{
    public class GameCategoryAdapter : RecyclerView.Adapter {
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// The adapter reads this list on every count and bind and keeps no copy, so the rows
        /// follow this list object.
        /// </summary>
        public List<GameCategory> gameCategoryList;
        const int TYPE_HEADER = 1;
        const int TYPE_ITEM = 2;
        const int TYPE_FOOTER = 3;
        Context _context;

        string headerDesc;
        public GameCategoryAdapter(List<GameCategory> list, Context context, string desc) {
            gameCategoryList = list;
            _context = context;
            headerDesc = desc;
        }

        public override int ItemCount {
            get {
                return gameCategoryList.Count + 2; // extra two for header and footer
            }
        }

        public override void OnBindViewHolder(ViewHolder holder, int position) {
            if (holder is GameCategoryHeaderViewHolder) {
                var header = holder as GameCategoryHeaderViewHolder;
                header.description.Text = headerDesc;
            } else if (holder is GameCategoryItemViewHolder) {
                var item = holder as GameCategoryItemViewHolder;
                // Item rows sit at positions 1 to Count, so position 1 shows list entry 0. With
                // three categories, positions 1–3 map to entries 0–2.
                item.button.Text = gameCategoryList[position - 1].gcc_title;
            } else {
                var footer = holder as GameCategoryFooterViewHolder;
                // The cast requires the adapter to be built with a BaseActivity context, or
                // binding the footer throws. With no sponsor image, the footer keeps what its
                // layout shows.
                if (((BaseActivity)_context).SponsorImage != null) {
                    footer.imgLogo.SetImageBitmap(((BaseActivity)_context).SponsorImage);

                }
            }
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            if (viewType == TYPE_HEADER) {
                var itemLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_game_header, parent, false);
                GameCategoryHeaderViewHolder vh = new GameCategoryHeaderViewHolder(itemLayoutView);
                return vh;
            } else if (viewType == TYPE_ITEM) {
                var itemLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_list_item, parent, false);
                GameCategoryItemViewHolder vh = new GameCategoryItemViewHolder(itemLayoutView, OnClick);
                return vh;
            } else {
                var footerLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_footer, parent, false);
                GameCategoryFooterViewHolder vh = new GameCategoryFooterViewHolder(footerLayoutView);
                return vh;

            }
        }

        /// <summary>
        /// This receives the holder's LayoutPosition, which counts the header row, so a handler
        /// that wants the category index must subtract one.
        /// </summary>
        void OnClick(int obj) {
            if (ItemClick != null)
                ItemClick(this, obj);
        }

        /// <summary>
        /// With three categories, position 0 is the header, position 4 (Count + 1) is the footer
        /// and positions 1 to 3 are items.
        /// </summary>
        public override int GetItemViewType(int position) {
            if (position == 0)
                return TYPE_HEADER;
            if (position == gameCategoryList.Count + 1)
                return TYPE_FOOTER;
            return TYPE_ITEM;
        }
    }


    public class GameCategoryHeaderViewHolder : RecyclerView.ViewHolder {
        public TextView description { get; set; }
        public GameCategoryHeaderViewHolder(View headerview) : base(headerview) {
            description = headerview.FindViewById<TextView>(Resource.Id.tv_header_desc);
        }
    }

    public class GameCategoryItemViewHolder : RecyclerView.ViewHolder {
        public Button button { get; set; }
        public GameCategoryItemViewHolder(View itemview, Action<int> listener) : base(itemview) {
            button = itemview.FindViewById<Button>(Resource.Id.myButton);
            // LayoutPosition is read when the click happens, not when the holder is created, so a
            // recycled holder reports the row it shows now.
            button.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }

    public class GameCategoryFooterViewHolder : RecyclerView.ViewHolder {
        public ImageView imgLogo { get; set; }
        public GameCategoryFooterViewHolder(View footerview) : base(footerview) {
            imgLogo = footerview.FindViewById<ImageView>(Resource.Id.imgfooterLogo);
        }
    }
}

/*
 * Shows videos in a RecyclerView as text buttons, between a header row and a sponsor footer row.
 * For each position the adapter picks the row kind, inflates the layout with a matching holder and
 * fills it. The header hides its description when none is given. Each item's label comes from the
 * file name or from the type code, as chosen at construction. A button tap passes the holder's
 * layout position through OnClick to ItemClick.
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
    public class VideoAdapter : RecyclerView.Adapter {
        public event EventHandler<int> ItemClick;
        public List<VideoInfo> videosList; // whole story list
        const int TYPE_HEADER = 1;
        const int TYPE_ITEM = 2;
        const int TYPE_FOOTER = 3;
        Context _context;

        string headerDesc;
        bool isShowFileName = false;
        string headerTitle;
        /// <summary>
        /// Both isShowFileName and title are optional. By default, items show TypeCode and the
        /// header title is left as the layout sets it.
        /// </summary>
        public VideoAdapter(List<VideoInfo> list, Context context, string desc, bool isShowFileName = false, string title = "") {
            videosList = list;
            _context = context;
            headerDesc = desc;
            this.isShowFileName = isShowFileName;
            headerTitle = title;
        }

        public override int ItemCount {
            get {
                return videosList.Count + 2; // extra two for header and footer
            }
        }

        public override void OnBindViewHolder(ViewHolder holder, int position) {
            if (holder is HeaderViewHolder) {
                var header = holder as HeaderViewHolder;
                // A null or empty description collapses the view with Gone so it takes no space. A
                // later bind with text makes it visible again.
                if (string.IsNullOrEmpty(headerDesc)) {
                    header.description.Visibility = ViewStates.Gone;
                } else {
                    header.description.Visibility = ViewStates.Visible;
                    header.description.Text = headerDesc;
                }

                // When no title is supplied, the title view keeps its current text, whether that
                // came from the layout or from an earlier bind.
                if (!string.IsNullOrEmpty(headerTitle)) {
                    header.title.Text = headerTitle;
                }
            } else if (holder is ItemViewHolder) {
                var item = holder as ItemViewHolder;
                if (isShowFileName) {
                    // Only the text before the first dot is shown, so "intro.part1.mp4" becomes
                    // "intro". Position - 1 skips the header row.
                    item.button.Text = videosList[position - 1].Name.Split(".")[0];
                    // A single line keeps long names from wrapping inside the button.
                    item.button.SetSingleLine(true);
                }
                 else {
                item.button.Text = videosList[position - 1].TypeCode;
                }

            } else {
                var footer = holder as FooterViewHolder;
                // The context must be a BaseActivity or the cast throws. Without a sponsor image,
                // the footer is left unchanged.
                if (((BaseActivity)_context).SponsorImage != null) {
                    footer.imgLogo.SetImageBitmap(((BaseActivity)_context).SponsorImage);

                }
            }
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            if (viewType == TYPE_HEADER) {
                var itemLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_header, parent, false);
                HeaderViewHolder vh = new HeaderViewHolder(itemLayoutView);
                return vh;
            } else if (viewType == TYPE_ITEM) {
                var itemLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_textonlyitem, parent, false);
                ItemViewHolder vh = new ItemViewHolder(itemLayoutView, OnClick);
                return vh;
            } else {
                var footerLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_footer, parent, false);
                FooterViewHolder vh = new FooterViewHolder(footerLayoutView);
                return vh;

            }
        }

        void OnClick(int obj) {
            if (ItemClick != null)
                ItemClick(this, obj);
        }

        /// <summary>
        /// Position 0 is the header, videosList.Count + 1 is the footer and everything between is
        /// an item. An empty list gives only the header at 0 and the footer at 1.
        /// </summary>
        public override int GetItemViewType(int position) {
            if (position == 0)
                return TYPE_HEADER;
            if (position == videosList.Count + 1)
                return TYPE_FOOTER;
            return TYPE_ITEM;
        }
    }

    public class ItemViewHolder : RecyclerView.ViewHolder {
        public Button button { get; set; }
        public ItemViewHolder(View itemview, Action<int> listener) : base(itemview) {
            button = itemview.FindViewById<Button>(Resource.Id.myButton);
            // The listener gets the layout position, which includes the header, so the first video
            // reports 1.
            button.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }

    public class HeaderViewHolder : RecyclerView.ViewHolder {
        public TextView title { get; set; }
        public TextView description { get; set; }
        public HeaderViewHolder(View headerview) : base(headerview) {
            description = headerview.FindViewById<TextView>(Resource.Id.tv_header_desc);
            title = headerview.FindViewById<TextView>(Resource.Id.tv_header_title);
        }
    }

    public class FooterViewHolder : RecyclerView.ViewHolder {
        public ImageView imgLogo { get; set; }
        public FooterViewHolder(View footerview) : base(footerview) {
            imgLogo = footerview.FindViewById<ImageView>(Resource.Id.imgfooterLogo);
        }
    }
}

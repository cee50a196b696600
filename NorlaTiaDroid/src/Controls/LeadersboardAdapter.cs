/*
 * Shows a leaderboard list, one row per GameStats entry, followed by a single footer row.
 * GetItemViewType compares the position with the list size, and OnCreateViewHolder inflates the
 * leader row layout or the footer layout to match. OnBindViewHolder then fills each row with a
 * name and score, or fills the footer with the sponsor image held by the hosting BaseActivity and,
 * when user stats were passed in, the coin image and current level text. The list, context and
 * stats are all taken once in the constructor.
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
    /// <summary>
    /// There is no header here. Leaders are at 0..Count-1, so positions map directly to list
    /// indexes, and the footer is at Count.
    /// </summary>
    public class LeadersboardAdapter : RecyclerView.Adapter {
        public event EventHandler<int> ItemClick;
        public List<GameStats> leadersList;
        const int TYPE_HEADER = 1;
        const int TYPE_ITEM = 2;
        const int TYPE_FOOTER = 3;
        Context _context;

        string headerDesc;
        /// <summary>
        /// Stats of the current user, used only when binding the footer; null is allowed.
        /// </summary>
        GameStats gameStats;
        public LeadersboardAdapter(List<GameStats> list, Context context, string desc,GameStats gameStats) {
            leadersList = list;
            _context = context;
            headerDesc = desc;
            this.gameStats = gameStats;
        }

        public override int ItemCount {
            get {
                // An empty list still shows the footer, with the user's own stats.
                return leadersList.Count + 1; // extra one for  footer
            }
        }

        public override void OnBindViewHolder(ViewHolder holder, int position) {
            if (holder is LeadersboardItemViewHolder) {
                var item = holder as LeadersboardItemViewHolder;
                // The position is the list index because no row comes before the leaders, so with
                // 3 leaders positions 0 to 2 bind leadersList[0] to leadersList[2], and position 3
                // is the footer.
                item.tvUserName.Text = leadersList[position].name;
                // The score is appended to a fixed label, so a total_score of 40 shows as "Scores:
                // 40".
                item.tvUserScore.Text = "Scores: " + leadersList[position].total_score;
            } else {
                var footer = holder as LeadersboardFooterViewHolder;
                // The context must be a BaseActivity or this cast throws; with no sponsor image
                // loaded, the logo from the layout stays.
                if (((BaseActivity)_context).SponsorImage != null) {
                    footer.imgLogo.SetImageBitmap(((BaseActivity)_context).SponsorImage);

                }
                // With no stats, the coin and level views keep their layout defaults.
                if(gameStats!=null){
                    footer.txtGameStats.Visibility = ViewStates.Visible;
                    footer.txtGameStats.Gravity = GravityFlags.Left;
                    footer.txtGameStats.Text = "You are getting closer to the prize and the Midas Touch!";

                    // The coin picture and the level text are both derived from the same stats
                    // object, so they always describe the same level.
                    MyBizGameUtils.SetCoinImage(gameStats, footer.imgCoin);

                    footer.txtUserCurrentLevelDetail.Visibility = ViewStates.Visible;
                    footer.txtUserCurrentLevelDetail.Text = MyBizGameUtils.GetUserCurrentLevelDesc(gameStats);
                }
            }
        }

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            // Only the item type gets an item row. Any other view type builds the footer.
            if (viewType == TYPE_ITEM) {
                var itemLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_leadersboard, parent, false);
                LeadersboardItemViewHolder vh = new LeadersboardItemViewHolder(itemLayoutView, OnClick);
                return vh;
            } else {
                var footerLayoutView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_leadersboard_footer, parent, false);
                LeadersboardFooterViewHolder vh = new LeadersboardFooterViewHolder(footerLayoutView);
                return vh;

            }
        }

        /// <summary>
        /// Raises ItemClick with the given position, or does nothing when no handler is subscribed.
        /// </summary>
        void OnClick(int obj) {
            if (ItemClick != null)
                ItemClick(this, obj);
        }

        public override int GetItemViewType(int position) {
                        
            // The footer is the row whose position equals the list count; with an empty list,
            // ItemCount is 1 and position 0 is the footer, while every other position is a leader
            // row.
            if (position == leadersList.Count)
                return TYPE_FOOTER;
            return TYPE_ITEM;
        }
    }


    public class LeadersboardItemViewHolder : RecyclerView.ViewHolder {
        public TextView tvUserName { get; set; }
        public TextView tvUserScore { get; set; }
        /// <summary>
        /// The listener is accepted but never attached, so leader rows raise no ItemClick.
        /// </summary>
        public LeadersboardItemViewHolder(View itemview, Action<int> listener) : base(itemview) {
            tvUserName = itemview.FindViewById<TextView>(Resource.Id.atvUserName);
            tvUserScore = itemview.FindViewById<TextView>(Resource.Id.atvUserScores);
        }
    }

    public class LeadersboardFooterViewHolder : RecyclerView.ViewHolder {
        public ImageView imgLogo { get; set; }
        public ImageView imgCoin { get; set; }
        public TextView txtGameStats { get; set; }
        public TextView txtUserCurrentLevelDetail { get; set; }

        /// <summary>
        /// The binding code uses these views without null checks, so the footer layout must contain
        /// each of these ids.
        /// </summary>
        public LeadersboardFooterViewHolder(View footerview) : base(footerview) {
            imgLogo = footerview.FindViewById<ImageView>(Resource.Id.imgfooterLogo);
            imgCoin = footerview.FindViewById<ImageView>(Resource.Id.img_user_level_coin);
            txtGameStats = footerview.FindViewById<TextView>(Resource.Id.tv_footer_gameinstructions);
            txtUserCurrentLevelDetail = footerview.FindViewById<TextView>(Resource.Id.txt_user_Current_level_desc);
        }
    }
}

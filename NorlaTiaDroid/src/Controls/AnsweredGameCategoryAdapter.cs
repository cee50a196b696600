/*
 * Feeds a RecyclerView with a header row, one row per answered category and a footer row.
 * GetItemViewType maps each position to a row kind, OnCreateViewHolder inflates the matching
 * layout and holder, and OnBindViewHolder fills it in. The header shows the count description,
 * each item shows its title and answered-of-total counts, and the footer shows the hosting
 * activity's sponsor image when one is set. Taps on item rows go from the item holder through
 * OnClick to the ItemClick event, carrying the row's adapter position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NorlaTia.Models;

namespace NorlaTia.Droid.Controls
{
    public class AnsweredGameCategoryAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        public List<AnsweredCategory> answeredCategoryList;
        /// <summary>
        /// View type codes returned by GetItemViewType and matched again in OnCreateViewHolder to
        /// choose a layout.
        /// </summary>
        const int TYPE_HEADER = 1,
           TYPE_ITEM = 2, TYPE_FOOTER = 3;
        private Context _context;
        private string headerDesc;
        private string countDescription;
        public event EventHandler<int> ItemClick;

        public AnsweredGameCategoryAdapter(List<AnsweredCategory> list, Context context, string desc,string countDesc)
        {
            answeredCategoryList = list;
            _context = context;
            headerDesc = desc;
            countDescription = countDesc;

        }

        public override int ItemCount
        {
            // Two extra positions hold the header and footer, so 3 categories give 5 positions, 0
            // through 4.
            get { return answeredCategoryList.Count + 2; }
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            
            if (holder is AnsweredGameCategoryHeaderViewHolder)
            {

                var categoryholder = holder as AnsweredGameCategoryHeaderViewHolder;
                // The header shows countDescription, left-aligned, in its description view.
                categoryholder.description.Gravity = GravityFlags.Left;

                categoryholder.description.Text = countDescription;


            }
            else if (holder is AnsweredGameCategoryItemViewHolder)
            {
                var categoryholder = holder as AnsweredGameCategoryItemViewHolder;
                // Positions are shifted by one because position 0 is the header, so position 1
                // binds list element 0.
                categoryholder.txtCategoryTitle.Text = answeredCategoryList[position - 1].gcc_title;

                var model = answeredCategoryList[position - 1];

                // A category with 4 answers and questions_count 10 shows "4 of 10 questions are
                // answered".
                categoryholder.txtQuestionCount.Text = model.answers.Count.ToString() + " of " + model.questions_count.ToString() + " questions are answered";
                return;
            }
            else
            {
                // Any holder that is neither a header nor an item holder is bound as the footer.
                var footerholder = holder as AnsweredGameCategoryFooterViewHolder;

                // The sponsor image is read from the context as a BaseActivity; when it is null
                // the logo is left untouched.
                if ((_context as BaseActivity).SponsorImage != null)
                {
                    footerholder.imgLogo.SetImageBitmap((_context as BaseActivity).SponsorImage);

                }
            }
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == TYPE_HEADER)
            {
                var layoutView2 = LayoutInflater.From(parent.Context)
                                            .Inflate(Resource.Layout.row_headeranswered_category, parent, false);
                var vh = new AnsweredGameCategoryHeaderViewHolder(layoutView2);
                return vh;

            }
            else if (viewType == TYPE_ITEM)
            {
                var layoutView2 = LayoutInflater.From(parent.Context)
                                            .Inflate(Resource.Layout.row_answeredcategory, parent, false);
                // Item holders get OnClick as their listener, so their taps are raised as
                // ItemClick.
                AnsweredGameCategoryItemViewHolder vh2 = new AnsweredGameCategoryItemViewHolder(layoutView2, OnClick);
                return vh2;
            }
            else
            {
                var layoutView = LayoutInflater.From(parent.Context)
                                           .Inflate(Resource.Layout.row_footer, parent, false);
                var vh3 = new AnsweredGameCategoryFooterViewHolder(layoutView);
                return vh3;
            }
        }


        private void OnClick(int obj)
        {
            // With no subscribers the tap is dropped. The value passed on is the layout position,
            // which counts the header, so subscribers must subtract one to index
            // answeredCategoryList.
            if (ItemClick != null)
                ItemClick(this, obj);
        }


        public override int GetItemViewType(int position)
        {
            // With 3 categories, position 0 is the header, positions 1 to 3 are items and position
            // 4 is the footer.
            if (position == 0)
            {
                return TYPE_HEADER;
            }
            else if (position == answeredCategoryList.Count + 1)
            {
                return TYPE_FOOTER;
            }
            else

                return TYPE_ITEM;
        }
    }

    public class AnsweredGameCategoryHeaderViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView description { get; set; }
        public TextView gameQuestCountDescription { get; set; }
        public AnsweredGameCategoryHeaderViewHolder(View headerview) : base(headerview)
        {

            description = headerview.FindViewById<TextView>(Resource.Id.txtUtilisationLabel);
            gameQuestCountDescription = headerview.FindViewById<TextView>(Resource.Id.txtCountDescription);

        }
    }

    public class AnsweredGameCategoryItemViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView txtCategoryTitle { get; set; }
        public TextView txtQuestionCount { get; set; }

        public AnsweredGameCategoryItemViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            txtCategoryTitle = itemview.FindViewById<TextView>(Resource.Id.txtCategoryTitle);
            txtQuestionCount = itemview.FindViewById<TextView>(Resource.Id.txtQuestionCount);
            // LayoutPosition is read when the click happens, not when the holder is built, so a
            // recycled holder reports the row it currently shows.
            itemview.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }

    public class AnsweredGameCategoryFooterViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public ImageView imgLogo { get; set; }

        public AnsweredGameCategoryFooterViewHolder(View footerview) : base(footerview)
        {
            imgLogo = footerview.FindViewById<ImageView>(Resource.Id.imgfooterLogo);
        }
    }
}

/*
 * Builds the Help tab by inflating one row per heading from HelpTextManager into a vertical
 * layout. Each row shows the description at the same index, rendered from HTML.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace NorlaTia.Droid
{
    /// <summary>
    /// The Help tab: each heading with its text.
    /// </summary>
    public class HelpFragment : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View parentView = inflater.Inflate(Resource.Layout.fragment_help, container, false);
            LinearLayout lytHelp = parentView.FindViewById<LinearLayout>(Resource.Id.lytHelp);

            HelpTextManager helpTextManager = new HelpTextManager();
            var headings = helpTextManager.GetHeadingsList();
            var descriptions = helpTextManager.GetHelpDescriptionList();
            // Headings and descriptions are paired by index. Because the loop runs over the
            // headings, the description list needs at least as many entries. Rows are inflated
            // without being attached and then added, which keeps the layout parameters of the
            // parent.
            for (int i = 0; i < headings.Count; i++)
            {
                View row = inflater.Inflate(Resource.Layout.row_help, lytHelp, false);
                row.FindViewById<TextView>(Resource.Id.tvHelpHeading).Text = headings[i];
                row.FindViewById<TextView>(Resource.Id.tvHelpText).SetText(Html.FromHtml(descriptions[i]), TextView.BufferType.Spannable);
                lytHelp.AddView(row);
            }
            return parentView;
        }
    }
}

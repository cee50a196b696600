/*
 * Shows the title of selectedGameCategory over the personal category photo or the chosen
 * background, and its play button hands control to the parent GamePlayCardsFragment.
 * selectedGameCategory must be set before the view is created.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using NorlaTia.Models;

namespace NorlaTia.Droid.Fragments.GameFragments
{
    /// <summary>
    /// The category's title card; play starts the game in the parent GamePlayCardsFragment.
    /// </summary>
    public class GameCategoryTitleFragment : BaseFragment
    {
        public GameCategory selectedGameCategory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View parentView = inflater.Inflate(Resource.Layout.game_category_title, container, false);
            SetParentContainerBG(Activity, parentView.FindViewById<LinearLayout>(Resource.Id.parent_container), PersonalCatgBitmap);
            SetCardTextWithProperties(parentView.FindViewById<TextView>(Resource.Id.tv_category_title), selectedGameCategory.gcc_title);
            // The cast assumes this fragment is a child of GamePlayCardsFragment; hosted anywhere
            // else, the click throws.
            parentView.FindViewById<Button>(Resource.Id.btn_play).Click += delegate
            {
                ((GamePlayCardsFragment)ParentFragment).StartGame();
            };
            return parentView;
        }
    }
}

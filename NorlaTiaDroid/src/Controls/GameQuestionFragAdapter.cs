/*
 * Supplies the pages of the question game to a ViewPager from a list of fragments given by the
 * caller, indexed by position.
 */
using System.Collections.Generic;

using Android.Support.V4.App;

using Java.Lang;
using NorlaTia.Models;

namespace NorlaTia.Droid.Controls
{
    public class GameQuestionFragAdapter : FragmentPagerAdapter {
        FragmentManager fragmentManager;
        List<BaseFragment> fragmentsList = new List<BaseFragment>();

        public GameQuestionFragAdapter(FragmentManager fm, List<BaseFragment> frgList) : base(fm) {
            fragmentManager = fm;
            fragmentsList = frgList;
        }

        public override int Count {
            get {
                // A null list yields zero pages instead of throwing.
                if (fragmentsList != null)
                    return fragmentsList.Count;
                return 0;
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position) {
            return (fragmentsList[position]);
        }

        public override int GetItemPosition(Object @object) {
            // Because every page is reported as gone, the pager treats each page as changed
            // whenever the data set is notified.
            return PositionNone; // to reload fragment
        }
    }
}

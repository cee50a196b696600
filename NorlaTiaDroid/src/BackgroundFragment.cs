using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaTia.Utils;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Grid of thumbnails for one category; selectedCategory must be set before the view is
    /// created.
    /// </summary>
    public class BackgroundFragment : Android.App.Fragment
    {
        private View parentView;

        private GridView grid;

        public List<AppBackground> bgList;

        public AppBackground selectedBackground { get; set; }

        public BackgroundCategory selectedCategory { get; set; }

        public BackgroundAdapter adapter;

        public BackgroundAdapter adapter1 { get => adapter; set => adapter = value; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.fragment_background, container, false);

            initViews();
            return parentView;
        }

        private void initViews()
        {
            grid = parentView.FindViewById<GridView>(Resource.Id.grid_background);

            // Thumbnails are read from the assets folder named by the category, so CName is cut
            // at the first dot and recased to the folder name, e.g. "WATERFALLS.jpg" becomes
            // "Waterfalls"; an empty CName throws in First().
            string catName = selectedCategory.CName.Split('.')[0].ToLower();
            char letter = catName.First();
            selectedCategory.CName = letter.ToString().ToUpper() + string.Join("", catName.Skip(1));
            bgList = BGCategoryFactory.GetBackgroundsList(Activity, selectedCategory.CName);

            adapter = new BackgroundAdapter(Activity, bgList);
            grid.Adapter = adapter;

        }

        /// <summary>
        /// Returns false and shows a toast when nothing is picked; otherwise loads the full-size
        /// image and stores background and category both in AppContext and in user data.
        /// </summary>
        public bool isBackgroundSave()
        {
            adapter1 = (BackgroundAdapter)grid.Adapter;
            AppBackground background = adapter1.selectedBackground;
            if (background == null)
            {
                Toast.MakeText(Activity, Resource.String.msg_no_bg_selected, ToastLength.Short).Show();
                return false;
            }
            // Replaces the thumbnail drawable with a screen-size bitmap before serializing.
            background = BGCategoryFactory.SetSelectedBackgroundImage(this.Activity, selectedCategory.CName, background);
            AppContext.selectedBackground = background;
            String value = Newtonsoft.Json.JsonConvert.SerializeObject(background);
            AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, value);
            AppContext.selectedBgCategory = selectedCategory;
            // The category image is dropped before saving, on the live selectedCategory as well.
            selectedCategory.CImage = null;
            AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, Newtonsoft.Json.JsonConvert.SerializeObject(selectedCategory));

            return true;
        }
    }
}

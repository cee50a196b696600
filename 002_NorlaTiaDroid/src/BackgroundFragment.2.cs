using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using NorlaTia.Delegates;
using NorlaTia.Network;
using NorlaTia.Droid.Utils;
using Plugin.Connectivity;
using static Android.Widget.AdapterView;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Lets the user pick a background from one category; selectedCategory must be set before the
    /// view is created.
    /// </summary>
    public class BackgroundFragment : Fragment
    {
        View parentView;
        GridView grid;
        public List<AppBackground> bgList;
        public BackgroundAdapter adapter;
        public BackgroundCategory selectedCategory { get; set; }
        public AppBackground selectedBackground { get; set; }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.FragmentBackground, container, false);
            initViews();
            return parentView;
        }

        void initViews()
        {
            RelativeLayout commitBtn = parentView.FindViewById<RelativeLayout>(Resource.Id.done_btn_background);
            commitBtn.Click += (object sender, EventArgs e) => { };
            grid = parentView.FindViewById<GridView>(Resource.Id.grid_background);

            // The category name is cut at the first dot and recased so the first letter is upper
            // and the rest lower, e.g. "NATURE.png" becomes "Nature"; an empty CName throws in
            // First().
            var splitName = selectedCategory.CName.Split('.');
            string catName = splitName[0].ToLower();
            char letter = catName.First();
            catName = letter.ToString().ToUpper() + string.Join("", catName.Skip(1));

            bgList = BGCategoryFactory.GetBackgroundsList(Activity, catName);
            adapter = new BackgroundAdapter(Activity, bgList);
            grid.Adapter = adapter;
        }

        /// <summary>
        /// Returns false and shows a toast when no grid item was picked; otherwise stores
        /// background and category both in AppContext and in user data.
        /// </summary>
        public bool isBackgroundSave()
        {
            AppBackground bg = adapter.selectedBackground;
            if (bg == null)
            {
                Toast.MakeText(Activity, Resource.String.BGerrorMessageEng, ToastLength.Long).Show();
                return false;
            }
            // The image is nulled on the shared object before serializing so the saved JSON
            // carries no bitmap data; the in-memory selection loses its image too.
            AppContext.selectedBackground = bg;
            bg.BGImage = null;
            string serializedBG = JsonConvert.SerializeObject(bg);
            AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, serializedBG);
            AppContext.selectedBgCategory = selectedCategory;
            // Same as for the background: the category image is dropped before saving, on the live
            // selectedCategory as well.
            selectedCategory.CImage = null;
            string serializedCatg = JsonConvert.SerializeObject(selectedCategory);
            AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, serializedCatg);
            return true;
        }
    }

}

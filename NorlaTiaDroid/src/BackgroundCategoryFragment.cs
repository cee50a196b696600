/*
 * Shows the background categories in a grid. The list is built from the category assets when the
 * view is created, and the adapter marks the current AppContext.selectedBgCategory. The activity
 * reaches the public adapter to update the personal category image and calls isCategorySave when
 * save is pressed in the category step.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorlaTia.Utils;

namespace NorlaTia.Droid
{
    public class BackgroundCategoryFragment : Android.App.Fragment
    {
        private View parentView;

        private GridView grid;

        private List<BackgroundCategory> CatgList;

        public BackgroundCategoryAdapter adapter;

        public BackgroundCategory selectedCategory { get; set; }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.fragment_background_category, container, false);

            initViews();
            return parentView;
        }

        private void initViews()
        {
            grid = parentView.FindViewById<GridView>(Resource.Id.grid_category);

            // All category thumbnails are decoded again each time the view is created.
            CatgList = BGCategoryFactory.GetCategoryBackgroundsList(Activity);

            adapter = new BackgroundCategoryAdapter(Activity, CatgList, AppContext.selectedBgCategory);
            grid.Adapter = adapter;
        }

        /// <summary>
        /// Reads the selection from the adapter. With none, it shows a toast and returns false.
        /// Otherwise it makes the category current, saves it under CatgKey and clears the
        /// background in memory and in storage, so the category is used without a specific
        /// background.
        /// </summary>
        public bool isCategorySave()
        {
            BackgroundCategory category = adapter.selectedCategory;
            if (category == null)
            {
                Toast.MakeText(Activity, Resource.String.msg_no_cat_selected, ToastLength.Long).Show();
                return false;
            }

            AppContext.selectedBgCategory = category;
            String value = JsonConvert.SerializeObject(category);
            AppContext.userDataHandler.saveStringValue(LocalConstants.CatgKey, value);
            AppContext.selectedBackground = null;
            AppContext.userDataHandler.saveStringValue(LocalConstants.BackgroundKey, null);

            return true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}

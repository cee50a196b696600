/*
 * Browses the local video table in three levels on one RecyclerView. The level is held in
 * selectedCategory and selectedType: both null means categories, a category alone means that
 * category's video types, and both set means one type's videos. Each loader queries through the
 * single connection opened in OnCreateView. It then installs a new adapter on the UI thread, and
 * that adapter's click callback loads the next level down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NorlaTia.Droid.Controls;
using NorlaTia.Models;
using SQLite;

namespace NorlaTia.Droid.Fragments
{
    /// <summary>
    /// The Video tab, from the local video table: categories, then a category's video types, then
    /// a type's videos; a video opens its address. Back steps up one level.
    /// </summary>
    public class VideoSelectionFragment : Android.Support.V4.App.Fragment
    {
        RecyclerView rvVideos;
        TextView btnVideoBack;
        SQLiteAsyncConnection connection;
        string selectedCategory;
        string selectedType;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View parentView = inflater.Inflate(Resource.Layout.fragment_videos, container, false);
            rvVideos = parentView.FindViewById<RecyclerView>(Resource.Id.rvVideos);
            rvVideos.SetLayoutManager(new LinearLayoutManager(Activity));
            btnVideoBack = parentView.FindViewById<TextView>(Resource.Id.btnVideoBack);
            btnVideoBack.Click += delegate
            {
                // From a type's videos, Back reloads the category's types. From the types it
                // returns to the categories, where Back is hidden.
                if (selectedType != null)
                    LoadCategoryVideos(selectedCategory);
                else
                    LoadCategories();
            };

            connection = new SQLiteAsyncConnection(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), AppConstants.APPDB), true);
            LoadCategories();
            return parentView;
        }

        void LoadCategories()
        {
            selectedCategory = null;
            selectedType = null;
            btnVideoBack.Visibility = ViewStates.Gone;
            AppContext.dbManager.GetDistinctVideoCategoryNames(connection).ContinueWith(task => Activity.RunOnUiThread(() =>
            {
                // On a null result the toast is shown and the list keeps whatever adapter it
                // already had.
                if (task.Result == null)
                {
                    Toast.MakeText(Activity, "No videos yet. Please try again when you are online.", ToastLength.Long).Show();
                    return;
                }
                // Category names are wrapped in VideoInfo with the name in TypeCode, so the same
                // adapter can list them and the click handler can read the name back.
                var categories = task.Result.Select(name => new VideoInfo { TypeCode = name }).ToList();
                ShowVideos(categories, false, "", video => LoadCategoryVideos(video.TypeCode));
            }));
        }

        void LoadCategoryVideos(string category)
        {
            selectedCategory = category;
            selectedType = null;
            btnVideoBack.Visibility = ViewStates.Visible;
            AppContext.gameDBManager.GetSelectedCategoryDistinctVideos(connection, category).ContinueWith(task => Activity.RunOnUiThread(() =>
            {
                // Unlike the top level, a null result here shows an empty list instead of a
                // message.
                ShowVideos(task.Result ?? new List<VideoInfo>(), false, category, video => LoadTypeVideos(video.TypeCode));
            }));
        }

        void LoadTypeVideos(string type)
        {
            selectedType = type;
            AppContext.dbManager.GetSubVideosList(connection, type).ContinueWith(task => Activity.RunOnUiThread(() =>
            {
                // File names are shown only at this level, and a click opens the video's URL with
                // ACTION_VIEW in whichever app handles it.
                ShowVideos(task.Result ?? new List<VideoInfo>(), true, type, video => StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(video.URL))));
            }));
        }

        void ShowVideos(List<VideoInfo> list, bool isShowFileName, string title, Action<VideoInfo> onVideoClick)
        {
            var adapter = new VideoAdapter(list, Activity, "", isShowFileName, title);
            // Positions count the header row, so the list index is position - 1.
            adapter.ItemClick += (sender, position) => onVideoClick(list[position - 1]);
            rvVideos.SetAdapter(adapter);
        }
    }
}

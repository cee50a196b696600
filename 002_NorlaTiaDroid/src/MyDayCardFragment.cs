using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using SQLite;
using System.Collections.Generic;

namespace NorlaTia.Droid
{
    public class MyDayCardFragment : Android.Support.V4.App.Fragment
    {
        View parentView;
        TextView txtView;
        List<string> datesList;
        private AlertDialog selectionDialog;
        private TextView btnFilter;
        ProgressDialog progressDialog;
        private int selectedItemIndex = -1;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.frag_my_day_card, container, false);
            btnFilter = parentView.FindViewById<TextView>(Resource.Id.txt_done);
            return parentView;
        }

        private void GetTodayCardFromDB(string date)
        {
            var folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var databasePath = Path.Combine(folderPath, AppConstants.APPDB);

            if (File.Exists(databasePath))
            {
                try
                {
                    var connection = new SQLiteAsyncConnection(databasePath, true);

                    progressDialog = ProgressDialog.Show(Activity, "Please wait...", "Loading", false);
                    progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

                    Task.Delay(10).ContinueWith(arg => {
                        AppContext.dbManager.GetTodayCard(connection, date, true).ContinueWith((task) => {
                            var record = task.Result;

                            Activity.RunOnUiThread(() =>
                            {
                                progressDialog.Dismiss();
                                if (record != null)
                                {
                                    PopulateData(record);

                                    AppContext.todayCardRule = record;
                                }
                                else
                                {
                                    Toast.MakeText(Activity, "No record found for this date.", ToastLength.Long).Show();
                                }
                            });

                        });
                    });
                }
                catch (SQLiteException ex)
                {
                    Toast.MakeText(Activity, "No record found for this date.", ToastLength.Long).Show();
                }
            }
        }

        private void PopulateData(RulesInfo rule)
        {
            if (rule == null)
            {
                Toast.MakeText(Activity, "No card found for the selected data.", ToastLength.Long).Show();
                return;
            }

            var layout = parentView.FindViewById<LinearLayout>(Resource.Id.mainLayout);
            layout.RemoveAllViews();
            layout.RefreshDrawableState();

            foreach (PropertyInfo prop in rule.GetType().GetProperties())
            {
                if (prop != null)
                {
                    var value = prop.PropertyType == typeof(string);
                }
            }
        }
    }
}

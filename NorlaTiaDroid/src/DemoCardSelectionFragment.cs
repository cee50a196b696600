/*
 * Shows the stored rule for a chosen date as a list of key/value rows, with a date picker behind
 * the filter button to change the date. A lookup first checks the saved rules list through the
 * host activity, which must be a BaseActivity. Only on a miss does it query the SQLite database in
 * a background continuation, switching back to the UI thread to dismiss the spinner and draw the
 * rows. PopulateData reflects over the rule and its random cards, and tapping a row opens a dialog
 * with its full value. GetAllDatesList and openSelectionDialog form a list-based picker, and the
 * dates must be loaded before that dialog opens.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using SQLite;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Java.Lang;
using Android;
using System.Reflection;
using System.Linq;
using AlertDialog = Android.App.AlertDialog;

namespace NorlaTia.Droid
{
    public class DemoCardSelectionFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>A rule handed in before the view is made is shown at once.</summary>
        public RulesInfo rule;
        /// <summary>
        /// Root of the inflated layout. PopulateData finds the row container inside it, so
        /// OnCreateView must have set it first.
        /// </summary>
        View parentView;
        TextView txtView;
        List<string> datesList;
        AlertDialog selectionDialog;
        TextView btnFilter;
        ProgressDialog progressDialog;
        /// <summary>
        /// A value of -1 means no item is checked when the selection dialog opens. After an OK it
        /// holds the chosen index, so that choice is checked again next time.
        /// </summary>
        int selectedItemIndex = -1;

        /// <summary>
        /// The month is kept 1-based here. Conversion to and from the picker's 0-based months
        /// happens only where the picker is called.
        /// </summary>
        int year;
        int month;
        int day;
        string am_pm;

        const int TIME_DIALOG_ID = 0;
        const int DATE_DIALOG_ID = 1;

        #region Overrides
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.FragmentDemo, container, false);
            btnFilter = parentView.FindViewById<TextView>(Resource.Id.btn_filter);
            btnFilter.Click += (object sender, EventArgs e) =>
            {
                OpenDatePicker();
            };

            // Seeds the fields with today so the picker first opens on the current date.
            day = DateTime.Now.Day;
            month = DateTime.Now.Month;
            year = DateTime.Now.Year;

            // A rule handed in earlier is drawn only now, because PopulateData needs parentView.
            if (rule != null)
            {
                PopulateData(rule);
            }
            return parentView;
        }

        #endregion

        #region Gets List of all dates and show Dialog with all data
        /// <summary>
        /// The spinner is shown on the calling thread, but the continuation runs elsewhere, so it
        /// dismisses through RunOnUiThread. datesList is filled only once the query finishes. A
        /// missing database file leaves both the list and the screen unchanged.
        /// </summary>
        void GetAllDatesList()
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var path = System.IO.Path.Combine(folder, AppConstants.APPDB);

            if (System.IO.File.Exists(path))
            {
                progressDialog = Android.App.ProgressDialog.Show(Activity, "Please wait...", "Loading", false);
                progressDialog.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
                try
                {
                    SQLiteAsyncConnection connection = new SQLiteAsyncConnection(path, true);
                    AppContext.dbManager.GetDateColumn(connection).ContinueWith(task =>
                    {
                        datesList = task.Result;
                        Activity.RunOnUiThread(() =>
                        {
                            progressDialog.Dismiss();
                        });
                    });
                }
                catch (SQLiteException)
                {
                    //failed
                }
            }
        }

        /// <summary>
        /// Needs datesList to be loaded already. Items are copied in order, so a checked position
        /// indexes datesList directly.
        /// </summary>
        void openSelectionDialog()
        {
            List<string> datesListWithDaysNames = new List<string>();
            foreach (string date in datesList)
            {
                datesListWithDaysNames.Add(date);
            }

            using (AlertDialog.Builder alert = new AlertDialog.Builder(new Android.Views.ContextThemeWrapper(Activity, Resource.Style.AppCompatAlertDialogStyle)))
            {
                alert.SetTitle("Select Date");
                alert.SetPositiveButton("OK", (sender, e) => { });
                alert.SetNegativeButton("Cancel", CancelAction);

                // With selectedItemIndex at -1 the list opens with nothing checked. The item
                // handler is empty because OkAction reads the checked position instead.
                alert.SetSingleChoiceItems(datesListWithDaysNames.ToArray(), selectedItemIndex, (sender, e) => { });
                selectionDialog = alert.Create();
                selectionDialog.Show();

                // GetButton returns the buttons only after Show. Adding a Click handler replaces
                // the dialog's default listener, so OK no longer closes the dialog by itself;
                // OkAction dismisses it only when a date is checked.
                Android.Widget.Button okButton = selectionDialog.GetButton((int)DialogButtonType.Positive);
                Button CancelButton = selectionDialog.GetButton((int)DialogButtonType.Negative);
                okButton.SetTypeface(null, TypefaceStyle.Bold);
                CancelButton.SetTypeface(null, TypefaceStyle.Bold);


                okButton.Click += (object sender, EventArgs e) =>
                {
                    OkAction();
                };

                // Looks up the platform's alertTitle view by name so the title can be restyled.
                int id = Resources.GetIdentifier("alertTitle", "id", "android");
                TextView title = selectionDialog.Window.FindViewById<TextView>(id);
                title.SetTextColor(Android.Graphics.Color.Black);
                title.SetTypeface(null, TypefaceStyle.Bold);
            }
        }

        void OkAction()
        {
            // CheckedItemPosition is -1 when nothing is checked. That case keeps the dialog open
            // and shows a toast.
            if (selectionDialog.ListView.CheckedItemPosition >= 0)
            {
                selectedItemIndex = selectionDialog.ListView.CheckedItemPosition;
                var selectedDate = datesList[selectedItemIndex];
                btnFilter.Text = selectedDate;
                GetTodayCardFromDB(selectedDate);
                selectionDialog.Dismiss();
            }
            else
            {
                Toast.MakeText(Activity, "Error", ToastLength.Long).Show();
            }
        }

        void CancelAction(object sender, DialogClickEventArgs e)
        {

        }

        /// <summary>
        /// DatePickerDialog months run 0 to 11, so picking the third month gives e.Month 2, which
        /// is stored as 3.
        /// </summary>
        void DatePickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            year = e.Year;
            month = e.Month+1;
            day = e.DayOfMonth;
            UpdateDateDisplay();
        }

        public void OpenDatePicker()
        {
            // Passes month-1 back into the picker's 0-based scale.
            DatePickerDialog datePickDlg = new DatePickerDialog(Activity, DatePickerCallback, year, month-1, day);
            datePickDlg.Show();
        }

        void UpdateDateDisplay()
        {
            string selectedDate = string.Empty;
            DateTime selectedDateTime = new DateTime(year, month, day);
            // Uses the same format BaseActivity uses as today's key, so the string can match
            // stored Date values.
            selectedDate = selectedDateTime.ToString(AppConfig.RecordDateFormat);
            btnFilter.Text = (selectedDate);
            GetTodayCardFromDB(selectedDate);
        }

        /// <summary>
        /// Checks the saved list first, which needs no spinner. Only on a miss does it ask the
        /// database for the rule without its random cards. With no saved rule and no database file,
        /// the screen is left as it was.
        /// </summary>
        void GetTodayCardFromDB(string date)
        {
            //Load rule from saved rules list.
            var rule = ((BaseActivity)this.Activity).GetRuleFromOldDaysRulesList(date);
            if (rule != null)
            {
                PopulateData(rule);
            }
            else
            {
                string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var path = System.IO.Path.Combine(folder, AppConstants.APPDB);

                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        SQLiteAsyncConnection connection = new SQLiteAsyncConnection(path, true);
                        //Get rule for the date.
                        
                        progressDialog = Android.App.ProgressDialog.Show(Activity, "Please wait...", "Loading", false);
                        progressDialog.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);

                        // The short delay moves the query off the UI thread. The result is then
                        // handed back through RunOnUiThread before any view is touched.
                        System.Threading.Tasks.Task.Delay(10).ContinueWith(arg =>
                        {
                            AppContext.dbManager.GetRuleWithoutRandomCards(connection, date).ContinueWith(task =>
                            {
                                var record = task.Result;
                                Activity.RunOnUiThread(() =>
                                {
                                    progressDialog.Dismiss();
                                    if (record != null)
                                    {
                                        PopulateData(record);
                                    }
                                    else
                                    {
                                        Toast.MakeText(Activity, "No record found for this date.", ToastLength.Long).Show();
                                    }
                                });
                            });
                        });
                    }
                    catch (SQLiteException)
                    {
                        //failed
                        Toast.MakeText(Activity, "No record found for this date.", ToastLength.Long).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the old rows first, so a new date replaces the display rather than adding to it.
        /// A null rule only shows a toast and keeps the existing rows.
        /// </summary>
        void PopulateData(RulesInfo rule)
        {
            if (rule == null)
            {
                Toast.MakeText(Activity, "No card found for the selected data.", ToastLength.Long).Show();
                return;
            }

            LinearLayout innerView = parentView.FindViewById<LinearLayout>(Resource.Id.innerview);
            innerView.RemoveAllViews();
            innerView.RefreshDrawableState();

            // GetProperties returns public properties in no guaranteed order, so row order follows
            // reflection rather than declaration order.
            PropertyInfo[] ruleProperties = rule.GetType().GetProperties();

            foreach (PropertyInfo prop in ruleProperties)
            {
                // Only string properties become rows here. Other types, including the card
                // objects, are skipped and handled below.
                if (prop != null && prop.PropertyType == typeof(string))
                {
                    // Convert.ToString lists a null string property as an empty value.
                    AddViewForProperty(innerView, prop.Name, Convert.ToString(prop.GetValue(rule)));
                }
            }

            // Each card's string properties are listed under a prefix such as "Morning Card". The
            // null-Answer fill-in is written into the card object itself, so it stays on this rule
            // afterwards.
            if (rule.RandomMorningGlow != null)
            {
                // A null Answer is listed as a blank; other null card strings list as empty.
                if (rule.RandomMorningGlow.Answer == null)
                    rule.RandomMorningGlow.Answer = " ";

                PropertyInfo[] morningGlowProperties = rule.RandomMorningGlow.GetType().GetProperties();

                foreach (PropertyInfo prop in morningGlowProperties)
                {
                    if (prop != null && prop.PropertyType == typeof(string))
                    {
                        AddViewForProperty(innerView, "Morning Card " + prop.Name, Convert.ToString(prop.GetValue(rule.RandomMorningGlow)));
                    }
                }
            }

            if (rule.RandomOK != null)
            {
                if (rule.RandomOK.Answer == null)
                    rule.RandomOK.Answer = " ";

                PropertyInfo[] okCardProperties = rule.RandomOK.GetType().GetProperties();

                foreach (PropertyInfo prop in okCardProperties)
                {
                    if (prop != null && prop.PropertyType == typeof(string))
                    {
                        AddViewForProperty(innerView, "OK Card " + prop.Name, Convert.ToString(prop.GetValue(rule.RandomOK)));
                    }
                }
            }

            if (rule.RandomDayEnd != null)
            {
                // For this card and the text card the fill-in is an empty string rather than a
                // blank.
                if (rule.RandomDayEnd.Answer == null)
                    rule.RandomDayEnd.Answer = "";
                PropertyInfo[] endDayCardProperties = rule.RandomDayEnd.GetType().GetProperties();

                foreach (PropertyInfo prop in endDayCardProperties)
                {
                    if (prop != null && prop.PropertyType == typeof(string))
                    {
                        AddViewForProperty(innerView, "End Day Card " + prop.Name, Convert.ToString(prop.GetValue(rule.RandomDayEnd)));
                    }
                }
            }

            if (rule.RandomYesNo != null)
            {
                if (rule.RandomYesNo.Answer == null)
                    rule.RandomYesNo.Answer = " ";

                PropertyInfo[] yesNoCardProperties = rule.RandomYesNo.GetType().GetProperties();

                foreach (PropertyInfo prop in yesNoCardProperties)
                {
                    if (prop != null && prop.PropertyType == typeof(string))
                    {
                        AddViewForProperty(innerView, "Yes No Card " + prop.Name, Convert.ToString(prop.GetValue(rule.RandomYesNo)));
                    }
                }
            }
            if (rule.RandomTextResponse != null)
            {
                if (rule.RandomTextResponse.Answer == null)
                    rule.RandomTextResponse.Answer = "";

                PropertyInfo[] textResponseCardProperties = rule.RandomTextResponse.GetType().GetProperties();

                foreach (PropertyInfo prop in textResponseCardProperties)
                {
                    if (prop != null && prop.PropertyType == typeof(string))
                    {
                        AddViewForProperty(innerView, "Text Card " + prop.Name, Convert.ToString(prop.GetValue(rule.RandomTextResponse)));
                    }
                }
            }
        }

        /// <summary>
        /// Inflates one row and shows the key with a colon appended. The row's listener carries the
        /// key without the colon, plus the full value, for the dialog.
        /// </summary>
        void AddViewForProperty(LinearLayout parentContainer, string key, string value)
        {
            var itemCont = Activity.LayoutInflater.Inflate(Resource.Layout.dateItem, null);

            TextView keyTxt = itemCont.FindViewById<TextView>(Resource.Id.key_text);
            TextView valTxt = itemCont.FindViewById<TextView>(Resource.Id.value_text);

            keyTxt.Text = (key + ":");
            valTxt.Text = (value);
            itemCont.SetOnClickListener(new LocalOnclickListener(this,key, value));

            parentContainer.AddView(itemCont);
        }

        /// <summary>
        /// The dialog is not cancelable, so back or an outside tap does not close it. The OK Click
        /// handler added after Show replaces the default listener, which is why it dismisses the
        /// dialog explicitly.
        /// </summary>
        public void ShowValueDialog(string key, string value)
        {
            using (AlertDialog.Builder alert = new AlertDialog.Builder(new Android.Views.ContextThemeWrapper(Activity, Resource.Style.AppCompatAlertDialogStyle)))
            {
                alert.SetTitle(key);
                alert.SetMessage(value);
                alert.SetPositiveButton("OK", (sender, e) => {});

                AlertDialog dialog = alert.Create();
                dialog.SetCancelable(false);
                dialog.Show();
                Android.Widget.Button okButton = dialog.GetButton((int)DialogButtonType.Positive);

                okButton.Click += (object sender, EventArgs e) =>
                {
                    dialog.Dismiss();
                };
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can implement the Java click interface. It keeps the
        /// fragment and the row's own strings, so each row opens its own dialog.
        /// </summary>
        public class LocalOnclickListener : Java.Lang.Object, View.IOnClickListener
        {
            string key, value;
            DemoCardSelectionFragment frag;
            public LocalOnclickListener(DemoCardSelectionFragment frg, string k, string v)
            {
                value = v;
                key = k;
                frag = frg;
          
            }
            public void OnClick(View v)
            {
                frag.ShowValueDialog(key, value);
            }
        }

        #endregion
    }
}

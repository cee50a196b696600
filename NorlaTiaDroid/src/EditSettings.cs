/*
 * Runs a portrait screen for editing the user's profile, day start and end times, date of birth,
 * gender, screen effect and background, and for toggling full-day view and notifications. Tapping
 * Save runs UpdateProfile, which validates the fields, checks connectivity, shows a progress
 * dialog and sends a new User to UserAccountHandler. UpdateUIAfterLogin takes the reply and, on
 * success, runs SaveData, which validates again, copies the fields into the shared
 * AppContext.user, stores it as JSON, cancels or reschedules local notifications and finishes with
 * Result.Ok. The two switches write to AppContext and stored preferences at once, apart from Save.
 * Time and date pickers go through ShowDialog and OnCreateDialog, and selectedTimeView tells the
 * time callback which field to fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.Connectivity;
using NorlaTia.Droid.Activities;
using NorlaTia.Droid.Utils;

namespace NorlaTia.Droid
{
    [Activity(Label = "EditSettings", Icon = "@mipmap/icon", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class EditSettings : BaseActivity, UserAccountUIHandler, View.IOnClickListener
    {
        ImageButton btnSave, btnCancel;
        EditText edtFName, edtLName, edtEmail;
        /// <summary>
        /// selectedTimeView is set by OnClick just before the time dialog is shown; OnCreateDialog
        /// and UpdateTimeDisplay both read it, so it must be set before TIME_DIALOG_ID is shown.
        /// </summary>
        TextView tvDOB, tvGender, tvStartTime, tvEndTime, tvBackground, tvSocialMedia, selectedTimeView, tvScreenEffects;
        RelativeLayout lytGender, lytDOB, lytStartTime, lytEndTime, lytBackground, lytSocialMedia, lytScreenEffects;
        /// <summary>
        /// Shared by the gender and screen-effect dialogs; each OK handler reads the checked row
        /// from this dialog's ListView, so it must refer to the dialog that is open.
        /// </summary>
        AlertDialog selectionDialog;
        /// <summary>
        /// Row to pre-check in a selection dialog; -1 checks none. Both selection dialogs overwrite
        /// it, and the gender dialog leaves it unchanged when the current text matches neither
        /// entry.
        /// </summary>
        private int selectedItemIndex = -1;
        /// <summary>
        /// hour and minute hold 24-hour values while OnCreateDialog builds the picker and 12-hour
        /// values after TimePickerCallback; month is 1-based, unlike the picker's 0-based month.
        /// </summary>
        int hour, minute, year, month, day;
        ImageView thumbnailBG;
        Switch fullDaySwitch, notificationSwitch;
        LinearLayout lytDayTime;
        /// <summary>
        /// Holds "am" or "pm" written by TimePickerCallback, or "AM"/"PM" written by GetTimeParams
        /// when the field is empty.
        /// </summary>
        string am_pm;
        /// <summary>
        /// Ids handed to ShowDialog and RemoveDialog and matched in OnCreateDialog;
        /// CODE_APPBACKGROUND is the request code matched in OnActivityResult.
        /// </summary>
        const int TIME_DIALOG_ID = 0;
        const int DATE_DIALOG_ID = 1;
        const int CODE_APPBACKGROUND = 2009;

        /// <summary>
        /// Created in UpdateProfile and dismissed in UpdateUIAfterLogin, so it must exist before
        /// the server reply arrives.
        /// </summary>
        ProgressDialog progressDialog;

         BreatherBraodcastReceiver breatherReceiver;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // InitViews must run before PopulateUserData and the switch setters, since they all
            // use the view fields it assigns.
            SetContentView(Resource.Layout.edit_settings);
            SetupStatusBar();
            InitViews();
            PopulateUserData();
            // The CheckedChange handlers are already attached, but setting Checked to its current
            // value raises no event, so this call and the handler it may trigger do not loop.
            SetFullDayView(AppContext.isFullDayView);
            SetNotifications(AppContext.isNotification);
            Button btnApp = FindViewById<Button>(Resource.Id.btnViewNotifications);
            btnApp.Click += (c, d) =>
            {
                StartActivity(new Intent(this, typeof(PendingAlarmsList)));
            };
            TextView tvLogOut = FindViewById<TextView>(Resource.Id.tvLogout);
            // The bitwise OR adds underlining and keeps the flags already set on the paint.
            tvLogOut.PaintFlags = tvLogOut.PaintFlags | PaintFlags.UnderlineText;
            tvLogOut.Click += (c, d) =>
            {
                OpenLogoutConfirmDialog();
            };
        }

        private void InitViews()
        {
            btnSave = FindViewById<ImageButton>(Resource.Id.btnSave);
            btnCancel = FindViewById<ImageButton>(Resource.Id.btnCancel2);
            edtFName = FindViewById<EditText>(Resource.Id.tvFname);
            edtLName = FindViewById<EditText>(Resource.Id.tvLname);
            edtEmail = FindViewById<EditText>(Resource.Id.tvEmail);
            tvDOB = FindViewById<TextView>(Resource.Id.tvDOB);
            tvGender = FindViewById<TextView>(Resource.Id.tvGender);
            tvStartTime = FindViewById<TextView>(Resource.Id.tvStartTime);
            tvEndTime = FindViewById<TextView>(Resource.Id.tvEndTime);
            tvBackground = FindViewById<TextView>(Resource.Id.tvBackground);
            tvScreenEffects = FindViewById<TextView>(Resource.Id.tvScreenEffects);
            thumbnailBG = FindViewById<ImageView>(Resource.Id.image_background);
            lytDayTime = FindViewById<LinearLayout>(Resource.Id.lytDayTime);
            fullDaySwitch = FindViewById<Switch>(Resource.Id.fullDayswitch);
            notificationSwitch = FindViewById<Switch>(Resource.Id.notificationSwitch);

            lytGender = FindViewById<RelativeLayout>(Resource.Id.lytGender);
            lytDOB = FindViewById<RelativeLayout>(Resource.Id.lytDOB);
            lytStartTime = FindViewById<RelativeLayout>(Resource.Id.lytStartTime);
            lytEndTime = FindViewById<RelativeLayout>(Resource.Id.lytEndTime);
            lytBackground = FindViewById<RelativeLayout>(Resource.Id.lytBackground);
            lytScreenEffects = FindViewById<RelativeLayout>(Resource.Id.lytScreenEffects);
            btnSave.SetOnClickListener(this);
            btnCancel.SetOnClickListener(this);
            lytGender.SetOnClickListener(this);
            lytScreenEffects.SetOnClickListener(this);
            lytStartTime.SetOnClickListener(this);
            lytEndTime.SetOnClickListener(this);
            lytDOB.SetOnClickListener(this);
            lytBackground.SetOnClickListener(this);
            fullDaySwitch.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                SetFullDayView(e.IsChecked);
            };
            notificationSwitch.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                SetNotifications(e.IsChecked);
            };
        }
        /// <summary>
        /// Sets the switch, the in-memory flag and the stored preference together, so the choice is
        /// kept without pressing Save; the switch handler calls back here, and re-setting Checked
        /// to the same value raises no second event.
        /// </summary>
        void SetFullDayView(Boolean value)
        {
            fullDaySwitch.Checked = value;
            AppContext.isFullDayView = value;
            AppContext.userDataHandler.saveBoolValue(AppConstants.FULL_DAY_VIEW, value);
        }
        /// <summary>
        /// Same pattern as SetFullDayView for the notification flag; SaveData later reads
        /// AppContext.isNotification to decide whether to cancel or reschedule.
        /// </summary>
        void SetNotifications(bool value)
        {
            notificationSwitch.Checked = value;
            AppContext.isNotification = value;
            AppContext.userDataHandler.saveBoolValue(AppConstants.NOTIFICATIONS, value);
        }
        /// <summary>
        /// Copies AppContext.user into the fields, or the configured default day times when there
        /// is no user, then shows the chosen background or the Personal category image.
        /// </summary>
        void PopulateUserData()
        {
            if (AppContext.user != null)
            {
                edtFName.Text = AppContext.user.FirstName;
                edtLName.Text = AppContext.user.LastName;
                edtEmail.Text = AppContext.user.Email;
                tvDOB.Text = AppContext.user.DOB;
                tvGender.Text = AppContext.user.Gender;
                tvStartTime.Text = AppContext.user.StartTime;
                tvEndTime.Text = AppContext.user.EndTime;
                tvScreenEffects.Text = AppContext.user.ScreenEffect;
            }
            else
            {
                tvStartTime.Text = AppConfig.DefaultDayStartTime;
                tvEndTime.Text = AppConfig.DefaultDayEndTime;
            }

            if (AppContext.selectedBackground != null)
            {
                // Takes the part before the first dot and capitalises it, e.g. "OCEAN.jpg" gives
                // "ocean" and then "Ocean"; First() requires at least one character before the
                // first dot.
                var bgNames = AppContext.selectedBackground.BGName.Split('.');
                var BGName = bgNames[0].ToLower();
                BGName = BGName.First().ToString().ToUpper() + string.Join("", BGName.Skip(1));
                tvBackground.Text = BGName;
                // Reads AppContext.selectedBgCategory.CName, so a selected background needs a
                // selected category as well.
                Bitmap currentThumbnailBg = BGCategoryFactory.GetSelectedBackgroundThumbnail(this, AppContext.selectedBgCategory.CName, AppContext.selectedBackground);
                if (currentThumbnailBg != null)
                {
                    Drawable myNewImage = new BitmapDrawable(this.Resources, currentThumbnailBg);
                    thumbnailBG.SetImageDrawable(myNewImage);
                }
                // The scale type is set even when no thumbnail was found, leaving the ImageView's
                // previous image stretched to fit.
                thumbnailBG.SetScaleType(ImageView.ScaleType.FitXy);
            }
            else if (AppContext.selectedBgCategory != null && AppContext.selectedBgCategory.CName.Contains("Personal"))
            {
                tvBackground.Text = "Personal";
                BaseFragment.PersonalCatgBitmap = BitmapHelper.GetPersonalCatgImage(this);
                Drawable myNewImage = new BitmapDrawable(this.Resources, BaseFragment.PersonalCatgBitmap);
                thumbnailBG.SetImageDrawable(myNewImage);
                thumbnailBG.SetScaleType(ImageView.ScaleType.FitXy);
            }
        }
        /// <summary>
        /// Runs after the server accepted the profile; it validates again, writes every field into
        /// the shared user, persists it and updates notifications before returning Result.Ok.
        /// </summary>
        private void SaveData()
        {
            string fName = edtFName.Text;
            string lName = edtLName.Text;
            string email = edtEmail.Text;
            string gender = tvGender.Text;
            string dob = tvDOB.Text;
            string screenEffect = tvScreenEffects.Text;
            bool isError = false;
            // Each empty name field gets an inline error, but only the first failing field takes
            // focus. isError stays set, so the gender and DOB checks below are skipped. For
            // example, an empty first name and an empty gender show only the first-name error.
            if (string.IsNullOrEmpty(fName))
            {
                edtFName.Error = GetString(Resource.String.error_field_req_firstName);
                edtFName.RequestFocus();
                isError = true;
            }
            if (string.IsNullOrEmpty(lName))
            {
                edtLName.Error = GetString(Resource.String.error_field_req_lastName);
                if (!isError)
                {
                    edtLName.RequestFocus();
                    isError = true;
                }
            }
            // Email problems return at once and take focus even if a name field already failed.
            // Only one of gender or DOB is reported, through a toast, because they share the
            // else-if chain.
            if (string.IsNullOrEmpty(email))
            {
                edtEmail.Error = GetString(Resource.String.error_field_req_email);
                edtEmail.RequestFocus();
                isError = true;
                return;
            }
            else if (!StringUtil.IsValidEmail(email))
            {
                edtEmail.Error = GetString(Resource.String.invalid_email_address);
                edtEmail.RequestFocus();
                isError = true;
                return;
            }
            else if (string.IsNullOrEmpty(gender) && !isError)
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.error_field_gender), Android.Widget.ToastLength.Long).Show();
                isError = true;
            }
            else if (string.IsNullOrEmpty(dob) && !isError)
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.error_field_dob), Android.Widget.ToastLength.Long).Show();
                isError = true;
            }
            if (isError)
            {
                return;
            }
            // A missing user is created here, so saving also works when no profile has been
            // loaded.
            if (AppContext.user == null)
            {
                AppContext.user = new User();
            }
            AppContext.user.FirstName = fName;
            AppContext.user.LastName = lName;
            AppContext.user.Email = email;
            AppContext.user.Gender = gender;
            AppContext.user.DOB = tvDOB.Text;
            AppContext.user.StartTime = tvStartTime.Text;
            AppContext.user.EndTime = tvEndTime.Text;
            AppContext.user.ScreenEffect = screenEffect;
            // An empty screen effect is stored as the spotlight entry, so the saved user always
            // names an effect.
            if (string.IsNullOrEmpty(AppContext.user.ScreenEffect))
            {
                AppContext.user.ScreenEffect = GetString(Resource.String.screen_effect_spotlight);
            }
            if (AppContext.selectedBgCategory != null && AppContext.selectedBackground != null)
            {
                // Reloads the stored background image under the fixed name into the selected
                // background object, so the in-memory model matches what is on disk.
                AppContext.selectedBackground.BGImage = Utils.BGImageHelper.GetBGImage(this.ApplicationContext, AppConstants.BackgroundImageName);
            }

            SetDefaultAppBackgroundIfNeeded();
            // The whole user, including identifiers not shown on screen, is serialised under
            // UserKey; the email is also stored under its own key.
            string jsonData = JsonConvert.SerializeObject(AppContext.user);
            AppContext.userDataHandler.saveStringValue(LocalConstants.UserKey, jsonData);
            AppContext.userDataHandler.saveStringValue(AppConstants.User_Email_Key, AppContext.user.Email);
            //Scheduling per new settings 
            if ((AppContext.isNotification == false))
            {
                // Turning notifications off cancels every card notification in today's list and
                // removes the daily reset alarm, but only when a card rule exists.
                if (AppContext.todayCardRule != null)
                {
                    List<TimewiseCardModel> list = TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule,AppContext.GetUserStartDayTime());
                    LocalNotificationManager _messageNotificationManager = new LocalNotificationManager(Android.App.Application.Context);
                    _messageNotificationManager.CancelAllNotifications(list);
                    _messageNotificationManager.RemoveDailyResetAlarm();
                }
            }
            else
            {
                if (!tvStartTime.Text.Equals(AppContext.user.StartTime) || !tvEndTime.Equals(AppContext.user.EndTime))
                {
                    if (AppContext.todayCardRule != null)
                    {
                        // Existing notifications for today's list are cancelled first, then
                        // scheduled again from the same list, and the daily reset alarm is set
                        // from it.
                        List<TimewiseCardModel> list = TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule,AppContext.GetUserStartDayTime());
                        LocalNotificationManager _messageNotificationManager = new LocalNotificationManager(Android.App.Application.Context);
                        _messageNotificationManager.CancelAllNotifications(list);
                        _messageNotificationManager.ScheduleNotifications(list);
                        _messageNotificationManager.SetDailyResetAlarm(list);

                    }
                }
            }
            Android.Widget.Toast.MakeText(this, "Settings are saved successfully", Android.Widget.ToastLength.Long).Show();
            var returnIntent = new Intent();
            // Result.Ok with an empty intent tells the caller that settings changed; Finish then
            // closes the screen.
            SetResult(Result.Ok, returnIntent);
            Finish();
        }
        /// <summary>
        /// Opens a single-choice gender dialog with the current value pre-checked when it equals
        /// one of the first two entries of gender_array.
        /// </summary>
        void OpenGenderSelection()
        {
            string[] valuesArray = this.Resources.GetStringArray(Resource.Array.gender_array);
            string value = tvGender.Text;
            if (value.Equals(valuesArray[0]))
            {
                selectedItemIndex = 0;
            }
            else if (value.Equals(valuesArray[1]))
            {
                selectedItemIndex = 1;
            }
            using (var builder = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.SelectionDialogStyle)))
            {
                builder.SetTitle(this.Resources.GetString(Resource.String.choose_gender));
                // A null listener here, followed by replacing the button's Click after Show, stops
                // the OK button from closing the dialog by itself; OkActionGendSelection closes it
                // only when a row is checked.
                builder.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);
                builder.SetNegativeButton("Cancel", CancelAction);
                // Taps on rows do nothing here; the checked row is read from the ListView when OK
                // is pressed.
                builder.SetSingleChoiceItems(valuesArray, selectedItemIndex, (sender, e) => { });
                selectionDialog = builder.Create();
                selectionDialog.Show();
                // Scrolls the list so the pre-checked row is visible.
                selectionDialog.ListView.SetSelection(selectedItemIndex);
                // GetButton only returns the buttons once the dialog has been shown, which is why
                // this follows Show().
                Button okBtn = selectionDialog.GetButton((int)DialogButtonType.Positive);
                Button cancelBtn = selectionDialog.GetButton((int)DialogButtonType.Negative);
                okBtn.SetAllCaps(false);
                cancelBtn.SetAllCaps(false);
                okBtn.Click += (c, d) =>
                {
                    OkActionGendSelection();

                };
                // Set the alert dialogs title text color
                int resourceId = this.Resources.GetIdentifier("alertTitle", "id", "android");
                TextView titleView = selectionDialog.Window.FindViewById<TextView>(resourceId);
                titleView.SetTextColor(Color.Black);
                titleView.SetTypeface(null, TypefaceStyle.Bold);
            }
        }

        /// <summary>
        /// A checked row is copied into tvGender and closes the dialog; with nothing checked a
        /// toast is shown and the dialog stays open.
        /// </summary>
        private void OkActionGendSelection()
        {
            string[] genderArray = this.Resources.GetStringArray(Resource.Array.gender_array);
            if (selectionDialog.ListView.CheckedItemPosition >= 0)
            {
                selectedItemIndex = selectionDialog.ListView.CheckedItemPosition;
                string text = genderArray[selectedItemIndex];
                tvGender.Text = text;
                selectionDialog.Dismiss();
            }
            else
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.error_field_gender), Android.Widget.ToastLength.Long).Show();
            }
        }
        private void CancelAction(object sender, DialogClickEventArgs e)
        {
        }
        /// <summary>
        /// Pre-checks the current effect, or the first entry when the field's text is not in
        /// screen_effect_array. For example, an empty field gives IndexOf -1, which becomes 0.
        /// </summary>
        void OpenScreenEffectsSelection()
        {
            string[] valuesArray = this.Resources.GetStringArray(Resource.Array.screen_effect_array);
            string value = tvScreenEffects.Text;
            selectedItemIndex = Array.IndexOf(valuesArray, value);
            if (selectedItemIndex == -1)
            {
                selectedItemIndex = 0;
            }
            using (var builder = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.SelectionDialogStyle)))
            {
                builder.SetTitle(this.Resources.GetString(Resource.String.screen_effect_title));
                // As in the gender dialog, OK keeps the dialog open until
                // OkActionScrEffectSelection dismisses it after a row is checked.
                builder.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);
                builder.SetNegativeButton("Cancel", CancelAction);
                builder.SetSingleChoiceItems(valuesArray, selectedItemIndex, (sender, e) => { });
                selectionDialog = builder.Create();
                selectionDialog.Show();
                selectionDialog.ListView.SetSelection(selectedItemIndex);
                Button okBtn = selectionDialog.GetButton((int)DialogButtonType.Positive);
                Button cancelBtn = selectionDialog.GetButton((int)DialogButtonType.Negative);
                okBtn.SetTypeface(null, TypefaceStyle.Bold);
                cancelBtn.SetTypeface(null, TypefaceStyle.Bold);
                okBtn.Click += (c, d) =>
                {
                    OkActionScrEffectSelection();

                };
                // Set the alert dialogs title text color
                int resourceId = this.Resources.GetIdentifier("alertTitle", "id", "android");
                TextView titleView = selectionDialog.Window.FindViewById<TextView>(resourceId);
                titleView.SetTextColor(Color.Black);
                titleView.SetTypeface(null, TypefaceStyle.Bold);
            }
        }

        /// <summary>
        /// Copies the checked effect into tvScreenEffects and closes the dialog; with nothing
        /// checked it shows a toast and keeps the dialog open.
        /// </summary>
        private void OkActionScrEffectSelection()
        {
            string[] screenEffectArr = this.Resources.GetStringArray(Resource.Array.screen_effect_array);
            if (selectionDialog.ListView.CheckedItemPosition >= 0)
            {
                selectedItemIndex = selectionDialog.ListView.CheckedItemPosition;
                string text = screenEffectArr[selectedItemIndex];
                tvScreenEffects.Text = text;
                selectionDialog.Dismiss();
            }
            else
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.error_field_gender), Android.Widget.ToastLength.Long).Show();
            }
        }
        void OpenTimePicker(TextView selectedTV)
        {
        }
        void UpdateTimeDisplay()
        {
            // Minutes are padded to two digits, so hour 7, minute 5, "pm" gives "7:05 pm"; this
            // form is what GetTimeParams splits when the picker is next opened.
            string NewTime = string.Format("{0}:{1} {2}", hour, minute.ToString().PadLeft(2, '0'), am_pm);
            selectedTimeView.Text = NewTime;
        }
        void UpdateDateDisplay()
        {
            System.DateTime dt = new System.DateTime(year, month, day);
            tvDOB.Text = dt.ToString("dd MMM, yyyy");
        }
        /// <summary>
        /// Turns the picker's 24-hour value into 12-hour text: 0:05 becomes hour 0, "am", then 12,
        /// giving "12:05 am"; 13:30 becomes 1, "pm"; 12:00 becomes 0, then 12, giving "12:00 pm".
        /// </summary>
        void TimePickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            hour = e.HourOfDay;
            minute = e.Minute;
            if (e.HourOfDay < 12)
            {
                am_pm = "am";
            }
            else
            {
                hour -= 12;
                am_pm = "pm";
            }
            if (hour == 0)
                hour = 12;
            UpdateTimeDisplay();
        }
        public void DatePickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            year = e.Year;
            // The picker's months are 0-based, so March arrives as 2 and is stored as 3.
            month = e.Month + 1;
            day = e.DayOfMonth;
            UpdateDateDisplay();
        }
        /// <summary>
        /// The time dialog is built from the selected field's text and is kept by Android under its
        /// id until OnClick removes it. The date dialog is built and shown here directly.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            if (id == TIME_DIALOG_ID)
            {
                string[] timeParams = null;
                if (selectedTimeView.Id == tvStartTime.Id)
                {
                    timeParams = this.GetTimeParams(tvStartTime.Text);
                }
                else
                {
                    timeParams = this.GetTimeParams(tvEndTime.Text);
                }
                // Converts the 12-hour parts back to 24-hour for the picker: "7:45 pm" gives
                // 19:45, "12:10 am" gives 0:10, and "12:30 pm" stays 12. Convert.ToInt32 throws if
                // the text is not numeric.
                hour = Convert.ToInt32(timeParams[0]);
                minute = Convert.ToInt32(timeParams[1]);
                if ((timeParams[2]).Equals("pm", StringComparison.OrdinalIgnoreCase) && hour < 12)
                {
                    hour += 12;
                }
                else if ((timeParams[2]).Equals("am", StringComparison.OrdinalIgnoreCase) && hour == 12)
                {
                    hour = 0;
                }
                return new TimePickerDialog(this,Resource.Style.SpinnerTimePickerStyle, TimePickerCallback, hour, minute, false);
            }
            else if (id == DATE_DIALOG_ID)
            {
                // The three parts are read as day, month and year; they seed the fields that
                // UpdateDateDisplay uses.
                string[] dateParams = this.GetDateParams(tvDOB.Text);
                day = Convert.ToInt32(dateParams[0]);
                month = Convert.ToInt32(dateParams[1]);
                year = Convert.ToInt32(dateParams[2]);
                View datedialog = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_date_picker, null);
                DatePicker datePicker = datedialog.FindViewById<DatePicker>(Resource.Id.dpYears);
                // A field that does not parse in this exact format leaves the picker on its
                // default date; the exception is ignored.
                try
                {
                    DateTime date = DateTime.ParseExact(tvDOB.Text, "dd MMM, yyyy", CultureInfo.InvariantCulture);
                    datePicker.DateTime = date;
                }
                catch (Exception)
                {
                }
                // Capping the picker at the current time keeps a future date of birth from being
                // chosen.
                datePicker.MaxDate = Java.Lang.JavaSystem.CurrentTimeMillis();
                using (var builder = new AlertDialog.Builder(this))
                {
                    builder.SetView(datedialog);
                    builder.SetTitle(GetString(Resource.String.choose_DOB));
                    builder.SetPositiveButton("Set", (EventHandler<DialogClickEventArgs>)null);
                    builder.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null);
                    AlertDialog dateDialog = builder.Create();
                    dateDialog.Show();
                    Button okBtn = dateDialog.GetButton((int)DialogButtonType.Positive);
                    Button cancelBtn = dateDialog.GetButton((int)DialogButtonType.Negative);
                    okBtn.SetAllCaps(false);
                    cancelBtn.SetAllCaps(false);
                    // Both buttons get their own Click handlers after Show, so each dismisses the
                    // dialog itself; Set copies the picker's date into the fields first.
                    cancelBtn.Click += (c, d) =>
                    {
                        dateDialog.Dismiss();

                    };
                    okBtn.Click += (c, d) =>
                    {
                        year = datePicker.Year;
                        month = datePicker.Month + 1;
                        day = datePicker.DayOfMonth;
                        UpdateDateDisplay();
                        dateDialog.Dismiss();

                    };
                    // Set the alert dialogs title text color
                    int resourceId = this.Resources.GetIdentifier("alertTitle", "id", "android");
                    TextView titleView = dateDialog.Window.FindViewById<TextView>(resourceId);
                    titleView.SetTextColor(Color.Black);
                    titleView.SetTypeface(null, TypefaceStyle.Bold);
                }
            }
            // Returning null means Android keeps no dialog under DATE_DIALOG_ID, so each tap on
            // the DOB row runs this method again and needs no RemoveDialog.
            return null;
        }
        /// <summary>
        /// Splits "h:mm am" text at ':' and then at the first space, e.g. "9:05 am" gives "9",
        /// "05", "am"; the text must contain both separators.
        /// </summary>
        string[] GetTimeParams(string time)
        {
            string[] timeParams = new string[3];
            if (!String.IsNullOrEmpty(time))
            {
                string[] timeArray = time.Split(':');
                var minutesMeri = timeArray[1].Split(' ');
                timeParams[0] = timeArray[0];
                timeParams[1] = minutesMeri[0];
                timeParams[2] = minutesMeri[1];
            }
            else
            {
                // An empty field gives the current time with a 24-hour hour, e.g. 15:20 gives
                // "15", "20", "PM"; OnCreateDialog leaves 15 unchanged because it is not below 12.
                // This branch also sets the am_pm field.
                timeParams[0] = DateTime.Now.Hour.ToString() ?? "";
                timeParams[1] = DateTime.Now.Minute.ToString() ?? "";
                if (DateTime.Now.Hour < 12)
                {
                    am_pm = "AM";
                }
                else
                {
                    am_pm = "PM";
                }
                timeParams[2] = am_pm;
            }
            return timeParams;
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only an Ok result from the background picker refreshes the screen. PopulateUserData
            // also copies AppContext.user back into the fields, so edits not yet saved are
            // replaced.
            if (resultCode == Result.Ok)
            {
                if (requestCode == CODE_APPBACKGROUND)
                {
                    PopulateUserData();
                }
            }
        }

        /// <summary>
        /// Save handler: it checks connectivity before validating, so offline taps show only the
        /// no-internet toast.
        /// </summary>
        public void UpdateProfile()
        {
            HideKeyboard(edtEmail);
            if (!CrossConnectivity.Current.IsConnected)
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.no_internet_tv), Android.Widget.ToastLength.Long).Show();
                return;
            }
            string fName = edtFName.Text;
            string lName = edtLName.Text;
            string email = edtEmail.Text;
            string gender = tvGender.Text;
            string dob = tvDOB.Text;
            string screenEffect = tvScreenEffects.Text;
            bool isError = false;
            // Same validation rules as SaveData, run here first so that invalid input is never
            // sent.
            if (string.IsNullOrEmpty(fName))
            {
                edtFName.Error = GetString(Resource.String.error_field_req_firstName);
                edtFName.RequestFocus();
                isError = true;
            }
            if (string.IsNullOrEmpty(lName))
            {
                edtLName.Error = GetString(Resource.String.error_field_req_lastName);
                if (!isError)
                {
                    edtLName.RequestFocus();
                    isError = true;
                }
            }
            if (string.IsNullOrEmpty(email))
            {
                edtEmail.Error = GetString(Resource.String.error_field_req_email);
                edtEmail.RequestFocus();
                isError = true;
                return;
            }
            else if (!StringUtil.IsValidEmail(email))
            {
                edtEmail.Error = GetString(Resource.String.invalid_email_address);
                edtEmail.RequestFocus();
                isError = true;
                return;
            }
            else if (string.IsNullOrEmpty(gender) && !isError)
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.error_field_gender), Android.Widget.ToastLength.Long).Show();
                isError = true;
            }
            else if (string.IsNullOrEmpty(dob) && !isError)
            {
                Android.Widget.Toast.MakeText(this, GetString(Resource.String.error_field_dob), Android.Widget.ToastLength.Long).Show();
                isError = true;
            }
            if (isError)
            {
                return;
            }

            // Only the name, email, gender and DOB fields are sent, together with identifiers
            // copied from AppContext.user, which must not be null here. Times and screen effect
            // are stored locally by SaveData.
            User user = new User();
            user.FirstName = fName;
            user.LastName = lName;
            user.Email = email;
            user.Gender = gender;
            user.DOB = tvDOB.Text;
            user.UserId = AppContext.user.UserId;

            user.MemberID = AppContext.user.MemberID;
            user.MailchimpSubscriptionId = AppContext.user.MailchimpSubscriptionId;
            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.title_please_wait), GetString(Resource.String.msg_loading), false);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            // This activity is passed as the UserAccountUIHandler; UpdateUIAfterLogin is the
            // handler method that takes the result and dismisses the progress dialog.
            UserAccountHandler.UpdateProfile(user, this);
        }
        void OpenLogoutConfirmDialog()
        {

            // Yes gets its own Click handler after Show and calls LogoutUser, which finishes the
            // activity; Cancel only dismisses the dialog.
            using (var builder = new AlertDialog.Builder(this))
            {
                builder.SetTitle(this.Resources.GetString(Resource.String.logout_title));
                builder.SetMessage(this.Resources.GetString(Resource.String.logout_message));
                builder.SetPositiveButton("Yes", (EventHandler<DialogClickEventArgs>)null);
                builder.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null);
                AlertDialog confirmDialog = builder.Create();
                confirmDialog.Show();
                Button okBtn = confirmDialog.GetButton((int)DialogButtonType.Positive);
                Button cancelBtn = confirmDialog.GetButton((int)DialogButtonType.Negative);
                okBtn.SetAllCaps(false);
                cancelBtn.SetAllCaps(false);
                cancelBtn.Click += (c, d) =>
                {
                    confirmDialog.Dismiss();

                };
                okBtn.Click += (c, d) =>
                {
                    LogoutUser();
                };
                // Set the alert dialogs title text color
                int resourceId = this.Resources.GetIdentifier("alertTitle", "id", "android");
                TextView titleView = confirmDialog.Window.FindViewById<TextView>(resourceId);
                titleView.SetTextColor(Color.Black);
                titleView.SetTypeface(null, TypefaceStyle.Bold);
            }
        }
        /// <summary>
        /// Card notifications are cancelled only when a card rule exists, but the daily reset alarm
        /// is always removed. The stored logged-out flag and the cleared task leave the login
        /// screen as the only activity.
        /// </summary>
        void LogoutUser()
        {
            LocalNotificationManager _messageNotificationManager = new LocalNotificationManager(Android.App.Application.Context);
            if(AppContext.todayCardRule != null)
            {
                List<TimewiseCardModel> list = TimewiseCardsFactory.GetAllCardsList(AppContext.todayCardRule,AppContext.GetUserStartDayTime());
                _messageNotificationManager.CancelAllNotifications(list);
            }
            _messageNotificationManager.RemoveDailyResetAlarm();
            AppContext.userDataHandler.saveBoolValue(AppConstants.IS_User_Loggedout_Key, true);
            Intent intent = new Intent(this, typeof(LoginActivity));
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask | ActivityFlags.ClearTop);
            this.StartActivity(intent);
            this.Finish();
        }
        /// <summary>
        /// Runs on the UI thread because it touches the progress dialog, views and toasts. A
        /// non-null user counts as success and leads to SaveData, which saves the screen's fields,
        /// not the returned user object. Otherwise the server message is shown, or a generic error
        /// when it is empty.
        /// </summary>
        public void UpdateUIAfterLogin(User user, string message, int code)
        {
            RunOnUiThread(() =>
            {
                progressDialog.Dismiss();
                if (user != null)
                {
                    SaveData();
                }
                else
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        Android.Widget.Toast.MakeText(this, message, Android.Widget.ToastLength.Long).Show();
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, this.GetString(Resource.String.error_somethingWentWrong), Android.Widget.ToastLength.Long).Show();
                    }
                }
            });
        }
        /// <summary>
        /// Routes each registered view's click; the dialogs are opened before HideKeyboard is
        /// called.
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.btnSave:
                    UpdateProfile();
                    break;
                case Resource.Id.btnCancel2:
                    Finish();
                    break;
                case Resource.Id.lytGender:
                    OpenGenderSelection();
                    HideKeyboard(edtFName);
                    break;
                case Resource.Id.lytScreenEffects:
                    OpenScreenEffectsSelection();
                    HideKeyboard(edtFName);
                    break;
                case Resource.Id.lytStartTime:
                    selectedTimeView = tvStartTime;
                    // Android keeps a shown dialog per id; removing it makes OnCreateDialog build the
                    // picker again from this field's time.
                    RemoveDialog(TIME_DIALOG_ID);
                    ShowDialog(TIME_DIALOG_ID);
                    HideKeyboard(edtFName);
                    break;
                case Resource.Id.lytEndTime:
                    selectedTimeView = tvEndTime;
                    RemoveDialog(TIME_DIALOG_ID);
                    ShowDialog(TIME_DIALOG_ID);
                    HideKeyboard(edtFName);
                    break;
                // The date dialog is not kept under its id, so ShowDialog always rebuilds it from
                // the current DOB text.
                case Resource.Id.lytDOB:
                    // Show the DatePickerDialog

                    ShowDialog(DATE_DIALOG_ID);
                    HideKeyboard(edtFName);
                    break;
                case Resource.Id.lytBackground:
                    // The request code lets OnActivityResult refresh the background preview when
                    // BackgroundActivity returns Ok.
                    StartActivityForResult(new Intent(this, typeof(BackgroundActivity)), CODE_APPBACKGROUND);
                    HideKeyboard(edtFName);
                    break;
                default:
                    break;
            }
        }
        protected override void OnPause()
        {
            base.OnPause();
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// On every broadcast it starts BreatherScreenActivity; the received intent's contents are
        /// not read.
        /// </summary>
        [BroadcastReceiver]
        public class BreatherBraodcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Static, so a value stored by the one-argument constructor is shared by every
            /// instance, including ones built with the empty constructor; with none stored, the
            /// context passed to OnReceive is used.
            /// </summary>
            static Context mContext;
            public BreatherBraodcastReceiver() { }
            public BreatherBraodcastReceiver(Context context)
            {
                mContext = context;
            }
            public override void OnReceive(Context context, Intent intent)
            {
                // Starts the activity from the stored context, else from the context passed to
                // OnReceive, which is not an activity and so needs a new task.
                Context starter = mContext ?? context;
                Intent breatherIntent = new Intent(starter, typeof(NorlaTia.Droid.Activities.BreatherScreenActivity));
                if (mContext == null)
                    breatherIntent.AddFlags(ActivityFlags.NewTask);
                starter.StartActivity(breatherIntent);
            }
        }
    }
}

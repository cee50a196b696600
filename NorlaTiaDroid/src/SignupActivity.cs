/*
 * Runs the sign-up screen. It collects name, email, gender, date of birth and password, checks
 * them in a fixed order, and sends a registration payload through UserAccountHandler.RegisterUser,
 * passing itself as the UserAccountUIHandler that receives the reply. Gender and date of birth are
 * picked in dialogs that write into tvGender and tvDOB, and those TextViews are read back as the
 * values to send. A progress dialog shown before each request is dismissed in UpdateUIAfterLogin;
 * on success that method stores the returned user in AppContext and local storage, then finishes
 * with Result.Ok. A second path subscribes the email to a Mailchimp list first and copies the
 * member id onto the user before registering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MailChimp.Net;
using MailChimp.Net.Interfaces;
using MailChimp.Net.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace NorlaTia.Droid
{
    /// <summary>
    /// The screen is portrait only. Because Orientation and ScreenSize are listed in
    /// ConfigurationChanges, those changes do not recreate the activity, so the form fields and any
    /// open dialog survive them. AdjustResize shrinks the layout around the soft keyboard, and
    /// StateAlwaysHidden keeps the keyboard closed when the screen opens.
    /// </summary>
    [Android.App.Activity(Label = "SignupActivity", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@mipmap/icon", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize | Android.Views.SoftInput.StateAlwaysHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SignupActivity : BaseActivity, UserAccountUIHandler
    {
        /// <summary>
        /// These inputs are bound once in InitViews, and ValidateAndRegister reads their Text on
        /// each submit.
        /// </summary>
        private EditText edtFName, edtLName, edtEmail, edtPassword, edtConfPassword;
        private ImageButton btnBack;
        private Button btnNext;
        private RelativeLayout lytGender, lytDOB;
        /// <summary>
        /// Holds the position of the last confirmed gender in the genders string array. A value of
        /// -1 means none, so the single-choice list opens with nothing checked.
        /// </summary>
        private int selectedItemIndex = -1;
        private TextView tvGender, tvDOB;
        ProgressDialog progressDialog;

        /// <summary>
        /// Day, month and year are shared by OnCreateDialog, both picker callbacks and
        /// UpdateDateDisplay. Month is kept 1-based here, unlike DatePicker's 0-based month.
        /// </summary>
        int year, month, day;
        private string am_pm;
        const int TIME_DIALOG_ID = 0;
        const int DATE_DIALOG_ID = 1;
        private AlertDialog selectionDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before InitViews runs, because FindViewById searches this
            // content view.
            SetContentView(Resource.Layout.activity_sign_up);
            SetupStatusBar();
            InitViews();
        }

        private void InitViews()
        {
            TextView txtHeading = FindViewById<TextView>(Resource.Id.txtHeading);
            TextView txtRegistration = FindViewById<TextView>(Resource.Id.txtRegistration);
            txtHeading.Typeface = AppContext.tfElspeth;
            txtRegistration.Typeface = AppContext.tfElspeth;
            edtFName = FindViewById<EditText>(Resource.Id.txtSignUpFName);
            edtLName = FindViewById<EditText>(Resource.Id.txtSignUpLName);
            edtEmail = FindViewById<EditText>(Resource.Id.txtSignUpEmail);
            tvGender = FindViewById<TextView>(Resource.Id.txtSignUpGender);
            tvDOB = FindViewById<TextView>(Resource.Id.txtSignUpDOB);
            edtPassword = FindViewById<EditText>(Resource.Id.txtSignUpPassword);
            edtConfPassword = FindViewById<EditText>(Resource.Id.txtSignUpConfPassword);
            btnBack = FindViewById<ImageButton>(Resource.Id.imgBtnBack);
            btnNext = FindViewById<Button>(Resource.Id.btnSignUp);
            lytGender = FindViewById<RelativeLayout>(Resource.Id.lytGender);
            lytDOB = FindViewById<RelativeLayout>(Resource.Id.lytDOB);

            try
            {
                // An "Email" intent extra pre-fills the email field. A null or empty extra, or any
                // exception while reading it, leaves the field empty.
                var strEmail = Intent.GetStringExtra("Email");
                edtEmail.Text = string.IsNullOrEmpty(strEmail) ? string.Empty : strEmail;
            }
            catch(Exception e)
            {
                edtEmail.Text = string.Empty;
            }

            btnBack.Click += delegate {
                Finish();
            };

            lytDOB.Click += delegate {
                ShowDialog(DATE_DIALOG_ID);
                HideKeyboard(edtFName);
            };

            lytGender.Click += delegate {
                OpenGenderSelection();
                HideKeyboard(edtFName);
            };

            btnNext.Click += delegate {
                ValidateAndRegister();
            };
        }

        /// <summary>
        /// Reached through ShowDialog(DATE_DIALOG_ID). Instead of handing a dialog back to the
        /// activity, it builds and shows an AlertDialog itself and returns null in every case.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            switch (id)
            {
                case DATE_DIALOG_ID:
                    // The first three elements from GetDateParams on the current tvDOB text are
                    // taken as day, month and year, in that order.
                    var dt = GetDateParams(tvDOB.Text);

                    day = Convert.ToInt32(dt[0]);
                    month = Convert.ToInt32(dt[1]);
                    year = Convert.ToInt32(dt[2]);

                    View view = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_datepicker, null);
                    var datePicker = view.FindViewById<DatePicker>(Resource.Id.datePicker);

                    try
                    {
                        // Pre-sets the picker when tvDOB already holds a date in the "dd MMM,
                        // yyyy" pattern that UpdateDateDisplay writes, such as "05 Mar, 1990".
                        // Empty or other text throws, the exception is ignored, and the picker
                        // keeps its own default date.
                        DateTime date = DateTime.ParseExact(tvDOB.Text, "dd MMM, yyyy", CultureInfo.InvariantCulture);
                        datePicker.DateTime = date;
                    }
                    catch (Exception e)
                    {
                    }

                    // MaxDate is the current time in milliseconds, so no future birth date can be
                    // chosen.
                    datePicker.MaxDate = Java.Lang.JavaSystem.CurrentTimeMillis();

                    using (var builder = new AlertDialog.Builder(this))
                    {
                        builder.SetView(view);
                        builder.SetTitle(GetString(Resource.String.dialog_dt_picker_title));
                        // The handlers are null here, and Click listeners are attached to the
                        // buttons after Show, because GetButton only returns buttons once the
                        // dialog is shown. Listeners on the button views bypass the builder's
                        // automatic dismiss, so each handler calls Dismiss itself.
                        builder.SetPositiveButton("Set", (EventHandler<DialogClickEventArgs>)null);
                        builder.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null);

                        var dateDialog = builder.Create();
                        dateDialog.Show();
                        var positiveButton = dateDialog.GetButton((int)DialogButtonType.Positive);
                        var negativeButton = dateDialog.GetButton((int)DialogButtonType.Negative);
                        positiveButton.SetAllCaps(false);
                        negativeButton.SetAllCaps(false);

                        negativeButton.Click += delegate { dateDialog.Dismiss(); };
                        positiveButton.Click += delegate {
                            year = datePicker.Year;
                            // DatePicker.Month counts from 0, so March comes back as 2 and is
                            // stored as 3, as DateTime expects.
                            month = datePicker.Month + 1;
                            day = datePicker.DayOfMonth;

                            UpdateDateDisplay();
                            dateDialog.Dismiss();
                        };

                        // Finds the platform dialog's title view by the resource name "alertTitle"
                        // in the "android" package, so it can be drawn black and bold.
                        var alertTitleId = Resources.GetIdentifier("alertTitle", "id", "android");
                        var alertTitle = dateDialog.Window.FindViewById<TextView>(alertTitleId);
                        alertTitle.SetTextColor(Color.Black);
                        alertTitle.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                        
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Matches the DatePickerDialog.DateSet handler signature and applies the same 0-to-1-based
        /// month shift as the Set button.
        /// </summary>
        public void DatePickerCallback(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            year = e.Year;
            month = e.Month + 1;
            day = e.DayOfMonth;

            UpdateDateDisplay();
        }

        void UpdateDateDisplay()
        {
            // Formats with the same "dd MMM, yyyy" pattern that OnCreateDialog parses. Under an
            // English culture, year 1990, month 3 and day 5 display as "05 Mar, 1990".
            DateTime dt = new DateTime(year, month, day);
            tvDOB.Text = dt.ToString("dd MMM, yyyy");
        }

        private void OpenGenderSelection()
        {
            string[] genders = Resources.GetStringArray(Resource.Array.genders);

            using (var alert = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.DialogTheme)))
            {
                alert.SetTitle(Resources.GetString(Resource.String.dialog_gender_title));
                // OK gets a null handler and a later Click listener, so pressing it with nothing
                // checked leaves the dialog open. Cancel goes through the builder with
                // CancelAction, so the dialog closes on its own.
                alert.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);
                alert.SetNegativeButton("Cancel", CancelAction);
                // The per-item listener does nothing. The checked row is read from the ListView
                // only when OK is pressed.
                alert.SetSingleChoiceItems(genders, selectedItemIndex, (object sender, DialogClickEventArgs e) => {

                });

                selectionDialog = alert.Create();
                selectionDialog.Show();
                selectionDialog.ListView.SetSelection(selectedItemIndex);

                var positiveButton = selectionDialog.GetButton((int)DialogButtonType.Positive);
                var negativeButton = selectionDialog.GetButton((int)DialogButtonType.Negative);
                positiveButton.SetAllCaps(false);
                negativeButton.SetAllCaps(false);

                positiveButton.Click += delegate {
                    OkActionGendSelection();
                };

                var alertTitleId = Resources.GetIdentifier("alertTitle", "id", "android");
                var alertTitle = selectionDialog.Window.FindViewById<TextView>(alertTitleId);
                alertTitle.SetTextColor(Color.Black);
                alertTitle.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            }
        }

        private void OkActionGendSelection()
        {
            string[] genders = Resources.GetStringArray(Resource.Array.genders);
            // CheckedItemPosition is -1 when no row is checked. In that case the dialog stays open
            // and a toast asks for a gender; otherwise the index is remembered so the list reopens
            // on the same choice.
            var currentPosition = selectionDialog.ListView.CheckedItemPosition;

            if (currentPosition >= 0)
            {
                selectedItemIndex = currentPosition;
                var value = genders[selectedItemIndex];
                tvGender.Text = value;
                selectionDialog.Dismiss();
                return;
            }

            Toast.MakeText(this, GetString(Resource.String.msg_select_gender), ToastLength.Long).Show();
        }

        private void CancelAction(object sender, DialogClickEventArgs e)
        {
            
        }

        /// <summary>
        /// Checks fields in this order: first name, last name, email present, email format,
        /// password, confirmation, and a match between the two passwords. The first failure sets an
        /// error on that field, focuses it and returns, so only one field error shows at a time.
        /// </summary>
        void ValidateAndRegister()
        {
            var vFName = edtFName.Text;
            var vLName = edtLName.Text;
            var vEmail = edtEmail.Text;
            var vGender = tvGender.Text;
            var vDOB = tvDOB.Text;
            var vPassword = edtPassword.Text;
            var vConfPassword = edtConfPassword.Text;
            var isValidationError = false;

            if (string.IsNullOrEmpty(vFName))
            {
                edtFName.Error = GetString(Resource.String.msg_enter_fname);
                edtFName.RequestFocus();
                isValidationError = true;
                return;
            }

            if (string.IsNullOrEmpty(vLName))
            {
                edtLName.Error = GetString(Resource.String.msg_enter_lname);
                edtLName.RequestFocus();
                isValidationError = true;
                return;
            }

            if (string.IsNullOrEmpty(vEmail))
            {
                edtEmail.Error = GetString(Resource.String.msg_enter_email);
                edtEmail.RequestFocus();
                isValidationError = true;
                return;
            }

            if (!StringUtil.IsValidEmail(vEmail))
            {
                edtEmail.Error = GetString(Resource.String.valid_email);
                edtEmail.RequestFocus();
                isValidationError = true;
                return;
            }

            if (string.IsNullOrEmpty(vPassword))
            {
                edtPassword.Error = GetString(Resource.String.msg_enter_password);
                edtPassword.RequestFocus();
                isValidationError = true;
                return;
            }

            if (string.IsNullOrEmpty(vConfPassword))
            {
                edtConfPassword.Error = GetString(Resource.String.msg_enter_conf_password);
                edtConfPassword.RequestFocus();
                isValidationError = true;
                return;
            }

            // String.Equals here is ordinal and case-sensitive, so "Abc" and "abc" count as a
            // mismatch.
            if (!vPassword.Equals(vConfPassword))
            {
                edtConfPassword.Error = GetString(Resource.String.msg_password_mismatch);
                edtConfPassword.RequestFocus();
                isValidationError = true;
                return;
            }

            // Gender and date of birth can only be set through the dialogs, so empty text means
            // nothing was picked. The date toast is skipped when the gender toast has already
            // fired, so at most one toast shows.
            if (string.IsNullOrEmpty(vGender) && !isValidationError)
            {
                Toast.MakeText(this, GetString(Resource.String.msg_select_gender), ToastLength.Long).Show();
                isValidationError = true;
            }

            if (string.IsNullOrEmpty(vDOB) && !isValidationError)
            {
                Toast.MakeText(this, GetString(Resource.String.msg_select_dob), ToastLength.Long).Show();
                isValidationError = true;
            }

            if (isValidationError)
                return;

            var userModel = new User();
            userModel.FirstName = vFName;
            userModel.LastName = vLName;
            userModel.Email = vEmail;
            userModel.DOB = vDOB;
            userModel.Gender = vGender;
            userModel.Password = vPassword;
            userModel.Sponsor = AppContext.SponserName;

            // Connectivity is checked after validation but before the spinner, so an offline
            // device gets a toast and no progress dialog is left open.
            if (!CrossConnectivity.Current.IsConnected)
            {
                Toast.MakeText(this, GetString(Resource.String.no_internet), ToastLength.Long).Show();
                return;
            }

            HideKeyboard(edtEmail);
            // The spinner stays up until UpdateUIAfterLogin dismisses it when UserAccountHandler
            // reports back.
            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.msg_please_wait), GetString(Resource.String.processing_request), false);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

            var deviceType = AppConstants.Device_Phone;

            // An exact "Tablet" in the device_type string resource selects AppConstants.Tablet;
            // any other value keeps the phone type.
            if (GetString(Resource.String.device_type).Equals("Tablet"))
            {
                deviceType = AppConstants.Tablet;
            }

            // The package VersionName gets a fixed prefix, so a VersionName of "2.1" becomes "TP
            // App 2.1".
            var appVersion = "TP App " + PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            var registerUserRequestPayloadModel = new RegisterUserRequestPayloadModel(
                userModel,
                AppConstants.OS_Android,
                appVersion,
                deviceType
            );

            // Passing this as the UserAccountUIHandler means the result arrives in
            // UpdateUIAfterLogin.
            UserAccountHandler.RegisterUser(registerUserRequestPayloadModel, this);
        }

        /// <summary>
        /// Shows the spinner, runs the Mailchimp subscription, then registers the user only when a
        /// member came back. ContinueWith runs its body off the UI thread, so RunOnUiThread is
        /// needed before touching views or dialogs.
        /// </summary>
        private void SubscribeAndRegisterUser(User user)
        {
            HideKeyboard(edtEmail);
            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.msg_please_wait), GetString(Resource.String.processing_request), false);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

            SubscribeUserOnMailchimp(user).ContinueWith((task) => {
                var result = task.Result;

                RunOnUiThread(() =>
                {
                    if (result.data != null)
                    {
                        var member = (Member)result.data;
                        RegisterUserOnServer(user, member);
                    }
                });
            });
        }

        /// <summary>
        /// Returns a TaskResult whose data is a Member in both branches. A new address is added to
        /// the list as subscribed, and an address already on the list is fetched, so its existing
        /// Id is reused.
        /// </summary>
        async Task<TaskResult> SubscribeUserOnMailchimp(User user)
        {
            IMailChimpManager mailChimpManager = new MailChimpManager("YOUR_MAILCHIMP_API_KEY");

            var listId = "YOUR_MAILCHIMP_LIST_ID";

            var member = new Member { EmailAddress = user.Email, StatusIfNew = Status.Subscribed };
            // Merge fields are keyed by these display labels and filled from the User fields, with
            // DOB in the displayed "dd MMM, yyyy" text.
            member.MergeFields.Add("First Name", user.FirstName);
            member.MergeFields.Add("Last Name", user.LastName);
            member.MergeFields.Add("Date Born", user.DOB);
            member.MergeFields.Add("Gender", user.Gender);

            var isSubscribed = await mailChimpManager.Members.ExistsAsync(listId, user.Email);
            Member result = null;
            if (!isSubscribed)
            {
                result = await mailChimpManager.Members.AddOrUpdateAsync(listId, member);
            } else
            {
                result = await mailChimpManager.Members.GetAsync(listId, user.Email);
            }

            var taskResult = new TaskResult();
            taskResult.data = result;
            taskResult.message = "success";

            return taskResult;
        }

        /// <summary>
        /// Expects the spinner from SubscribeAndRegisterUser to be showing. A null user or member
        /// dismisses it with a toast. Otherwise the member Id is copied onto the user, and the same
        /// payload as in ValidateAndRegister is built and sent.
        /// </summary>
        public void RegisterUserOnServer(User user, Member member)
        {
            if (user == null || member == null)
            {
                progressDialog.Dismiss();
                Toast.MakeText(this, "Unable to register user. Plesae try later.", ToastLength.Long).Show();
                return;
            }

            user.MailchimpSubscriptionId = member.Id;

            var deviceType = AppConstants.Device_Phone;

            if (GetString(Resource.String.device_type).Equals("Tablet"))
            {
                deviceType = AppConstants.Tablet;
            }

            var appVersion = "TP App " + PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            var registerUserRequestPayloadModel = new RegisterUserRequestPayloadModel(
                user,
                AppConstants.OS_Android,
                appVersion,
                deviceType
            );

            UserAccountHandler.RegisterUser(registerUserRequestPayloadModel, this);
        }

        /// <summary>
        /// Called by UserAccountHandler, possibly off the UI thread, so all work is marshalled with
        /// RunOnUiThread. A non-null user means success. Otherwise the server's message is shown,
        /// or a generic error text when that message is empty.
        /// </summary>
        public void UpdateUIAfterLogin(User user, string message, int code)
        {
            RunOnUiThread(() =>
            {
                progressDialog.Dismiss();

                if (user != null)
                {
                    OnSuccessRegistration(user);
                } else
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        Toast.MakeText(this, message, ToastLength.Long).Show();
                    } else
                    {
                        Toast.MakeText(this, this.GetString(Resource.String.error_something_went_wrong), ToastLength.Long).Show();
                    }
                }
            });
        }

        private void OnSuccessRegistration(User user)
        {
            if (user != null)
            {
                // AppContext.user is set to whatever SetUserDefaultValues returns for the
                // registered user before the background defaults are applied.
                AppContext.user = user;
                AppContext.user = User.SetUserDefaultValues(AppContext.user);

                SetDefaultAppBackgroundIfNeeded();

                // The serialized user goes under LocalConstants.UserKey, the logged-out flag is
                // cleared, and the email and the password typed on this screen are saved under
                // their keys.
                var json = JsonConvert.SerializeObject(user);
                AppContext.userDataHandler.saveStringValue(LocalConstants.UserKey, json);
                AppContext.userDataHandler.saveBoolValue(AppConstants.IS_User_Loggedout_Key, false);
                AppContext.userDataHandler.saveStringValue(AppConstants.User_Email_Key, user.Email);
                AppContext.userDataHandler.saveStringValue(AppConstants.User_Password_Key, edtPassword.Text);

                // Result.Ok tells the activity that started this one that registration succeeded,
                // and Finish then closes the screen.
                SetResult(Result.Ok);
                Finish();
            }
        }
    }
}

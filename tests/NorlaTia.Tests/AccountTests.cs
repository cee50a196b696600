/*
 * Drives the app through the Device harness's text commands and checks the account flows. Those
 * commands are type, tap, button, choose, date, time, offline and online, and each result is read
 * from screens, toasts, field errors and UserDataHandler preferences. Each test boots its own new
 * data folder, and TestService.NewUser supplies a service account that logs in with "secret".
 * Where the expected text comes from the service, the test first asks UserAccountHandler directly
 * through Reply.To, then waits for that same message on the device, so no service wording is
 * written into the test. LogIn is shared with BackgroundTests. Several tests reboot one folder to
 * check what survives a restart.
 */
using System;
using System.Linq;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Droid;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// The account jobs on the device against the service stand-in: start, log in, sign up, forgot
    /// password, the Profile tab, Edit Settings and log out.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Resolves a string resource through the application context, so assertions compare
        /// against the same localized text the app displays.
        /// </summary>
        static string S(int id) => Android.App.Application.Context.GetString(id);

        /// <summary>
        /// A missing view makes this throw instead of returning a value, so a wrong id fails the
        /// test loudly.
        /// </summary>
        static string Shown(Device.Device device, string id) => ((TextView)device.Find(id)).Text;

        /// <summary>
        /// Reads the validation error set on an input field; empty-field and format checks are
        /// asserted this way, while gender and date checks surface as toasts.
        /// </summary>
        static string Error(Device.Device device, string id) => ((TextView)device.Find(id)).Error;

        /// <summary>
        /// Deserializes the stored JSON again on every call, so inside WaitFor lambdas it keeps
        /// seeing whatever the app wrote last.
        /// </summary>
        static User SavedUser() => JsonConvert.DeserializeObject<User>(new UserDataHandler().getStringValue(LocalConstants.UserKey));

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so every call yields an address the
        /// service has not seen, for unknown-email and sign-up cases.
        /// </summary>
        static string NewEmail() => Guid.NewGuid().ToString("N") + "@test.example";

        /// <summary>Boots the folder and logs the user in; waits until today's rule is saved, so a reboot finds no write running.</summary>
        internal static Device.Device LogIn(User user, string folder = null)
        {
            // Passing a folder lets a caller reboot the same device data later; null means a
            // brand-new install.
            var device = Device.Device.Boot(folder ?? AppStartTests.NewDataFolder());
            device.Do("type edt_Logemail " + user.Email);
            device.Do("type edt_Logpassword secret");
            device.Do("tap btn_Login");
            // Both conditions must hold within 20 of the harness's time units: MainActivity must
            // be on top and a non-empty TodayRuleKey must be saved.
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity
                && !string.IsNullOrEmpty(new UserDataHandler().getStringValue(LocalConstants.TodayRuleKey)), 20));
            return device;
        }

        [Fact]
        public void StartRefreshesTheSavedProfileFromTheService()
        {
            var user = TestService.NewUser();
            string folder = AppStartTests.NewDataFolder();
            LogIn(user, folder);
            // Corrupts only the local copy, so a matching first name later can only have come from
            // the service.
            var stale = SavedUser();
            stale.FirstName = "Old";
            new UserDataHandler().saveStringValue(LocalConstants.UserKey, JsonConvert.SerializeObject(stale));

            // Rebooting the same folder with a saved user goes straight to MainActivity, with no
            // login screen.
            var device = Device.Device.Boot(folder);
            Assert.IsType<MainActivity>(device.TopActivity);
            // Both the saved preference and the in-memory AppContext.user must be refreshed; with
            // no timeout argument, WaitFor uses the harness default.
            Assert.True(device.WaitFor(() => SavedUser().FirstName == user.FirstName && NorlaTia.Droid.AppContext.user.FirstName == user.FirstName));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void LogInOpensMainActivityOnTheProfileTabAndSavesTheUser()
        {
            var user = TestService.NewUser();
            var device = LogIn(user);

            var prefs = new UserDataHandler();
            Assert.Equal(user.Email, SavedUser().Email);
            // Besides the user JSON, login stores the email and the typed password under their own
            // keys.
            Assert.Equal(user.Email, prefs.getStringValue(AppConstants.User_Email_Key));
            Assert.Equal("secret", prefs.getStringValue(AppConstants.User_Password_Key));
            Assert.Equal(user.FirstName + " " + user.LastName, Shown(device, "tvProfileName"));
            Assert.Equal(user.Email, Shown(device, "tvProfileEmail"));
            // A freshly created service user carries the app's default day start time, and the
            // Profile tab shows it unformatted.
            Assert.Equal(AppConfig.DefaultDayStartTime, Shown(device, "tvProfileStartTime"));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void LogInErrorsThePrivacyLinkAndTheSignUpQuestionForAnUnknownEmail()
        {
            var user = TestService.NewUser();
            var device = Device.Device.Boot(AppStartTests.NewDataFolder());
            // The checks run in a fixed order: a required email first, then email format, then a
            // required password. Each step fixes one field to reach the next check.
            device.Do("tap btn_Login");
            Assert.Equal(S(Resource.String.email_required), Error(device, "edt_Logemail"));
            device.Do("type edt_Logemail abc");
            device.Do("tap btn_Login");
            Assert.Equal(S(Resource.String.email_invalid), Error(device, "edt_Logemail"));
            device.Do("type edt_Logemail " + user.Email);
            device.Do("tap btn_Login");
            Assert.Equal(S(Resource.String.password_required), Error(device, "edt_Logpassword"));

            device.Do("type edt_Logpassword wrong");
            // Going offline only around the tap makes the connectivity check fail at that moment.
            // Online is restored before the next step needs the service.
            device.Do("offline");
            device.Do("tap btn_Login");
            device.Do("online");
            Assert.Equal(S(Resource.String.network_unavailable), device.Toasts.Last());
            // Taken straight from the service so the toast comparison below is exact. The
            // non-empty assertion stops it from matching trivially.
            string refusal = Reply.To(r => UserAccountHandler.LoginUser(new LoginRequestPayloadModel(user.Email, "wrong"), r)).Message;
            Assert.False(string.IsNullOrEmpty(refusal));
            device.Do("tap btn_Login");
            Assert.True(device.WaitFor(() => device.Toasts.Last() == refusal));
            // A refused login leaves the user on the login screen.
            Assert.IsType<LoginActivity>(device.TopActivity);

            device.Do("tap tv_Footer");
            // Single() also proves that nothing else has launched an outside intent so far.
            Assert.Equal(AppConfig.PrivacyPolicyUrl, device.OutsideIntents.Single().Data.ToString());

            string unknown = NewEmail();
            device.Do("type edt_Logemail " + unknown);
            device.Do("tap btn_Login");
            // An email the service doesn't know brings up a question offering sign-up instead of a
            // refusal toast.
            Assert.True(device.WaitFor(() => device.Screen().Contains(S(Resource.String.confirmationmessagesingup))));
            device.Do("button negative");
            // The negative button is the one that opens sign-up, and it carries the typed email
            // into the sign-up form.
            Assert.IsType<SignupActivity>(device.TopActivity);
            Assert.Equal(unknown, Shown(device, "txtSignUpEmail"));
            Assert.Empty(device.Errors);
        }

        /// <summary>
        /// Shared by sign-up and Edit Settings. Gender index 1 shows as "Female" and the date shows
        /// as "04 Mar, 1990".
        /// </summary>
        static void ChooseGenderAndBirthDate(Device.Device device)
        {
            device.Do("tap lytGender");
            device.Do("choose 1");
            device.Do("button positive");
            device.Do("tap lytDOB");
            device.Do("date 1990-03-04");
            device.Do("button positive");
        }

        [Fact]
        public void SignUpSavesTheUserWithTheDefaultDayTimesAndTheProfileTabShowsIt()
        {
            string email = NewEmail();
            var device = Device.Device.Boot(AppStartTests.NewDataFolder());
            device.Do("tap btn_Signup");
            device.Do("type txtSignUpFName Ann");
            device.Do("type txtSignUpLName Lee");
            device.Do("type txtSignUpEmail " + email);
            device.Do("type txtSignUpPassword secret");
            device.Do("type txtSignUpConfPassword secret");
            ChooseGenderAndBirthDate(device);
            // The picked date is displayed as two-digit day, short month name, a comma and the
            // year.
            Assert.Equal("04 Mar, 1990", Shown(device, "txtSignUpDOB"));
            device.Do("tap lytDOB");
            // Reopening the picker shows the chosen date; the negative button cancels without
            // changing the field.
            Assert.Contains("1990-03-04", device.Screen());
            device.Do("button negative");
            // Day, month and year in that order, whatever the culture's date order and separator.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The finally block puts the culture back so later tests on this thread are not
            // affected.
            try
            {
                foreach (string name in new[] { "en-US", "de-DE" })
                {
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(name);
                    // Parsing "04 Mar, 1990" gives {"4","3","1990"}: day and month lose their
                    // leading zeros, and the order doesn't follow the culture.
                    Assert.Equal(new[] { "4", "3", "1990" }, ((BaseActivity)device.TopActivity).GetDateParams(Shown(device, "txtSignUpDOB")));
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            device.Do("tap btnSignUp");

            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));
            var saved = SavedUser();
            Assert.Equal(email, saved.Email);
            // Sign-up stores the app's default day start and end times in the new user.
            Assert.Equal(AppConfig.DefaultDayStartTime, saved.StartTime);
            Assert.Equal(AppConfig.DefaultDayEndTime, saved.EndTime);
            Assert.Equal("secret", new UserDataHandler().getStringValue(AppConstants.User_Password_Key));
            Assert.Equal("Ann Lee", Shown(device, "tvProfileName"));
            Assert.Equal("Female", Shown(device, "tvProfileGender"));
            Assert.Equal("04 Mar, 1990", Shown(device, "tvProfileDOB"));
            Assert.Equal(AppConfig.DefaultDayEndTime, Shown(device, "tvProfileEndTime"));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void SignUpChecksEachFieldTheNetworkAndATakenEmail()
        {
            var taken = TestService.NewUser();
            var device = Device.Device.Boot(AppStartTests.NewDataFolder());
            device.Do("tap btn_Signup");
            // Each call taps Sign Up, expects one field's error, then types the value that clears
            // it, so the next call exposes the next check in order.
            void Expect(string field, int message, string next)
            {
                device.Do("tap btnSignUp");
                Assert.Equal(S(message), Error(device, field));
                device.Do("type " + field + " " + next);
            }
            Expect("txtSignUpFName", Resource.String.msg_enter_fname, "Ann");
            Expect("txtSignUpLName", Resource.String.msg_enter_lname, "Lee");
            Expect("txtSignUpEmail", Resource.String.msg_enter_email, "abc");
            // "abc" fails the format check, while the taken email passes every local check and is
            // refused only by the service at the end.
            Expect("txtSignUpEmail", Resource.String.valid_email, taken.Email);
            Expect("txtSignUpPassword", Resource.String.msg_enter_password, "secret");
            // "secre" clears the required check but differs from "secret", which makes the next
            // tap report the mismatch.
            Expect("txtSignUpConfPassword", Resource.String.msg_enter_conf_password, "secre");
            Expect("txtSignUpConfPassword", Resource.String.msg_password_mismatch, "secret");

            device.Do("tap btnSignUp");
            // A missing gender shows as a toast because there is no text field to mark.
            Assert.Equal(S(Resource.String.msg_select_gender), device.Toasts.Last());
            device.Do("tap lytGender");
            device.Do("button positive");
            // Confirming the gender dialog with nothing chosen toasts the same message a second
            // time and keeps the dialog open, so back closes it.
            Assert.Equal(2, device.Toasts.Count(t => t == S(Resource.String.msg_select_gender)));
            Assert.NotNull(device.OpenDialog);
            device.Do("back");
            device.Do("tap lytGender");
            device.Do("choose 0");
            device.Do("button positive");
            device.Do("tap btnSignUp");
            Assert.Equal(S(Resource.String.msg_select_dob), device.Toasts.Last());

            // Re-selects gender index 1 over the index 0 picked above and sets the birth date.
            ChooseGenderAndBirthDate(device);
            device.Do("offline");
            device.Do("tap btnSignUp");
            device.Do("online");
            // Sign-up uses the no_internet message, not the network_unavailable message used at
            // login.
            Assert.Equal(S(Resource.String.no_internet), device.Toasts.Last());

            // Only the taken email and a password are filled in; this is enough to get the
            // service's refusal text for comparison.
            var payload = new RegisterUserRequestPayloadModel(new User { Email = taken.Email, Password = "secret" }, AppConstants.OS_Android, AppConstants.App_Source_Code, AppConstants.Device_Phone);
            string refusal = Reply.To(r => UserAccountHandler.RegisterUser(payload, r)).Message;
            Assert.False(string.IsNullOrEmpty(refusal));
            device.Do("tap btnSignUp");
            Assert.True(device.WaitFor(() => device.Toasts.Last() == refusal));
            // A refused sign-up keeps the sign-up screen.
            Assert.IsType<SignupActivity>(device.TopActivity);
            Assert.Empty(device.Errors);
        }

        /// <summary>
        /// Opens Forgot Password from the login screen of a new install and types the given email,
        /// which may be empty.
        /// </summary>
        static Device.Device OpenForgotPassword(string email)
        {
            var device = Device.Device.Boot(AppStartTests.NewDataFolder());
            device.Do("tap tvForgotPassword");
            device.Do("type edt_ForgotEmail " + email);
            return device;
        }

        [Fact]
        public void ForgotPasswordForAKnownEmailShowsTheServiceMessageAndCloses()
        {
            var user = TestService.NewUser();
            string message = Reply.To(r => UserAccountHandler.ResetPassword(user.Email, r)).Message;
            var device = OpenForgotPassword(user.Email);
            device.Do("tap btn_ResetPassword");
            Assert.True(device.WaitFor(() => device.TopActivity is LoginActivity));
            // On success the form closes back to login, and the service's message is the only
            // toast shown.
            Assert.Equal(message, device.Toasts.Single());
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void ForgotPasswordErrorsAndAnUnknownEmailStays()
        {
            string unknown = NewEmail();
            string message = Reply.To(r => UserAccountHandler.ResetPassword(unknown, r)).Message;
            var device = OpenForgotPassword("");
            device.Do("tap btn_ResetPassword");
            Assert.Equal(S(Resource.String.email_required), Error(device, "edt_ForgotEmail"));
            device.Do("type edt_ForgotEmail abc");
            device.Do("tap btn_ResetPassword");
            Assert.Equal(S(Resource.String.email_invalid), Error(device, "edt_ForgotEmail"));
            device.Do("type edt_ForgotEmail " + unknown);
            device.Do("tap btn_ResetPassword");
            // Contains is used instead of Last because the toast only has to appear at some point.
            Assert.True(device.WaitFor(() => device.Toasts.Contains(message)));
            // For an unknown email the form stays open.
            Assert.IsType<ForgotPasswordActivity>(device.TopActivity);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void EditSettingsSavesTheProfileOnTheServiceAndTheProfileTabShowsIt()
        {
            var user = TestService.NewUser();
            var device = LogIn(user);
            device.Do("tap btnEditSettings");
            // Edit Settings opens prefilled from the logged-in user.
            Assert.Equal(user.FirstName, Shown(device, "tvFname"));
            Assert.Equal(user.Email, Shown(device, "tvEmail"));
            device.Do("type tvFname Anna");
            string email = NewEmail();
            device.Do("type tvEmail " + email);
            ChooseGenderAndBirthDate(device);
            device.Do("tap lytEndTime");
            // The end-time picker opens at 18:30 for this new user.
            Assert.Contains("TimePicker 18:30", device.Screen());
            // The 24-hour picker value 19:05 is saved and shown as "7:05 pm", a 12-hour time with
            // no leading zero and a lowercase suffix.
            device.Do("time 19:05");
            device.Do("button positive");
            device.Do("tap lytStartTime");
            device.Do("time 07:05");
            device.Do("button positive");
            device.Do("tap lytScreenEffects");
            // Screen-effect index 1 is the spotlight effect, as the Profile tab check below shows.
            device.Do("choose 1");
            device.Do("button positive");
            var prefs = new UserDataHandler();
            device.Do("check fullDayswitch");
            // Each switch writes its preference at once, before Save is tapped.
            Assert.True(prefs.getBoolValue(AppConstants.FULL_DAY_VIEW));
            device.Do("uncheck notificationSwitch");
            // The notification flag is read with a default of true, so only an explicit uncheck
            // turns it off.
            Assert.False(prefs.getBoolDefaultTrueValue(AppConstants.NOTIFICATIONS));
            device.Do("tap btnSave");

            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));
            Assert.Equal("Settings are saved successfully", device.Toasts.Last());
            // Only the first name was edited; "User" is the last name of the created service user.
            Assert.Equal("Anna User", Shown(device, "tvProfileName"));
            Assert.Equal("Female", Shown(device, "tvProfileGender"));
            Assert.Equal("04 Mar, 1990", Shown(device, "tvProfileDOB"));
            Assert.Equal("7:05 am", Shown(device, "tvProfileStartTime"));
            Assert.Equal("7:05 pm", Shown(device, "tvProfileEndTime"));
            Assert.Equal(S(Resource.String.screen_effect_spotlight), Shown(device, "tvProfileScreenEffect"));
            Assert.Equal("7:05 pm", SavedUser().EndTime);
            Assert.Equal(email, prefs.getStringValue(AppConstants.User_Email_Key));
            // Logging in on the service with the new email and the unchanged password shows that
            // the edits reached the service.
            var onService = Reply.To(r => UserAccountHandler.LoginUser(new LoginRequestPayloadModel(email, "secret"), r)).As<User>();
            Assert.Equal("Anna", onService.FirstName);
            Assert.Equal("04 Mar, 1990", onService.DOB);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void EditSettingsChecksTheFieldsTheNetworkAndTheServiceRefusal()
        {
            var other = TestService.NewUser();
            var user = TestService.NewUser();
            var device = LogIn(user);
            // Clearing these three fields on the in-memory user before opening Edit Settings makes
            // the form start without them.
            NorlaTia.Droid.AppContext.user.Gender = NorlaTia.Droid.AppContext.user.DOB = NorlaTia.Droid.AppContext.user.StartTime = "";
            device.Do("tap btnEditSettings");
            // With no start time saved, its picker opens at the current time.
            device.Do("tap lytStartTime");
            // The trailing space matches any time, since the current time changes from run to run.
            Assert.Contains("TimePicker ", device.Screen());
            device.Do("button negative");
            // A type command with no text empties the field.
            device.Do("type tvFname");
            device.Do("type tvLname");
            device.Do("tap btnSave");
            // One tap reports both missing names together.
            Assert.Equal(S(Resource.String.error_field_req_firstName), Error(device, "tvFname"));
            Assert.Equal(S(Resource.String.error_field_req_lastName), Error(device, "tvLname"));
            device.Do("type tvFname Ann");
            device.Do("type tvLname Lee");
            device.Do("type tvEmail");
            device.Do("tap btnSave");
            Assert.Equal(S(Resource.String.error_field_req_email), Error(device, "tvEmail"));
            device.Do("type tvEmail abc");
            device.Do("tap btnSave");
            Assert.Equal(S(Resource.String.invalid_email_address), Error(device, "tvEmail"));
            // Another user's email passes every local check, so only the service can refuse it
            // later.
            device.Do("type tvEmail " + other.Email);
            device.Do("tap btnSave");
            Assert.Equal(S(Resource.String.error_field_gender), device.Toasts.Last());
            device.Do("tap lytGender");
            device.Do("choose 0");
            device.Do("button positive");
            device.Do("tap btnSave");
            Assert.Equal(S(Resource.String.error_field_dob), device.Toasts.Last());
            ChooseGenderAndBirthDate(device);
            device.Do("offline");
            device.Do("tap btnSave");
            device.Do("online");
            // Edit Settings uses its own offline message, no_internet_tv.
            Assert.Equal(S(Resource.String.no_internet_tv), device.Toasts.Last());

            // Counting the toasts first lets the wait detect a new one, whatever its text.
            int toasts = device.Toasts.Count;
            device.Do("tap btnSave");
            Assert.True(device.WaitFor(() => device.Toasts.Count > toasts));
            Assert.NotEqual("Settings are saved successfully", device.Toasts.Last());
            Assert.IsType<EditSettings>(device.TopActivity);
            // After the refusal, the saved user still has the original email.
            Assert.Equal(user.Email, SavedUser().Email);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void LogOutCancelsTheRemindersAndTheNextStartShowsTheLoginScreen()
        {
            var user = TestService.NewUser();
            string folder = AppStartTests.NewDataFolder();
            var device = LogIn(user, folder);
            device.Do("tap btnMyDay");
            // Opening My Day schedules reminders, which shows up as registered alarms.
            Assert.True(device.WaitFor(() => device.Alarms.Count > 0));
            device.Do("tap btnProfile");
            device.Do("tap btnEditSettings");
            device.Do("tap tvLogout");
            device.Do("button positive");

            Assert.IsType<LoginActivity>(device.TopActivity);
            // Logging out leaves no alarms registered and sets the logged-out flag.
            Assert.Empty(device.Alarms);
            Assert.True(new UserDataHandler().getBoolValue(AppConstants.IS_User_Loggedout_Key));
            device.Do("back");
            // Back from the login screen finishes it instead of returning to MainActivity.
            Assert.Null(device.TopActivity);
            Assert.Empty(device.Errors);

            device = Device.Device.Boot(folder);
            // The flag makes the next start open the login screen even though the user data is
            // still saved.
            Assert.IsType<LoginActivity>(device.TopActivity);
            LogIn(user, folder);
            // Logging in again clears the flag, so the following boot opens MainActivity.
            Assert.False(new UserDataHandler().getBoolValue(AppConstants.IS_User_Loggedout_Key));
            Assert.IsType<MainActivity>(Device.Device.Boot(folder).TopActivity);
        }
    }
}

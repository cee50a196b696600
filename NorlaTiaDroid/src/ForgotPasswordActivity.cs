/*
 * Collects an email and checks that it is present, well formed and that the device is online, then
 * sends a reset request through UserAccountHandler with the activity as the callback. A spinner
 * dialog is shown while the request runs. UpdateUIAfterPasswordReset dismisses it, shows the
 * service's message and closes the screen with Result.Ok only on success.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Plugin.Connectivity;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Asks the service to reset the password of an email; closes when the service accepts it.
    /// </summary>
    [Activity(Icon = "@mipmap/icon", Label = "ForgotPasswordActivity", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ForgotPasswordActivity : BaseActivity, ResetPasswordUIHandler
    {
        EditText edtEmail;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_forgot_password);
            SetupStatusBar();

            edtEmail = FindViewById<EditText>(Resource.Id.edt_ForgotEmail);
            FindViewById<Button>(Resource.Id.btn_ResetPassword).Click += (sender, e) =>
            {
                ValidateAndReset();
            };
        }

        void ValidateAndReset()
        {
            var email = edtEmail.Text;
            // The checks run in order and the first failure stops the request. An empty field or a
            // malformed address marks the field with an error and focuses it, while being offline
            // only shows a toast.
            if (string.IsNullOrEmpty(email))
            {
                edtEmail.Error = GetString(Resource.String.email_required);
                edtEmail.RequestFocus();
                return;
            }
            if (!StringUtil.IsValidEmail(email))
            {
                edtEmail.Error = GetString(Resource.String.email_invalid);
                edtEmail.RequestFocus();
                return;
            }
            if (!CrossConnectivity.Current.IsConnected)
            {
                Toast.MakeText(this, GetString(Resource.String.network_unavailable), ToastLength.Long).Show();
                return;
            }

            HideKeyboard(edtEmail);
            // The dialog is kept in a field because the callback dismisses it, so it must be shown
            // before ResetPassword is called.
            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.pleasewait), GetString(Resource.String.processing_request), false);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            UserAccountHandler.ResetPassword(email, this);
        }

        public void UpdateUIAfterPasswordReset(bool status, string message)
        {
            // The callback may arrive off the UI thread, so the dialog and toast work is posted to
            // it. On failure the screen stays open for another try.
            RunOnUiThread(() =>
            {
                progressDialog.Dismiss();
                Toast.MakeText(this, string.IsNullOrEmpty(message) ? GetString(Resource.String.error_something_went_wrong) : message, ToastLength.Long).Show();
                if (status)
                {
                    SetResult(Result.Ok);
                    Finish();
                }
            });
        }
    }
}

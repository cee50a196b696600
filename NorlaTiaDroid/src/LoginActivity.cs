/*
 * Runs the login screen: it validates the email and password, checks connectivity, shows a spinner
 * and hands the request to UserAccountHandler.LoginUser with this activity as the callback.
 * UpdateUIAfterLogin receives the answer, dismisses the spinner on the UI thread and either offers
 * sign-up, completes login or shows an error. A successful login stores the user in AppContext and
 * in saved preferences, then replaces this screen with MainActivity. A sign-up that returns Ok
 * also ends here by opening MainActivity.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using NorlaTia;
using Android.Content.PM;
using Plugin.Connectivity;
using Android.Views;
using Android.Net;
using Android.Content;
using Android.Runtime;

namespace NorlaTia.Droid
{
	[Activity(Icon = "@mipmap/icon", Label = "LoginActivity",WindowSoftInputMode = SoftInput.AdjustResize|SoftInput.StateHidden, ScreenOrientation =ScreenOrientation.Portrait,ConfigurationChanges = ConfigChanges.ScreenSize|ConfigChanges.Orientation)]
	public class LoginActivity : BaseActivity , UserAccountUIHandler
    {
		TextView tvAppTitle,tvSmartestApp, tvForgotPassword, tvCopyRights,tvTermsConditions;
		EditText edtEmail, edtPassword;
		Button btnLogin, btnSignup;
		/// <summary>
		/// Request codes passed to StartActivityForResult; OnActivityResult acts only on the
		/// sign-up code.
		/// </summary>
		private const int Code_SignUp = 1001;
		private const int Code_ForgotPassword = 2001;

		ProgressDialog progressDialog;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.LoginScreenLayout);

			SetupStatusBar();


			InitViews();
		}

		private void InitViews()
		{
			tvAppTitle = FindViewById<TextView>(Resource.Id.tvAppTitle);
			tvSmartestApp = FindViewById<TextView>(Resource.Id.tvSmartestApp);

			tvAppTitle.Typeface = AppContext.tfElspeth;
			tvSmartestApp.Typeface = AppContext.tfElspeth;

			tvForgotPassword = FindViewById<TextView>(Resource.Id.tvForgotPassword);
			edtEmail = FindViewById<EditText>(Resource.Id.edt_Logemail);
			edtPassword = FindViewById<EditText>(Resource.Id.edt_Logpassword);
			btnLogin = FindViewById<Button>(Resource.Id.btn_Login);
			btnSignup = FindViewById<Button>(Resource.Id.btn_Signup);
			tvCopyRights = FindViewById<TextView>(Resource.Id.tv_Footer);

			tvForgotPassword.Click += (sender, e) =>
			{
				var intent = new Intent(this, typeof(ForgotPasswordActivity));
				StartActivityForResult(intent, Code_ForgotPassword);
			};

			btnLogin.Click += (sender, e) =>
			{
				ValidateAndLogin();
			};

			btnSignup.Click += (sender, e) =>
			{
				var intent = new Intent(this, typeof(SignupActivity));
				StartActivityForResult(intent, Code_SignUp);
			};

			

			// Tapping the footer opens the privacy policy URL in whatever app handles ACTION_VIEW.
			tvCopyRights.Click += (sender, e) =>
			{
				var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(AppConfig.PrivacyPolicyUrl));
				StartActivity(i);
			};
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, which sets an error on that field and
		/// focuses it; only input that passes every check is sent to the server.
		/// </summary>
		private void ValidateAndLogin()
		{
			var email = edtEmail.Text;
			var password = edtPassword.Text;
			bool errorAvailable = false;

			if (string.IsNullOrEmpty(email))
			{
				edtEmail.Error = GetString(Resource.String.email_required);
				edtEmail.RequestFocus();
				errorAvailable = true;
				return;
			}

			if (!StringUtil.IsValidEmail(email))
			{
				edtEmail.Error = GetString(Resource.String.email_invalid);
				edtEmail.RequestFocus();
				errorAvailable = true;
				return;
			}

			if (string.IsNullOrEmpty(password))
			{
				edtPassword.Error = GetString(Resource.String.password_required);
				edtPassword.RequestFocus();
				errorAvailable = true;
				return;
			}

			if (errorAvailable)
				return;

			LoginRequestPayloadModel model = new LoginRequestPayloadModel(email, password);
			LoginUserOnServer(model);
		}


		public void LoginUserOnServer(LoginRequestPayloadModel model)
		{
			// With no connection, the request stops before the spinner is shown, so no dialog is
			// left open.
			if (!CrossConnectivity.Current.IsConnected)
			{
				Toast.MakeText(this, GetString(Resource.String.network_unavailable), ToastLength.Long).Show();
				return;
			}
				
			HideKeyboard(edtEmail);
			// Stored in a field because UpdateUIAfterLogin dismisses it later, from the callback.
			progressDialog = ProgressDialog.Show(this, GetString(Resource.String.pleasewait), GetString(Resource.String.login_progress_message), false);
			progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);

			UserAccountHandler.LoginUser(model, this);
		}

		/// <summary>
		/// The callback may arrive off the UI thread, so all view work is posted with
		/// RunOnUiThread. The not-exist code is tested before the user, so that result opens the
		/// sign-up prompt even when a user object is present. Without a user, the server's message
		/// is shown, or a generic login error if the message is empty.
		/// </summary>
		public void UpdateUIAfterLogin(User user, string message, int code)
		{
			
				RunOnUiThread(() =>
				{
					progressDialog.Dismiss();
					
					if(code == AppConstants.CODE_USER_NOT_EXIST)
					{
						OpenSignUpConfirmationDialog();
						return;
					}
					if (user != null)
					{
						OnSuccessLogin(user);
						return;
					}

					if (!string.IsNullOrEmpty(message))
						Toast.MakeText(this, message, ToastLength.Long).Show();
					else
						Toast.MakeText(this, GetString(Resource.String.error_login), ToastLength.Long).Show();
				});
		}

		/// <summary>
		/// The positive button carries the cancel label and only dismisses the dialog; the negative
		/// button carries the ok label and opens sign-up. The dialog cannot be cancelled by back or
		/// outside touch.
		/// </summary>
		private void OpenSignUpConfirmationDialog()
		{
			using (var builder = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom)))
			{
				
				builder.SetTitle(Resources.GetString(Resource.String.sign_up));
				builder.SetMessage(Resource.String.confirmationmessagesingup);
				builder.SetPositiveButton(Resources.GetString(Resource.String.cancel), (EventHandler<DialogClickEventArgs>)null);
				builder.SetNegativeButton(Resources.GetString(Resource.String.ok), OpenSignupPage);
				var dialog = builder.Create();
				dialog.SetCancelable(false);
				dialog.Show();
				// The button exists only once the dialog has been shown, so the handler is
				// attached after Show.
				Button okButton = dialog.GetButton((int)DialogButtonType.Positive);
				okButton.Click += (sender, args) =>
				{
					dialog.Dismiss();
				};
			}
			

		}
		/// <summary>
		/// Passes the typed email so the sign-up screen can start with it filled in.
		/// </summary>
		private void OpenSignupPage(object sender,DialogClickEventArgs e)
		{
			var intent = new Intent(this, typeof(SignupActivity));
			intent.PutExtra("Email", edtEmail.Text);
			StartActivityForResult(intent, Code_SignUp);
		}

		/// <summary>
		/// When the returned id matches the user already in AppContext, only the email, birth date,
		/// names and gender are copied onto it and all other fields keep their values. A different
		/// user replaces it entirely, gets default values and may set the default app background.
		/// </summary>
		private void OnSuccessLogin(User user)
		{
			if (user != null)
			{
				string userSerialized = null;
				if (AppContext.user != null && AppContext.user.UserId == user.UserId)
				{
					AppContext.user.Email = user.Email;
					AppContext.user.DOB = user.DOB;
					AppContext.user.FirstName = user.FirstName;
					AppContext.user.LastName = user.LastName;
					AppContext.user.Gender = user.Gender;
				}
				else
				{
					AppContext.user = user;
					AppContext.user = User.SetUserDefaultValues(AppContext.user);
					SetDefaultAppBackgroundIfNeeded();
				}

				// The merged user is serialized after either branch, so the saved copy matches
				// AppContext.
				userSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(AppContext.user);
				
				AppContext.userDataHandler.saveStringValue(LocalConstants.UserKey, userSerialized);
				// Marks the session as logged in and saves the email and the typed password before
				// leaving the screen.
				AppContext.userDataHandler.saveBoolValue(AppConstants.IS_User_Loggedout_Key, false);
				//save user email and pass to shared preferences
				AppContext.userDataHandler.saveStringValue(AppConstants.User_Email_Key, user.Email);
				AppContext.userDataHandler.saveStringValue(AppConstants.User_Password_Key, edtPassword.Text);

				var intent = new Intent(this, typeof(MainActivity));
				StartActivity(intent);
				// Finishing removes the login screen from the back stack, so back from
				// MainActivity does not return here.
				this.Finish();
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Results from the forgot-password screen, and sign-ups that were not completed, leave
			// the user on this screen.
			if(resultCode == Result.Ok && requestCode == Code_SignUp)
			{
				var intent = new Intent(this, typeof(MainActivity));
				StartActivity(intent);
				this.Finish();
				return;
			}
		}

	}
}

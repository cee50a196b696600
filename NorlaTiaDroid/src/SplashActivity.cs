using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace NorlaTia.Droid
{
    /// <summary>
    /// The start screen. Launched by the system it opens MainActivity for a saved, logged-in user
    /// and the login screen otherwise; started by MainActivity with a notified card it plays the
    /// splash and returns the card.
    /// </summary>
    [Activity(Icon = "@mipmap/icon", Label = "NorlaTia", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : Activity
    {
        const int SplashMilliseconds = 1500;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_splash);

            string card = Intent.GetStringExtra("card");
            if (!string.IsNullOrEmpty(card))
            {
                Task.Delay(SplashMilliseconds).ContinueWith(t => RunOnUiThread(() =>
                {
                    Intent result = new Intent();
                    result.PutExtra("card", card);
                    SetResult(Result.Ok, result);
                    Finish();
                }));
                return;
            }

            Intent intent;
            if (AppContext.user != null && !AppContext.IsUserLoggedOut)
            {
                intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("isUserAlreadyLoggedin", true);
            }
            else
            {
                intent = new Intent(this, typeof(LoginActivity));
            }
            StartActivity(intent);
            Finish();
        }
    }
}

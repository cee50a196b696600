using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using NorlaTia.Droid.Utils;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Shared look of the card screens: the background behind the container, card text with its
    /// size and typeface, and the sponsor logo.
    /// </summary>
    public class BaseFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// The personal category photo, loaded by the screens that show it.
        /// </summary>
        public static Bitmap PersonalCatgBitmap;

        /// <summary>
        /// The personal photo when there is one, else the chosen background's downloaded image.
        /// </summary>
        public void SetParentContainerBG(Context context, View view, Bitmap personalBitmap)
        {
            Bitmap background = personalBitmap ?? BGImageHelper.GetBGImage(context, AppConstants.BackgroundImageName);
            if (background != null)
            {
                view.Background = new BitmapDrawable(context.Resources, background);
            }
        }

        public void SetCardTextWithProperties(TextView textView, string text)
        {
            textView.SetText(Html.FromHtml(text ?? string.Empty), TextView.BufferType.Spannable);
            textView.SetTextSize(ComplexUnitType.Sp, CardsUIHelper.GetCardTextSize(text));
            textView.Typeface = AppContext.tfSegoeui;
        }

        public void SetSponserLogo(ImageView imageView, Bitmap logo)
        {
            if (logo != null)
            {
                imageView.SetImageBitmap(logo);
            }
        }

        public void updateText(string message, TextView textView)
        {
            SetCardTextWithProperties(textView, message);
        }
    }
}

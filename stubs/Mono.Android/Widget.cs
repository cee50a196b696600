// Stand-in for Mono.Android's Android.Widget: text, buttons, checkable buttons, images,
// layouts, adapter-backed grids and lists (every position is bound when the adapter is set
// and again on NotifyDataSetChanged), pickers and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }

        string text = "";

        /// <summary>A new text clears an edit field's error mark, as typing does on Android.</summary>
        public string Text
        {
            get => text;
            set
            {
                if (value != text && this is EditText)
                {
                    Error = null;
                }
                text = value ?? "";
            }
        }

        public string Hint { get; set; }

        /// <summary>The error mark shown on the field, or null.</summary>
        public string Error { get; set; }

        public Typeface Typeface { get; set; }

        public GravityFlags Gravity { get; set; }

        public PaintFlags PaintFlags { get; set; }

        public Color TextColor { get; private set; }

        /// <summary>The drawable resource shown above the text (SetCompoundDrawablesWithIntrinsicBounds).</summary>
        public int TopDrawable { get; private set; }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString() ?? "";
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        /// <summary>
        /// The style argument is ignored and only the typeface is kept, unlike Android, which also
        /// applies the bold or italic style.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
        }

        public float TextSize { get; private set; }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = size;
        }

        /// <summary>
        /// Ignored here, as is SetAllCaps below; on Android both change how the text is laid out
        /// and drawn.
        /// </summary>
        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetAllCaps(bool allCaps)
        {
        }

        /// <summary>
        /// Only the top resource is kept; the left, right and bottom ones are dropped.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            TopDrawable = top;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Raises CheckedChange only when the state changes; checking a radio button unchecks the others in its group.</summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked)
                {
                    return;
                }
                isChecked = value;
                if (value && this is RadioButton && Parent is RadioGroup group)
                {
                    foreach (var other in group.Children.OfType<RadioButton>().Where(b => b != this))
                    {
                        other.Checked = false;
                    }
                }
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitXy = new ScaleType();
        }

        /// <summary>What the view shows: a drawable resource's name or a bitmap's size.</summary>
        public string Image { get; private set; }

        public void SetImageDrawable(Drawable drawable)
        {
            Image = (drawable as BitmapDrawable)?.Bitmap?.ToString();
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Image = bm?.ToString();
        }

        public void SetImageResource(int resId)
        {
            Image = Host.ResourceName("Drawable", resId);
        }

        /// <summary>
        /// The scale type is ignored.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public int CheckedRadioButtonId => Children.OfType<RadioButton>().FirstOrDefault(b => b.Checked)?.Id ?? -1;
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal readonly List<AdapterView> Views = new List<AdapterView>();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            Views.ToList().ForEach(v => v.Bind());
        }
    }

    public class AdapterView : ViewGroup
    {
        IListAdapter adapter;

        public AdapterView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                (adapter as BaseAdapter)?.Views.Remove(this);
                adapter = value;
                (adapter as BaseAdapter)?.Views.Add(this);
                Bind();
            }
        }

        /// <summary>Binds every position, handing each row its old view to reuse.</summary>
        internal void Bind()
        {
            var old = Children.ToList();
            RemoveAllViews();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                (row.Parent as ViewGroup)?.RemoveView(row);
                AddView(row);
            }
        }
    }

    public class GridView : AdapterView
    {
        public GridView(Context context) : base(context)
        {
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public int CheckedItemPosition { get; set; } = -1;

        /// <summary>
        /// Ignored here; Android scrolls the list so that the given position is shown.
        /// </summary>
        public void SetSelection(int position)
        {
        }
    }

    /// <summary>Month is 0-based, as on Android; dates after MaxDate are held at MaxDate.</summary>
    public class DatePicker : FrameLayout
    {
        DateTime date = DateTime.Today;
        long maxDate = long.MaxValue;

        public DatePicker(Context context) : base(context)
        {
        }

        public int Year => date.Year;

        public int Month => date.Month - 1;

        public int DayOfMonth => date.Day;

        public DateTime DateTime
        {
            get => date;
            set => UpdateDate(value.Year, value.Month - 1, value.Day);
        }

        public long MaxDate
        {
            get => maxDate;
            set
            {
                maxDate = value;
                UpdateDate(Year, Month, DayOfMonth);
            }
        }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            date = new DateTime(year, month + 1, dayOfMonth);
            if (maxDate != long.MaxValue)
            {
                var max = DateTimeOffset.FromUnixTimeMilliseconds(maxDate).LocalDateTime.Date;
                if (date > max)
                {
                    date = max;
                }
            }
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A shown toast is recorded in Host.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The duration is ignored, and Show records the text at once rather than queuing the
            // toast for display.
            return new Toast(text);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context.GetString(resId));
        }

        public void Show()
        {
            lock (Host.Toasts) { Host.Toasts.Add(text); }
        }
    }
}

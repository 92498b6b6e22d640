// Stand-in for the phone: Android.Widget (the views the app's layouts use, adapters, toasts, remote views).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }
        public string Text
        {
            get => text;
            set
            {
                var old = text;
                text = value ?? "";
                // Android raises TextChanged each time the text is set, even when it is unchanged;
                // this stub raises it only when the new text differs from the old.
                if (old != text) TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text));
            }
        }
        public string Hint { get; set; }
        public float TextSize { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public void SetTextColor(Android.Graphics.Color c) { }
        public void SetText(string s, BufferType type) => Text = s;
        public void SetTypeface(Android.Graphics.Typeface t, Android.Graphics.TypefaceStyle s) { }
        public enum BufferType { Normal, Spannable, Editable }
    }

    public class EditText : TextView { public EditText(Context c) : base(c) { } public void SetSelection(int i) { } }
    public class Button : TextView { public Button(Context c) : base(c) { Clickable = true; } }
    public class CompoundButton : Button
    {
        public CompoundButton(Context c) : base(c) { }
        public bool Checked { get; set; }
    }
    public class CheckBox : CompoundButton { public CheckBox(Context c) : base(c) { } }
    public class RadioButton : CompoundButton { public RadioButton(Context c) : base(c) { } }
    public class Switch : CompoundButton { public Switch(Context c) : base(c) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int ImageResource { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageResource(int id) { ImageResource = id; Drawable = new Android.Graphics.Drawables.Drawable { ResourceId = id }; }
        public void SetImageBitmap(Android.Graphics.Bitmap b) { ImageResource = 0; Drawable = new Android.Graphics.Drawables.BitmapDrawable(b); }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable d) { Drawable = d; ImageResource = d?.ResourceId ?? 0; }
        public void SetScaleType(ScaleType t) { }
        public enum ScaleType { FitXy, CenterCrop, FitCenter }
    }
    public class ImageButton : ImageView { public ImageButton(Context c) : base(c) { Clickable = true; } }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags g) => Gravity = g;
        public Android.Animation.LayoutTransition LayoutTransition { get; set; }
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public GravityFlags Gravity;
            public LayoutParams(int w, int h) : base(w, h) { }
            /// <summary>
            /// The weight is dropped in this stub, unlike Android, which keeps it in the layout
            /// params and uses it in layout.
            /// </summary>
            public LayoutParams(int w, int h, float weight) : base(w, h) { }
        }
    }
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TableLayout : LinearLayout { public TableLayout(Context c) : base(c) { } }
    public class TableRow : LinearLayout { public TableRow(Context c) : base(c) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context c) : base(c) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context c) : base(c) { } }
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context c) : base(c) { }
        public void FullScroll(FocusSearchDirection d) { }
        public void ScrollTo(int x, int y) { }
    }
    public enum FocusSearchDirection { Down = 130, Up = 33 }
    public class HorizontalScrollView : FrameLayout { public HorizontalScrollView(Context c) : base(c) { } }
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context c) : base(c) { }
        public int CheckedRadioButtonId
        {
            get
            {
                for (int i = 0; i < ChildCount; i++)
                    if (GetChildAt(i) is RadioButton r && r.Checked) return r.Id;
                return -1;
            }
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context c) : base(c) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public event EventHandler Changed;
        public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => null;
    }
    public interface IListAdapter { }

    public class ArrayAdapter : ArrayAdapter<string>
    {
        public ArrayAdapter(Context context, int layout, IList<string> items) : base(context, layout, items) { }
        public static ArrayAdapter CreateFromResource(Context context, int array, int layout) =>
            new ArrayAdapter(context, layout, context.Resources.GetStringArray(array));
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly List<T> items;
        readonly Context context;
        public ArrayAdapter(Context context, int layout, IList<T> items) { this.context = context; this.items = new List<T>(items); }
        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override long GetItemId(int position) => position;
        /// <summary>
        /// Android inflates the given layout and may reuse convertView; this stub ignores both and
        /// always returns a new plain TextView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = items[position]?.ToString() };
        public void SetDropDownViewResource(int layout) { }
    }

    /// <summary>A view that builds one item view per adapter item through GetView.</summary>
    public class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        public AdapterView(Context c) : base(c) { }
        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Refresh;
                adapter = value;
                if (adapter != null) adapter.Changed += Refresh;
                Refresh(null, null);
            }
        }
        int built;
        /// <summary>As a real layout pass re-reads the adapter's count, items added since are built now.</summary>
        protected override void OnLayoutPass()
        {
            if (adapter != null && adapter.Count != built) Refresh(null, null);
        }
        void Refresh(object s, EventArgs e)
        {
            RemoveAllViews();
            if (adapter == null) return;
            built = adapter.Count;
            for (int i = 0; i < adapter.Count; i++)
            {
                var v = adapter.GetView(i, null, this);
                int pos = i;
                if (v != null)
                {
                    AddView(v);
                    // In Android an item click listener works whatever the order of setup; here a
                    // click is wired only if ItemClick already has a handler when the items are
                    // built and the item view has no click handler of its own.
                    if (ItemClick != null && !v.HasClick)
                        v.Click += (a, b) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, v, pos, pos));
                }
            }
        }
        public int SelectedItemPosition { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }
    public class GridView : AdapterView
    {
        public GridView(Context c) : base(c) { }
        public int NumColumns { get; set; }
        public void InvalidateViews() => Adapter = Adapter;
    }
    public class ListView : AdapterView { public ListView(Context c) : base(c) { } }
    public class Spinner : AdapterView { public Spinner(Context c) : base(c) { } }

    public enum ToastLength { Short = 0, Long = 1 }
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string t) { text = t; }
        /// <summary>
        /// MakeText ignores the length and Show displays nothing, unlike Android; the text is only
        /// added to Phone.Toasts.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength length) => new Toast(text);
        public void Show() { lock (Phone.Toasts) Phone.Toasts.Add(text); }
    }

    /// <summary>The widget's views as the app's service sets them; the device reads them.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        public readonly string Package;
        public readonly int Layout;
        public readonly Dictionary<int, string> Texts = new Dictionary<int, string>();
        public readonly Dictionary<int, ViewStates> Visibility = new Dictionary<int, ViewStates>();
        public readonly Dictionary<int, Android.App.PendingIntent> Clicks = new Dictionary<int, Android.App.PendingIntent>();
        public readonly Dictionary<int, int> Progress = new Dictionary<int, int>();
        public RemoteViews(string package, int layout) { Package = package; Layout = layout; }
        public void SetTextViewText(int id, string text) { lock (this) Texts[id] = text; }
        public void SetViewVisibility(int id, ViewStates v) { lock (this) Visibility[id] = v; }
        public void SetOnClickPendingIntent(int id, Android.App.PendingIntent p) { lock (this) Clicks[id] = p; }
        /// <summary>
        /// This stub ignores text size here and the image calls below, while Android applies them
        /// to the widget.
        /// </summary>
        public void SetTextViewTextSize(int id, int unit, float size) { }
        /// <summary>
        /// Only the progress is kept; max and indeterminate are dropped, unlike Android, which
        /// applies all three.
        /// </summary>
        public void SetProgressBar(int id, int max, int progress, bool indeterminate) { lock (this) Progress[id] = progress; }
        public void SetImageViewResource(int id, int res) { }
        public void SetImageViewBitmap(int id, Android.Graphics.Bitmap b) { }
    }
}

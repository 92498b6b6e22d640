// Stand-in for the phone: Android.Views (the view tree, events, the layout inflater, animations that end at once).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, Center = 17, CenterHorizontal = 1, CenterVertical = 16, Start = 8388611, End = 8388613 }

    [Flags]
    public enum SoftInput { AdjustResize = 16, StateHidden = 2 }

    public interface IViewParent { IViewParent Parent { get; } }

    public class View : Java.Lang.Object
    {
        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1;
        public float TranslationY { get; set; }
        public float TranslationX { get; set; }
        public float Rotation { get; set; }
        public int ScrollY { get; set; }
        public object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int BackgroundResource { get; private set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        /// <summary>
        /// Width and Height start at fixed values and are never measured, while on Android both
        /// stay 0 until the view is laid out.
        /// </summary>
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 100;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public View(Context context) { Context = context; }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; } = true;
        }

        public virtual View FindViewById(int id) => Id == id && id != 0 ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }
        public bool PerformLongClick()
        {
            if (LongClick == null) return false;
            LongClick(this, new LongClickEventArgs());
            return true;
        }
        public bool HasClick => Click != null || LongClick != null;

        public void SetBackgroundResource(int id) { BackgroundResource = id; Background = Android.Graphics.Drawables.Drawable.Of(id); }
        /// <summary>
        /// The color is dropped, and the background becomes a plain Drawable.
        /// </summary>
        public void SetBackgroundColor(Android.Graphics.Color c) { BackgroundResource = 0; Background = new Android.Graphics.Drawables.Drawable(); }
        /// <summary>
        /// SetY, SetX, BringToFront and SetPadding do nothing here, while Android moves, reorders
        /// or pads the view.
        /// </summary>
        public void SetY(float y) { }
        public void SetX(float x) { }
        public void BringToFront() { }
        public void SetPadding(int l, int t, int r, int b) { }
        /// <summary>
        /// Always true, while Android returns false when the view cannot take focus.
        /// </summary>
        public bool RequestFocus() => true;
        /// <summary>
        /// The animation is not played: only its AnimationEnd is posted to the UI thread, while
        /// Android runs it for its duration first.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation a) => a?.Finish();
        public void ClearAnimation() { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public void Invalidate() { }
        public bool Post(Action a) { Phone.Post(a); return true; }
        public bool PostDelayed(Action a, long ms) { Phone.PostDelayed(a, ms); return true; }
        public IBinder WindowToken => null;
        public interface IBinder { }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        /// <summary>The child views, as laid out now (a layout pass may rebuild them first).</summary>
        public IReadOnlyList<View> Children { get { OnLayoutPass(); return children; } }
        protected virtual void OnLayoutPass() { }
        public int ChildCount => children.Count;
        public View GetChildAt(int i) => i >= 0 && i < children.Count ? children[i] : null;

        public virtual void AddView(View child) => AddView(child, children.Count);
        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved from it, where Android throws, and an
            // index past the end is clamped to the end instead of throwing.
            if (child.Parent is ViewGroup old) old.children.Remove(child);
            child.Parent = this;
            if (index < 0 || index > children.Count) index = children.Count;
            children.Insert(index, child);
        }
        public void AddView(View child, LayoutParams p) { child.LayoutParameters = p; AddView(child); }
        public void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        public void AddView(View child, int index, LayoutParams p) { child.LayoutParameters = p; AddView(child, index); }
        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
        public void RemoveViewAt(int i) => RemoveView(children[i]);

        public override View FindViewById(int id)
        {
            var me = base.FindViewById(id);
            if (me != null) return me;
            foreach (var c in children.ToList())
            {
                var v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public int Width, Height;
            public LayoutParams(int w, int h) { Width = w; Height = h; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;
            public MarginLayoutParams(int w, int h) : base(w, h) { }
            public void SetMargins(int l, int t, int r, int b) { LeftMargin = l; TopMargin = t; RightMargin = r; BottomMargin = b; }
        }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        readonly List<Action> ends = new List<Action>();
        Android.Animation.Animator.IAnimatorListener listener;
        public ViewPropertyAnimator(View v) { view = v; }
        public ViewPropertyAnimator Alpha(float a) { ends.Add(() => view.Alpha = a); return this; }
        public ViewPropertyAnimator TranslationY(float y) { ends.Add(() => view.TranslationY = y); return this; }
        public ViewPropertyAnimator TranslationX(float x) { ends.Add(() => view.TranslationX = x); return this; }
        public ViewPropertyAnimator Rotation(float r) { ends.Add(() => view.Rotation = r); return this; }
        /// <summary>
        /// Scale and timing calls are ignored and add nothing to the end values.
        /// </summary>
        public ViewPropertyAnimator ScaleX(float s) => this;
        public ViewPropertyAnimator ScaleY(float s) => this;
        public ViewPropertyAnimator SetDuration(long ms) => this;
        public ViewPropertyAnimator SetStartDelay(long ms) => this;
        /// <summary>Animations end at once: the end values are applied and the listener told.</summary>
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener l)
        {
            listener = l;
            Phone.Post(() =>
            {
                foreach (var e in ends) e();
                var a = new Android.Animation.Animator();
                listener?.OnAnimationStart(a);
                listener?.OnAnimationEnd(a);
            });
            return this;
        }
        public void Start() => Phone.Post(() => { foreach (var e in ends) e(); });
    }

    public class Window : Java.Lang.Object
    {
        public void SetSoftInputMode(SoftInput mode) { }
        public void AddFlags(WindowManagerFlags f) { }
        public void ClearFlags(WindowManagerFlags f) { }
        public void SetStatusBarColor(Android.Graphics.Color c) { }
        public View DecorView => null;
    }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128, DrawsSystemBarBackgrounds = int.MinValue, TranslucentStatus = 0x4000000 }

    /// <summary>Builds views from the app's layout files (Resources/layout/*.axml embedded in its assembly).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> viewTypes;
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int layout, ViewGroup root) => Inflate(layout, root, root != null);
        public View Inflate(int layout, ViewGroup root, bool attach)
        {
            var name = Phone.ResourceName("Layout", layout) ?? throw new InvalidOperationException("no layout " + layout);
            var view = Build(Load("layout." + name + ".axml"));
            if (root != null && attach) { root.AddView(view); return root; }
            return view;
        }

        static XElement Load(string resource)
        {
            using (var s = Phone.AppResource(resource) ?? throw new InvalidOperationException("no resource " + resource))
                return XElement.Load(s);
        }

        View Build(XElement e)
        {
            if (e.Name.LocalName == "include")
            {
                var layout = e.Attribute("layout").Value.Split('/').Last();
                var inc = Build(Load("layout." + layout + ".axml"));
                var id = e.Attribute(A + "id");
                if (id != null) inc.Id = IdOf(id.Value);
                return inc;
            }
            // A merge root becomes a LinearLayout of its own, where Android adds its children
            // straight to the parent.
            if (e.Name.LocalName == "merge") e.Name = "LinearLayout";
            var type = ViewType(e.Name.LocalName);
            var v = (View)System.Activator.CreateInstance(type, context);
            foreach (var a in e.Attributes())
            {
                if (a.Name.Namespace != A) continue;
                var val = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id": v.Id = IdOf(val); break;
                    case "visibility": v.Visibility = val == "gone" ? ViewStates.Gone : val == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
                    case "enabled": v.Enabled = val != "false"; break;
                    case "text": if (v is Android.Widget.TextView t) t.Text = val; break;
                    case "hint": if (v is Android.Widget.TextView h) h.Hint = val; break;
                    case "src": if (v is Android.Widget.ImageView i) i.SetImageResource(Phone.ResourceId("Drawable", val.Split('/').Last())); break;
                    // layout_gravity goes into Tag, and only when Tag is unset, instead of into
                    // the layout parameters, and any attribute not listed here is ignored.
                    case "layout_gravity": v.Tag ??= val; break;
                }
            }
            if (v is ViewGroup g)
                foreach (var c in e.Elements())
                    g.AddView(Build(c));
            return v;
        }

        static int IdOf(string val) => Phone.ResourceId("Id", val.Split('/').Last());

        static Type ViewType(string name)
        {
            lock (typeof(LayoutInflater))
            {
                viewTypes ??= typeof(View).Assembly.GetTypes()
                    .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
                    .GroupBy(t => t.Name)
                    .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Namespace == "Android.Widget" ? 0 : 1).First());
            }
            var simple = name.Split('.').Last();
            return viewTypes.TryGetValue(simple, out var type) ? type : throw new InvalidOperationException("no view class " + name);
        }

        /// <summary>A string-array of the app's values/*.xml.</summary>
        public static string[] StringArray(int id)
        {
            var name = Phone.ResourceName("Array", id);
            foreach (var res in Phone.AppAssembly.GetManifestResourceNames().Where(n => n.Contains(".values.")))
            {
                using var s = Phone.AppAssembly.GetManifestResourceStream(res);
                var arr = XElement.Load(s).Elements("string-array").FirstOrDefault(x => (string)x.Attribute("name") == name);
                if (arr != null) return arr.Elements("item").Select(x => x.Value).ToArray();
            }
            return new string[0];
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.Views.View.IBinder token, HideSoftInputFlags flags) => true;
        public void ToggleSoftInput(ShowFlags show, HideSoftInputFlags hide) { }
    }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public class AnimationEndEventArgs : EventArgs { }
        internal void Finish() => Phone.Post(() => AnimationEnd?.Invoke(this, new AnimationEndEventArgs()));
    }
}

namespace Android.Animation
{
    public enum LayoutTransitionType { Changing = 4, ChangeAppearing = 0, ChangeDisappearing = 1, Appearing = 2, Disappearing = 3 }
    public class LayoutTransition : Java.Lang.Object
    {
        public void EnableTransitionType(LayoutTransitionType t) { }
        public void SetDuration(long ms) { }
    }

    public class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }
}

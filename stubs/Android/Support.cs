// Stand-in for the phone: the Android support libraries the app uses (AppCompat, fragments, pager, drawer, tabs, compat helpers).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Views
{
    public class Display : Java.Lang.Object { }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity { }
}

namespace Android.Support.V4.App
{
    public class FragmentActivity : Activity
    {
        public FragmentManager SupportFragmentManager { get; } = new FragmentManager();
        public FragmentManager FragmentManager => SupportFragmentManager;
    }

    public class FragmentManager : Java.Lang.Object { }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Android.Views.View View { get; internal set; }
        public virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) => null;
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm) { }
        public abstract Fragment GetItem(int position);
    }

    public static class ActivityCompat
    {
        /// <summary>The request waits for the device's answer (`grant` or `deny`).</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(Phone.Granted.Contains))
                Phone.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));
            else
                Phone.PermissionRequest = (activity, requestCode, permissions);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Phone.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }

    /// <summary>Shows the view of its adapter's current fragment.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current = -1;
        public ViewPager(Context c) : base(c) { }
        public PagerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; CurrentItem = 0; }
        }
        public int CurrentItem
        {
            get => current;
            set
            {
                current = value;
                RemoveAllViews();
                // Only the current page is built, on its first showing, with OnCreate and
                // OnCreateView called directly, while Android's pager also keeps neighbouring
                // pages and runs fragments through the FragmentManager.
                if (adapter is Android.Support.V4.App.FragmentPagerAdapter fa && value < fa.Count)
                {
                    var f = fa.GetItem(value);
                    if (f.View == null)
                    {
                        f.Activity = Phone.Current;
                        f.OnCreate(null);
                        f.View = f.OnCreateView(new LayoutInflater(Context), this, null);
                    }
                    if (f.View != null) AddView(f.View);
                }
            }
        }
    }
}

namespace Java.Lang
{
    public interface ICharSequence { }
    public class String : Object, ICharSequence
    {
        readonly string s;
        public String(string s) { this.s = s; }
        public override string ToString() => s;
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>A drawer: its side panels (children with layout_gravity) show only while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context c) : base(c) { }
        public bool Open { get; private set; }
        IEnumerable<Android.Views.View> Panels => Children.Skip(1);
        void Show(bool open)
        {
            Open = open;
            foreach (var p in Panels) p.Visibility = open ? ViewStates.Visible : ViewStates.Gone;
        }
        public override void AddView(Android.Views.View child, int index)
        {
            base.AddView(child, index);
            if (ChildCount > 1) child.Visibility = Open ? ViewStates.Visible : ViewStates.Gone;
        }
        /// <summary>
        /// The gravity or drawer argument is ignored, so one open state covers every side panel,
        /// where Android tracks each drawer on its own.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => Open;
        public bool IsDrawerOpen(Android.Views.View drawer) => Open;
        public void OpenDrawer(int gravity) => Show(true);
        public void OpenDrawer(int gravity, bool animate) => Show(true);
        public void OpenDrawer(Android.Views.View drawer) => Show(true);
        public void CloseDrawer(int gravity) => Show(false);
        public void CloseDrawer(Android.Views.View drawer) => Show(false);
        public void CloseDrawers() => Show(false);
        /// <summary>
        /// Lock modes are ignored, so a locked drawer still opens and closes.
        /// </summary>
        public void SetDrawerLockMode(int mode) { }
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : Android.Widget.FrameLayout { public NavigationView(Context c) : base(c) { } }

    /// <summary>Tabs set up from a pager's titles; selecting one shows that page and raises TabSelected.</summary>
    public class TabLayout : Android.Widget.LinearLayout
    {
        Android.Support.V4.View.ViewPager pager;
        public TabLayout(Context c) : base(c) { }
        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public class Tab : Java.Lang.Object
        {
            public int Position { get; internal set; }
            public string Text { get; internal set; }
        }
        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab t) { Tab = t; }
            public Tab Tab { get; }
        }

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            RemoveAllViews();
            for (int i = 0; i < pager.Adapter.Count; i++)
            {
                var tab = new Tab { Position = i, Text = pager.Adapter.GetPageTitleFormatted(i)?.ToString() };
                var b = new Android.Widget.Button(Context) { Text = tab.Text };
                b.Click += (s, e) => Select(tab);
                AddView(b);
            }
        }
        void Select(Tab t)
        {
            pager.CurrentItem = t.Position;
            for (int i = 0; i < ChildCount; i++) GetChildAt(i).Selected = i == t.Position;
            // TabSelected is raised even when the tab was already selected, where Android raises
            // TabReselected instead.
            TabSelected?.Invoke(this, new TabSelectedEventArgs(t));
        }
    }
}

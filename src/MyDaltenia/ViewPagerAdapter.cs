/*
 * Feeds a ViewPager its pages and tab titles from two parallel lists; addFragment appends a
 * fragment and its title together, so index i in both lists is the same page, and Count, GetItem
 * and GetPageTitleFormatted all read them by that position.
 */
using System.Collections.Generic;
using Android.Support.V4.App;

namespace MyDaltenia
{
    public class ViewPagerAdapter : FragmentPagerAdapter
    {
        List<Fragment> fragments = new List<Fragment>();
        List<string> titles = new List<string>();

        public ViewPagerAdapter(FragmentManager manager) : base(manager)
        {
        }

        public void addFragment(Fragment fragment, string title)
        {
            fragments.Add(fragment);
            titles.Add(title);
        }

        public override int Count
        {
            get { return fragments.Count; }
        }

        public override Fragment GetItem(int position)
        {
            return fragments[position];
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            // The title is wrapped in a Java string because the pager asks for an ICharSequence,
            // not a C# string.
            return new Java.Lang.String(titles[position]);
        }
    }
}

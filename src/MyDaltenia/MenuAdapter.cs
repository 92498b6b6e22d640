/*
 * Drives a one-level expandable menu. Only top-level items are stored, and the shown list is
 * rebuilt on every index or count request by inserting the submenus of the single opened item
 * directly after it. Tapping an item that has a submenu toggles it open or closed and refreshes
 * the list, then runs the item's own handler if it has one.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class MenuItems
    {
        public string Text = "";
        public int drawableid = 0;
        public EventHandler ev;
        public bool hasMenu = false;
        public bool hasParent = false;
        public List<MenuItems> Submenus = new List<MenuItems>();
    }

    public class MenuAdapter : ItemsAdapter<MenuItems>
    {
        /// <summary>
        /// At most one parent is expanded at a time. Opening another parent replaces it, and
        /// tapping the open parent again collapses it.
        /// </summary>
        MenuItems opened = null;

        public MenuAdapter(Context context) : base(context, Resource.Layout.MenuItem)
        {
        }

        List<MenuItems> Shown()
        {
            var list = new List<MenuItems>();
            foreach (var item in items)
            {
                list.Add(item);
                // For example, with items A, B and C, and B opened with two submenus, Shown gives
                // A, B, B1, B2, C and Count is 5.
                if (item == opened)
                    list.AddRange(item.Submenus);
            }
            return list;
        }

        public override MenuItems this[int position]
        {
            get { return Shown()[position]; }
        }

        public override int Count
        {
            get { return Shown().Count; }
        }

        protected override void Bind(View view, MenuItems item)
        {
            view.FindViewById<TextView>(Resource.Id.MenuItemText).Text = item.Text;
            if (item.drawableid != 0)
                view.FindViewById<ImageView>(Resource.Id.MenuItemIcon).SetImageResource(item.drawableid);
            view.Click += (sender, e) =>
            {
                try
                {
                    if (item.hasMenu)
                    {
                        opened = opened == item ? null : item;
                        NotifyDataSetChanged();
                    }
                    if (item.ev != null)
                        item.ev(sender, e);
                }
                catch (Exception)
                {
                }
            };
        }
    }
}

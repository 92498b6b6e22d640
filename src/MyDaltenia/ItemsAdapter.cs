/*
 * Base list adapter over a public item list. For each position it inflates a fresh row from one
 * fixed layout and passes the row and its item to the subclass's Bind.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public abstract class ItemsAdapter<T> : BaseAdapter<T>
    {
        protected Context context;
        readonly int layout;
        public List<T> items = new List<T>();

        protected ItemsAdapter(Context context, int layout)
        {
            this.context = context;
            this.layout = layout;
        }

        public override T this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new view is inflated on every call and convertView is ignored, so click handlers
            // that Bind attaches never accumulate on a reused row.
            View view = LayoutInflater.From(context).Inflate(layout, parent, false);
            try
            {
                // A Bind failure is swallowed, so that item shows as an unfilled row instead of
                // breaking the whole list.
                Bind(view, this[position]);
            }
            catch (Exception)
            {
            }
            return view;
        }

        protected abstract void Bind(View view, T item);
    }
}

using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class MultiItemsAdapter : BaseAdapter<string>
    {
        Context context;
        public List<string> items = new List<string>();

        public MultiItemsAdapter(Context context)
        {
            this.context = context;
        }

        public override string this[int position]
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
            View view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.MultiItem, parent, false);
            try
            {
                view.FindViewById<TextView>(Resource.Id.MultiItemText).Text = items[position];
            }
            catch (Exception)
            {
            }
            return view;
        }
    }
}

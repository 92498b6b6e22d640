using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class TransactionItem
    {
        public string Id = "";
        public string Text = "";
        public string Info = "";
        public string Type = "";
        public string Time = "";
    }

    public class TransactionAdapter : BaseAdapter<TransactionItem>
    {
        Context context;
        public List<TransactionItem> items = new List<TransactionItem>();

        public TransactionAdapter(Context context)
        {
            this.context = context;
        }

        public override TransactionItem this[int position]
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
            View view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.TransactionItem, parent, false);
            try
            {
                var item = items[position];
                view.FindViewById<TextView>(Resource.Id.TransactionItemText).Text = item.Text;
                view.FindViewById<TextView>(Resource.Id.TransactionItemInfo).Text = item.Info;
                view.FindViewById<TextView>(Resource.Id.TransactionItemType).Text = item.Type;
                view.FindViewById<TextView>(Resource.Id.TransactionItemTime).Text = item.Time;
            }
            catch (Exception)
            {
            }
            return view;
        }
    }
}

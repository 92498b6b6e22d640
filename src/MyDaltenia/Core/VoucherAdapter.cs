using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class VoucherAdapter : BaseAdapter<Voucher>
    {
        Context context;
        public List<Voucher> items = new List<Voucher>();

        public VoucherAdapter(Context context)
        {
            this.context = context;
        }

        public override Voucher this[int position]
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
            View view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.VoucherItem, parent, false);
            try
            {
                view.FindViewById<TextView>(Resource.Id.VoucherTxt).Text = items[position].Description;
            }
            catch (Exception)
            {
            }
            return view;
        }
    }
}

using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class QuickPromotionItem
    {
        public string ID = "";
        public string Header = "";
        public string Text = "";
        public string Price = "";
        public EventHandler ev;
    }

    public class QuickPromotionAdapter : BaseAdapter<QuickPromotionItem>
    {
        Context context;
        public List<QuickPromotionItem> items = new List<QuickPromotionItem>();

        public QuickPromotionAdapter(Context context)
        {
            this.context = context;
        }

        public override QuickPromotionItem this[int position]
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
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.QuickPromotionItem, parent, false);
            try
            {
                var item = items[position];
                view.FindViewById<TextView>(Resource.Id.QuickPromotionItemHeader).Text = item.Header;
                view.FindViewById<TextView>(Resource.Id.QuickPromotionItemText).Text = item.Text;
                view.FindViewById<TextView>(Resource.Id.QuickPromotionItemPrice).Text = item.Price;
                view.Click += (sender, e) =>
                {
                    try
                    {
                        if (item.ev != null)
                            item.ev(sender, e);
                    }
                    catch (Exception)
                    {
                    }
                };
            }
            catch (Exception)
            {
            }
            return view;
        }
    }
}

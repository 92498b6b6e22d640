/*
 * Binds promotion entries into rows, filling header, text and price. When a row is tapped, the
 * entry's own click handler runs, and any exception from that handler is ignored.
 */
using System;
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

    public class QuickPromotionAdapter : ItemsAdapter<QuickPromotionItem>
    {
        public QuickPromotionAdapter(Context context) : base(context, Resource.Layout.QuickPromotionItem)
        {
        }

        protected override void Bind(View view, QuickPromotionItem item)
        {
            view.FindViewById<TextView>(Resource.Id.QuickPromotionItemHeader).Text = item.Header;
            view.FindViewById<TextView>(Resource.Id.QuickPromotionItemText).Text = item.Text;
            view.FindViewById<TextView>(Resource.Id.QuickPromotionItemPrice).Text = item.Price;
            // Handlers do not stack here because ItemsAdapter inflates a fresh row on every call,
            // so each row holds exactly one handler.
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
    }
}

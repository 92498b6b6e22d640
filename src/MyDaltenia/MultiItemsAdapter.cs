/*
 * List adapter for plain strings that puts each item into the text view of its row layout.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class MultiItemsAdapter : ItemsAdapter<string>
    {
        public MultiItemsAdapter(Context context) : base(context, Resource.Layout.MultiItem)
        {
        }

        protected override void Bind(View view, string item)
        {
            view.FindViewById<TextView>(Resource.Id.MultiItemText).Text = item;
        }
    }
}

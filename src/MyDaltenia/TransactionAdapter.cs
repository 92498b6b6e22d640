/*
 * Fills list rows for transactions: TransactionItem carries plain display strings, and
 * TransactionAdapter, built on ItemsAdapter with the TransactionItem layout, copies Text, Info,
 * Type and Time into that row's four text views whenever a row is bound.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class TransactionItem
    {
        /// <summary>
        /// Every field defaults to an empty string, so an item left unfilled binds blank text
        /// rather than null.
        /// </summary>
        public string Id = "";
        public string Text = "";
        public string Info = "";
        public string Type = "";
        public string Time = "";
    }

    public class TransactionAdapter : ItemsAdapter<TransactionItem>
    {
        public TransactionAdapter(Context context) : base(context, Resource.Layout.TransactionItem)
        {
        }

        /// <summary>
        /// Each text view is looked up by id on every bind, so a row layout that lacks one of these
        /// ids makes FindViewById return null and the assignment throw.
        /// </summary>
        protected override void Bind(View view, TransactionItem item)
        {
            view.FindViewById<TextView>(Resource.Id.TransactionItemText).Text = item.Text;
            view.FindViewById<TextView>(Resource.Id.TransactionItemInfo).Text = item.Info;
            view.FindViewById<TextView>(Resource.Id.TransactionItemType).Text = item.Type;
            view.FindViewById<TextView>(Resource.Id.TransactionItemTime).Text = item.Time;
        }
    }
}

/*
 * Binds each voucher row of the VoucherItem layout by putting the voucher's Description into its
 * single text view.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyDaltenia
{
    public class VoucherAdapter : ItemsAdapter<Voucher>
    {
        public VoucherAdapter(Context context) : base(context, Resource.Layout.VoucherItem)
        {
        }

        protected override void Bind(View view, Voucher item)
        {
            view.FindViewById<TextView>(Resource.Id.VoucherTxt).Text = item.Description;
        }
    }
}

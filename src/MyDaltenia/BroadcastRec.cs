/*
 * Routes click broadcasts. An action matching MyDalteniaService.ProfileClick opens the main
 * activity, otherwise the static callback runs when one is set, and with no callback the
 * background service is started.
 */
using System;
using Android.App;
using Android.Content;

namespace MyDaltenia
{
    [BroadcastReceiver(Label = "BroadcastRec")]
    [IntentFilter(new string[] { "ir.daltenia.soft.myhiweb.action.WIDGET_CLICK", "ir.daltenia.soft.myhiweb.action.Profile_Click" })]
    public class BroadcastRec : BroadcastReceiver
    {
        // This static hook takes the place of the service start for every action except the
        // profile click, as long as it is non-null.
        public static Action Act = null;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (intent.Action == MyDalteniaService.ProfileClick)
                {
                    var open = new Intent(context, typeof(main));
                    // The activity is started from a receiver context that has no task of its own,
                    // so the NewTask flag is required.
                    open.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(open);
                }
                else if (Act != null)
                {
                    Act();
                }
                else
                {
                    context.StartService(new Intent(context, typeof(MyDalteniaService)));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

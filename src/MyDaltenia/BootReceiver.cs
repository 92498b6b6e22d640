/*
 * When the app's custom boot action is broadcast, this receiver starts the background service and
 * then sets its static started flag. If the start throws, the flag stays unset and the failure is
 * swallowed.
 */
using System;
using Android.App;
using Android.Content;

namespace MyDaltenia
{
    [BroadcastReceiver(Label = "BootReceiver")]
    [IntentFilter(new string[] { "ir.daltenia.soft.MyDaltenia.action.BOOT" })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                context.StartService(new Intent(context, typeof(MyDalteniaService)));
                MyDalteniaService.started = true;
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Home-screen widget provider whose update only starts the background service. A failed start is
 * swallowed, so an update broadcast never throws out of the provider.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;

namespace MyDaltenia
{
    [BroadcastReceiver(Label = "My Daltenia")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/daltenia_widget_provider")]
    public class MyDalteniaWidget : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            try
            {
                context.StartService(new Intent(context, typeof(MyDalteniaService)));
            }
            catch (Exception)
            {
            }
        }
    }
}

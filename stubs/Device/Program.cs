// Stand-in for the phone's host: starts the app's launcher activity on the Android stand-in and reads
// commands from standard input, one a line, printing what a phone would show. `help` lists them.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

static class Device
{
    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Phone.DataDir = Environment.GetEnvironmentVariable("MYDALTENIA_DEVICE_DATA") ?? Phone.DataDir;
        Phone.Start(typeof(MyDaltenia.main).Assembly);
        Phone.Launch(Phone.Launcher, null);
        Settle(500);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit") break;
            if (line == "") continue;
            string output;
            try { output = Run(line); }
            catch (Exception e) { output = "error: " + e.Message; }
            Console.WriteLine(output.TrimEnd());
            Console.WriteLine("--");
        }
    }

    static string Run(string line)
    {
        var parts = line.Split(' ', 2);
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "screen": Settle(200); return Phone.Ui(Screen);
            case "tap": Phone.Ui(() => Tap(arg, false)); break;
            case "longtap": Phone.Ui(() => Tap(arg, true)); break;
            case "type":
                {
                    var a = arg.Split(' ', 2);
                    // The text is set directly, with no check that the field is shown, enabled or
                    // focused, which typing on a phone would need.
                    Phone.Ui(() => ((TextView)Find(a[0])).Text = a.Length > 1 ? a[1] : "");
                    break;
                }
            case "back": Phone.Ui(() => Phone.Current.OnBackPressed()); break;
            case "pick":
                {
                    var c = Phone.Chooser ?? throw new Exception("no chooser is open");
                    Phone.Chooser = null;
                    var data = new Intent().SetData(Android.Net.Uri.Parse("file://" + Path.GetFullPath(arg)));
                    Phone.Ui(() => c.activity.DeliverResult(c.code, Result.Ok, data));
                    break;
                }
            case "date":
                {
                    var d = arg.Split(' ').Select(int.Parse).ToArray();
                    var p = (Com.Mohamadamin.Persianmaterialdatetimepicker.Date.DatePickerDialog)Phone.DatePicker ?? throw new Exception("no date picker is open");
                    Phone.Ui(() => p.Pick(d[0], d[1], d[2]));
                    break;
                }
            case "grant":
            case "deny":
                {
                    var r = Phone.PermissionRequest ?? throw new Exception("no permission request");
                    Phone.PermissionRequest = null;
                    // Every requested permission is granted or denied in one step, while Android's
                    // dialog asks about them one at a time.
                    if (parts[0] == "grant") foreach (var p in r.permissions) Phone.Granted.Add(p);
                    var res = r.permissions.Select(_ => parts[0] == "grant" ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
                    Phone.Ui(() => r.activity.OnRequestPermissionsResult(r.code, r.permissions, res));
                    break;
                }
            case "open": Phone.Dispatch(Application.Context, new Intent(Intent.ActionView, Android.Net.Uri.Parse(arg))); break;
            case "intents": lock (Phone.Handed) return string.Join("\n", Phone.Handed.Select(i => "intent: " + i));
            case "notifications":
                lock (Phone.Notifications)
                    return string.Join("\n", Phone.Notifications.Select((n, i) => "notification " + i + ": " + n.Title + " | " + n.Text + (n.HasPicture ? " [picture]" : "")));
            case "notification-tap":
            case "notification-dismiss":
                {
                    Notification n;
                    lock (Phone.Notifications) n = Phone.Notifications[int.Parse(arg)];
                    (parts[0] == "notification-tap" ? n.ContentIntent : n.DeleteIntent)?.Send();
                    break;
                }
            case "widget": Settle(200); return Widget();
            case "widget-tap":
                {
                    var w = Phone.Widget ?? throw new Exception("no widget");
                    lock (w) w.Clicks[Phone.ResourceId("Id", arg)].Send();
                    break;
                }
            case "network": Plugin.Connectivity.CrossConnectivity.Switch(arg == "on"); break;
            case "location":
                {
                    var l = arg.Split(' ').Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    Phone.Latitude = l[0];
                    Phone.Longitude = l[1];
                    Android.Locations.LocationManager.Moved();
                    break;
                }
            case "wait": Thread.Sleep(int.Parse(arg)); break;
            case "help": return "screen | tap ID|ID:N|\"text\" | longtap ID|\"text\" | type ID text | back | pick FILE | date Y M D | grant | deny | open URI | intents | notifications | notification-tap N | notification-dismiss N | widget | widget-tap ID | network on|off | location LAT LNG | wait MS | quit";
            default: return "unknown command: " + parts[0] + " (help lists the commands)";
        }
        Settle(300);
        return "ok";
    }

    /// <summary>Waits until the UI thread has been idle for a while.</summary>
    static void Settle(int quietMs)
    {
        var quiet = 0;
        for (int i = 0; i < 200 && quiet < quietMs; i++)
        {
            Thread.Sleep(50);
            quiet = Phone.Idle ? quiet + 50 : 0;
        }
    }

    /// <summary>
    /// Only the Visibility of the view and its parents counts here, whereas Android's View.isShown
    /// also needs the view to be attached to a window.
    /// </summary>
    static bool Shown(View v)
    {
        for (var x = v; x != null; x = x.Parent as View)
            if (x.Visibility != ViewStates.Visible) return false;
        return true;
    }

    static View Find(string what)
    {
        var root = Phone.Current?.ContentView ?? throw new Exception("no screen");
        if (what.StartsWith("\""))
        {
            var text = what.Trim('"');
            return All(root).Where(Shown).LastOrDefault(v => v is TextView t && t.Text == text)
                ?? throw new Exception("no visible view shows \"" + text + "\"");
        }
        var n = what.Split(':'); // ID:N is the Nth view with that id (items of a list)
        var id = Phone.ResourceId("Id", n[0]);
        if (id == 0) throw new Exception("no id " + what);
        return All(root).Where(v => v.Id == id).OrderBy(v => Shown(v) ? 0 : 1).Skip(n.Length > 1 ? int.Parse(n[1]) - 1 : 0).FirstOrDefault()
            ?? throw new Exception("no view " + what + " on this screen");
    }

    static System.Collections.Generic.IEnumerable<View> All(View v)
    {
        yield return v;
        if (v is ViewGroup g)
            foreach (var c in g.Children.ToList())
                foreach (var x in All(c)) yield return x;
    }

    static void Tap(string what, bool longPress)
    {
        if (Phone.Showcase is SharpShowcaseView.ShowcaseView s && what.Trim('"') == s.ButtonText)
        {
            s.TapButton();
            return;
        }
        var v = Find(what);
        while (!v.HasClick && !v.Clickable && !(v is CompoundButton) && v.Parent is View p) v = p; // a touch goes on to the view that takes it
        if (!Shown(v)) throw new Exception(what + " is not visible");
        // A tap on a disabled view ends the command with an error here; on a phone the same tap is
        // simply ignored.
        if (!v.Enabled) throw new Exception(what + " is disabled");
        if (longPress) v.PerformLongClick();
        else if (!v.PerformClick() && v is CompoundButton cb) cb.Checked = !cb.Checked;
    }

    static string Screen()
    {
        var sb = new StringBuilder();
        if (Phone.Closed) sb.AppendLine("[the app is closed]");
        var a = Phone.Current;
        if (a?.ContentView != null) Dump(a.ContentView, 0, sb);
        if (Phone.Showcase is SharpShowcaseView.ShowcaseView s)
            sb.AppendLine("[guide] " + s.Title + ": " + s.Text + " [" + s.ButtonText + "]");
        if (Phone.PermissionRequest is var (_, _, perms) && perms != null)
            sb.AppendLine("[permission asked] " + string.Join(", ", perms));
        if (Phone.Chooser != null) sb.AppendLine("[image chooser open: pick FILE]");
        if (Phone.DatePicker != null) sb.AppendLine("[date picker open: date Y M D]");
        lock (Phone.Toasts)
        {
            foreach (var t in Phone.Toasts) sb.AppendLine("[toast] " + t);
            Phone.Toasts.Clear();
        }
        return sb.ToString();
    }

    static void Dump(View v, int depth, StringBuilder sb)
    {
        if (v.Visibility != ViewStates.Visible) return;
        var id = v.Id != 0 ? Phone.ResourceName("Id", v.Id) : null;
        var text = (v as TextView)?.Text;
        var shown = id != null || !string.IsNullOrEmpty(text);
        if (shown)
        {
            sb.Append(new string(' ', depth * 2)).Append(v.GetType().Name);
            if (id != null) sb.Append(" #").Append(id);
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            if (v is EditText e && string.IsNullOrEmpty(text) && e.Hint != null) sb.Append(" (hint: ").Append(e.Hint).Append(')');
            if (!v.Enabled) sb.Append(" (disabled)");
            if (v.Selected) sb.Append(" (selected)");
            if (v is CompoundButton c && c.Checked) sb.Append(" (checked)");
            if (v is ImageView iv && iv.Drawable != null)
                sb.Append(" [").Append(iv.ImageResource != 0 ? Phone.ResourceName("Drawable", iv.ImageResource) : "picture").Append(']');
            if (v.Background is Android.Graphics.Drawables.AnimationDrawable ad && ad.IsRunning) sb.Append(" (blinking)");
            if (v is ProgressBar p) sb.Append(" [").Append(p.Progress).Append('/').Append(p.Max).Append(']');
            if (v is Android.Support.V4.Widget.DrawerLayout d && d.Open) sb.Append(" (drawer open)");
            sb.AppendLine();
        }
        if (v is ViewGroup g)
            foreach (var c in g.Children.ToList()) Dump(c, shown ? depth + 1 : depth, sb);
    }

    static string Widget()
    {
        var w = Phone.Widget;
        if (w == null) return "[no widget]";
        var sb = new StringBuilder();
        lock (w)
        {
            foreach (var t in w.Texts)
            {
                if (w.Visibility.TryGetValue(t.Key, out var vis) && vis != ViewStates.Visible) continue;
                sb.AppendLine(Phone.ResourceName("Id", t.Key) + " \"" + t.Value.Replace("\n", "\\n").Replace("\r", "") + "\"");
            }
            foreach (var p in w.Progress) sb.AppendLine(Phone.ResourceName("Id", p.Key) + " [" + p.Value + "/100]");
            foreach (var c in w.Clicks.Keys) sb.AppendLine(Phone.ResourceName("Id", c) + " (tap)");
        }
        return sb.ToString();
    }
}

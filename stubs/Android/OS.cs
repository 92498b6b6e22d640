// Stand-in for the phone: Android.OS.
using System;
using StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public static class Build
    {
        public static string Manufacturer = "StandIn";
        public static string Model = "Phone";
        public static class VERSION
        {
            public static string Sdk = "26";
            public static BuildVersionCodes SdkInt = BuildVersionCodes.O;
        }
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26 }

    public class Handler : Java.Lang.Object
    {
        public bool Post(Action a) { Phone.Post(a); return true; }
        public bool PostDelayed(Action a, long ms) { Phone.PostDelayed(a, ms); return true; }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        /// <summary>
        /// The pid is ignored and the phone is only marked closed, where Android kills the given
        /// process.
        /// </summary>
        public static void KillProcess(int pid) { Phone.Closed = true; }
    }
}

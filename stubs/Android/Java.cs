// Stand-in for the phone: the Java runtime types that the bound Android API exposes.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// The handle is always zero here, unlike a bound object's real Java handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public virtual void Dispose() { }
    }

    public class Class : Object
    {
        readonly Type type;
        Class(Type t) { type = t; }
        public static Class FromType(Type t) => new Class(t);
        public string Name => type.FullName;
        public Type Type => type;
    }

    public class Runnable : Object
    {
        readonly Action action;
        public Runnable(Action a) { action = a; }
        public void Run() => action();
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit { Milliseconds, Seconds }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public class GeneratedEnumAttribute : Attribute { }
}

// Stand-in for the phone: Java.IO.File.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// This creates the directory, which java.io.File's constructor never does.
        /// </summary>
        public File(string path) { AbsolutePath = path; System.IO.Directory.CreateDirectory(path); }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
    }
}

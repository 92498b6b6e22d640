/*
 * Starts the built back-end server and device programs as child processes and wraps them for xUnit
 * tests. Paths climbs from the test output folder to the folder holding MyDaltenia.sln and builds
 * each program's dll path from there. One Backend is shared by the "device" collection, with test
 * parallelization turned off so its resets and debug calls never overlap. Each Phone is its own
 * device process, pointed at that back end through environment variables and driven one text
 * command at a time. Wait.Until polls any read until it holds a given text, and Phone.WaitFor uses
 * it on the device's screen dump.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyDaltenia.Tests
{
    static class Paths
    {
        /// <summary>
        /// Found once from the test output folder; Find recurses through parent directories until
        /// one contains MyDaltenia.sln.
        /// </summary>
        public static readonly string Root = Find(AppContext.BaseDirectory);
        /// <summary>
        /// The configuration follows whether the output path contains a /Release/ segment; any
        /// other path gives Debug.
        /// </summary>
        static readonly string Config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
        static string Find(string dir) => File.Exists(Path.Combine(dir, "MyDaltenia.sln")) ? dir : Find(Path.GetDirectoryName(dir.TrimEnd('/')));
        /// <summary>
        /// For example, in a Debug run Built("Server") gives
        /// Root/stubs/Server/bin/Debug/net10.0/Server.dll.
        /// </summary>
        public static string Built(string project) => Path.Combine(Root, "stubs", project, "bin", Config, "net10.0", project + ".dll");
    }

    /// <summary>The back-end stand-in on a free loopback port, shared by every test and reset before each.</summary>
    public sealed class Backend : IDisposable
    {
        readonly Process process;
        public readonly string Url;
        public readonly HttpClient Http = new HttpClient();

        public Backend()
        {
            // Port 0 lets the OS pick a free loopback port, and the listener is stopped right away
            // so the server can bind that same port through --urls.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Paths.Built("Server")}\" --urls {Url}")
            { RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { };
            // Standard output is read in the background so the redirected stream keeps flowing
            // while nothing else reads it.
            process.BeginOutputReadLine();
            // Polls the versions endpoint up to 100 times, 200 ms apart, so about 20 seconds pass
            // before startup is given up; the first answer returns from the constructor.
            for (int i = 0; i < 100; i++)
            {
                try { Http.GetStringAsync(Url + "/debug/versions").Wait(); return; }
                catch { Thread.Sleep(200); }
            }
            throw new Exception("the back end did not start");
        }

        /// <summary>
        /// Both calls block on their async tasks; Get throws on a non-success status, while Post
        /// returns the body whatever the status.
        /// </summary>
        public string Get(string path) => Http.GetStringAsync(Url + path).Result;
        public string Post(string path) => Http.PostAsync(Url + path, null).Result.Content.ReadAsStringAsync().Result;

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and any error, such as the process having
            // already exited, is swallowed.
            try { process.Kill(true); } catch { }
        }
    }

    static class Wait
    {
        /// <summary>What the read gives once it holds the text (fails after the timeout).</summary>
        public static string Until(Func<string> read, string text, int ms = 15000)
        {
            var sw = Stopwatch.StartNew();
            string shown;
            // Reads at least once and then every 200 ms until ms have passed, so the default 15000
            // gives about 75 reads; Assert.Fail throws with the last read in its message, so the
            // final return is never reached.
            do
            {
                shown = read();
                if (shown.Contains(text)) return shown;
                Thread.Sleep(200);
            } while (sw.ElapsedMilliseconds < ms);
            Assert.Fail("never showed \"" + text + "\":\n" + shown);
            return shown;
        }
    }

    /// <summary>
    /// xUnit builds one Backend for every class marked [Collection("device")] and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("device")]
    public class DeviceCollection : ICollectionFixture<Backend> { }

    /// <summary>The app on the device stand-in, driven by the device's typed commands.</summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        public readonly string Data;

        public Phone(Backend backend, string data = null, string rest = null, string appRest = null)
        {
            // Each phone gets a fresh temp folder unless a previous phone's Data is passed in,
            // which carries that phone's saved state, such as its login session, into the new
            // process.
            Data = data ?? Path.Combine(Path.GetTempPath(), "mydaltenia-test-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo("dotnet", $"\"{Paths.Built("Device")}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // rest and appRest let a test point the device away from the back end; every other
            // address comes from the back end's Url.
            psi.Environment["MYDALTENIA_REST"] = rest ?? backend.Url + "/MyDalteniaRest.svc";
            psi.Environment["MYDALTENIA_APP_REST"] = appRest ?? backend.Url + "/AppRest.svc";
            psi.Environment["MYDALTENIA_CHAT"] = backend.Url + "/livezilla";
            // The two ping targets are loopback addresses, so the connectivity check pings the
            // local machine.
            psi.Environment["MYDALTENIA_PING1"] = "127.0.0.2";
            psi.Environment["MYDALTENIA_PING2"] = "127.0.0.3";
            psi.Environment["MYDALTENIA_DEVICE_DATA"] = Data;
            process = Process.Start(psi);
            // AutoFlush sends each command at once, which Do needs because it blocks reading the
            // reply right after writing.
            process.StandardInput.AutoFlush = true;
        }

        /// <summary>Runs one device command and returns what it printed.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            var sb = new StringBuilder();
            string line;
            // The device ends each reply with a line holding only "--", and a null from ReadLine
            // after the process exits also ends it. AppendLine writes the platform newline, so
            // callers strip \r before matching across lines.
            while ((line = process.StandardOutput.ReadLine()) != null && line != "--")
                sb.AppendLine(line);
            return sb.ToString();
        }

        /// <summary>The screen once it shows the text (fails after the timeout).</summary>
        public string WaitFor(string text, int ms = 15000) => Wait.Until(() => Do("screen"), text, ms);

        public string LogIn(string user = "1001", string password = "1234")
        {
            // Waits for the login screen first and returns the home screen once the service
            // package field shows; the defaults are the account of user 1001.
            WaitFor("btnLogin");
            Do("type username " + user);
            Do("type password " + password);
            Do("tap btnLogin");
            return WaitFor("txtServicePackageNameResult");
        }

        public void Dispose()
        {
            // Asks the device to quit and gives it 3 seconds before killing its process tree.
            try { process.StandardInput.WriteLine("quit"); process.WaitForExit(3000); } catch { }
            try { process.Kill(true); } catch { }
        }
    }
}

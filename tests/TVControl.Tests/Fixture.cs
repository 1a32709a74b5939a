/*
 * One App fixture starts the program once for the whole "app" collection. The T base class reads
 * and writes the program's private fields by reflection, and sends keys and mouse events through
 * the program's own handlers on the UI thread. Parallel runs are off and ByName orders the test
 * methods, so whatever one test leaves (downloaded lists, the selection, settings) is what the
 * next one starts from. Every UI action goes through Ui: after a 20 s timeout it marks the fixture
 * blocked, so later tests fail at once and Dispose does not wait on a stuck UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Djaz.Components;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TVControl.Tests
{
    // All tests share one running program, so they run in name order: J.. (jobs), R.. (rules), Z.. (the two that close it).
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase
        {
            // Ordinal comparison sorts by character code, so the zero-padded J01..J17 run in
            // number order and both Z names come after them.
            return cases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// xUnit creates the App fixture once, before the first test of the "app" collection, and
    /// disposes it after the last one.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<App> { }

    // Starts the server stand-in (unless one answers on 8765) and the program as Launcher.Program.Main does, in a fresh TVCONTROL_HOME.
    public class App : IDisposable
    {
        public readonly string Root, Home;
        public readonly outscreen F;
        public int ExitCalls;        // Application.Exit requests the tests refused (FormClosing cancelled)
        public bool AllowExit;       // the last test lets the program really close
        /// <summary>
        /// Set by Ui when a call waits more than 20 s; from then on Ui fails at once and Dispose
        /// skips Application.Exit.
        /// </summary>
        public bool UiBlocked;
        /// <summary>
        /// Whatever Launcher.Program.Main threw, caught on its thread and shown in the start-up
        /// error.
        /// </summary>
        public Exception MainError;
        public readonly Thread Main;
        /// <summary>
        /// Null when something already answered on port 8765, and then PauseServer refuses to act.
        /// </summary>
        readonly Process server;

        public App()
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(App).Assembly.CodeBase).LocalPath);
            // Walks up from the test assembly's folder until it finds a folder holding
            // stubs/server/tvserver.py; the server and the data files are then resolved against
            // that Root.
            for (Root = dir; Root != null && !File.Exists(Path.Combine(Root, "stubs/server/tvserver.py")); Root = Path.GetDirectoryName(Root)) { }
            // A fresh temp folder named with 10 hex digits of a new GUID. It is set as
            // TVCONTROL_HOME before Main starts, so the program's records and Logo cache land
            // there and Dispose can delete them.
            Home = Path.Combine(Path.GetTempPath(), "tvc-" + Guid.NewGuid().ToString("N").Substring(0, 10));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("TVCONTROL_HOME", Home);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.Error.WriteLine("UNHANDLED in program: " + e.ExceptionObject);
            if (!PortOpen())
            {
                server = Process.Start(new ProcessStartInfo("python3", "stubs/server/tvserver.py") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
                T.Until(PortOpen, 10000);
            }
            string so = Path.Combine(Path.GetDirectoryName(typeof(outscreen).Assembly.Location), "libcoredll.so");
            // The native libcoredll.so is copied next to the program's assembly only if it is not
            // there yet.
            if (!File.Exists(so)) File.Copy(Path.Combine(Root, "bin/libcoredll.so"), so);
            MethodInfo main = typeof(outscreen).Assembly.GetType("Launcher.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main runs on a background thread so it cannot keep the test process alive; an
            // exception out of it is kept in MainError instead of being lost on that thread.
            Main = new Thread(() => { try { main.Invoke(null, null); } catch (Exception e) { MainError = e; } }) { IsBackground = true };
            Main.Start();
            Func<outscreen> inst = () => (outscreen)T.G(typeof(outscreen), "Instance");
            // The program counts as started once its static Instance exists and CurrentState is
            // 0x1000, the state J01 checks on the welcome screen; after 30 s the constructor
            // throws with MainError.
            if (!T.Until(() => inst() != null && (int)T.G(inst(), "CurrentState") == 0x1000, 30000))
                throw new Exception("the program did not reach its welcome screen: " + MainError);
            F = inst();
            // The handler is added on the UI thread. It cancels only closes requested by
            // Application.Exit, and counts them in ExitCalls, until AllowExit is set, so a test
            // that makes the program exit leaves it running for the tests after it.
            F.Invoke(new Action(() => F.FormClosing += (s, e) => {
                if (e.CloseReason == CloseReason.ApplicationExitCall && !AllowExit) { ExitCalls++; e.Cancel = true; }
            }));
        }

        [DllImport("libc")] static extern int kill(int pid, int sig);
        // kill -STOP / -CONT on the server stand-in: while stopped, a request waits for its answer
        public void PauseServer(bool pause)
        {
            Assert.True(server != null, "another server answers on 8765: the tests need their own");
            kill(server.Id, pause ? 19 : 18);
        }

        static bool PortOpen()
        {
            // Only a SocketException counts as a closed port.
            try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", 8765); return true; } }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            AllowExit = true;
            // Exit is posted with BeginInvoke so that a stuck UI thread cannot hang teardown; it
            // is skipped when the form is gone or the UI was marked blocked.
            try { if (!F.IsDisposed && !UiBlocked) F.BeginInvoke(new Action(Application.Exit)); } catch (Exception) { }
            // Waits at most 5 s for Main to return; because the thread is background, a Main still
            // running does not keep the process alive.
            Main.Join(5000);
            if (server != null && !server.HasExited) { server.Kill(); server.WaitForExit(3000); }
            // A failed delete, such as one caused by a file still open, is ignored.
            try { Directory.Delete(Home, true); } catch (Exception) { }
        }
    }

    // Reflection and driving helpers: the program's private state is read as its fields, keys and the mouse go through its handlers on the UI thread.
    public class T
    {
        /// <summary>
        /// The byte fields and downloaded programme files are decoded with Windows-1251 here.
        /// </summary>
        public static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        public static int UP = outscreen.UP_KEY, DOWN = outscreen.DOWN_KEY, LEFT = outscreen.LEFT_KEY, RIGHT = outscreen.RIGHT_KEY,
            JOY = outscreen.JOY_KEY, F1 = outscreen.LEFT_SOFT_KEY, F2 = outscreen.RIGHT_SOFT_KEY, CLEAR = outscreen.CLEAR_KEY;
        /// <summary>
        /// Digit key codes are taken as 10 apart, so Num(3) is KEY_NUM0 + 30.
        /// </summary>
        public static int Num(int d) { return outscreen.KEY_NUM0 + 10 * d; }

        protected readonly App A;
        protected readonly outscreen F;
        public T(App a) { A = a; F = a.F; }

        // ---- reflection
        static FieldInfo Fi(Type t, string n)
        {
            // Checks the type, then each base type, using DeclaredOnly at every level, so a
            // private field declared on a base class is still found; an unknown name throws
            // MissingFieldException.
            for (Type x = t; x != null; x = x.BaseType)
            {
                FieldInfo f = x.GetField(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(t.Name, n);
        }
        /// <summary>
        /// When o is itself a Type, the field is read as a static of that type (null target);
        /// otherwise it is an instance field of o's runtime type. S follows the same rule.
        /// </summary>
        public static object G(object o, string n) { Type t = o as Type; return Fi(t ?? o.GetType(), n).GetValue(t == null ? o : null); }
        public static void S(object o, string n, object v) { Type t = o as Type; Fi(t ?? o.GetType(), n).SetValue(t == null ? o : null, v); }
        protected TV Get<TV>(string n) { return (TV)G(F, n); }
        protected void Set(string n, object v) { S(F, n, v); }
        protected int State { get { return Get<int>("CurrentState"); } }
        protected ScreenCanvas Screen { get { return Get<ScreenCanvas>("CurrentScreen"); } }
        protected MenuCanvas Menu { get { return Get<MenuCanvas>("CurrentMenu"); } }
        // a method of the program by name and argument count, on this thread; Call runs it on the UI thread
        protected static object Invoke(outscreen f, string name, params object[] args)
        {
            // Takes the first method, public or not, static or instance, whose name and parameter
            // count match; argument types are not compared, so among same-count overloads the
            // first one reflection returns wins.
            MethodInfo m = typeof(outscreen).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(x => x.Name == name && x.GetParameters().Length == args.Length);
            // Unwraps TargetInvocationException, so a test sees the program's own exception rather
            // than the reflection wrapper.
            try { return m.Invoke(f, args); } catch (TargetInvocationException e) { throw e.InnerException; }
        }
        protected object Call(string name, params object[] args)
        {
            object r = null;
            // The closure captures the return value, which Call returns once Ui has finished.
            Ui(() => r = Invoke(F, name, args));
            return r;
        }

        /// <summary>
        /// Copies the components vector by index, 0 to size()-1, into a list that LINQ can query.
        /// </summary>
        public static List<object> Comps(ScreenCanvas c) { return Enumerable.Range(0, c.components.size()).Select(c.components.elementAt).ToList(); }
        public static string Txt(object c)
        {
            // A Labels component gives its lines joined by spaces, a SpecLabel its key followed by
            // its text, and a ChannelEntry its time and title decoded from Windows-1251; any other
            // component is read from a field named text.
            if (c is Labels) return string.Join(" ", (string[])G(c, "lines"));
            if (c is SpecLabel) return G(c, "key") + (string)G(c, "text");
            if (c.GetType().Name == "ChannelEntry") return Cp1251.GetString((byte[])G(c, "timeBytes")) + " " + Cp1251.GetString((byte[])G(c, "TextBytes"));
            return (string)G(c, "text");
        }
        public static List<object> Entries(ScreenCanvas c) { return Comps(c).Where(x => x.GetType().Name == "ChannelEntry").ToList(); }
        public static string Desc(object entry) { byte[] d = (byte[])G(entry, "Description"); return d == null ? null : Cp1251.GetString(d); }
        public static int[] Code(object entry) { return (int[])G(entry, "Code"); }

        // ---- timing
        public static bool Until(Func<bool> c, int ms = 20000)
        {
            var sw = Stopwatch.StartNew();
            // Polls every 50 ms and checks once more after the time is up, so a condition that
            // turns true during the last sleep still counts.
            while (sw.ElapsedMilliseconds < ms) { if (c()) return true; Thread.Sleep(50); }
            return c();
        }
        protected void WaitState(int s, int ms = 20000)
        {
            Assert.True(Until(() => State == s, ms), "state 0x" + s.ToString("x") + " expected, is 0x" + State.ToString("x"));
            // A fixed 250 ms pause follows a match, so the caller does not act in the same instant
            // the state changed.
            Thread.Sleep(250);
        }
        // no download or list worker running and the screen painted
        protected void Idle(int ms = 30000)
        {
            var sw = Stopwatch.StartNew();
            // Needs four polls in a row, 80 ms apart, with no live WorkerThread, no state
            // 0x1000000 and IsWorking false; any busy poll resets the count. When ms runs out it
            // returns without failing, so callers assert what they need themselves.
            for (int calm = 0; calm < 4 && sw.ElapsedMilliseconds < ms; Thread.Sleep(80))
            {
                Thread w = Get<Thread>("WorkerThread");
                bool busy = w != null && w.IsAlive || State == 0x1000000 || Get<bool>("IsWorking");
                calm = busy ? 0 : calm + 1;
            }
        }

        // ---- UI thread
        protected void Ui(Action a)
        {
            Assert.False(A.UiBlocked, "the UI thread stayed blocked in an earlier test");
            IAsyncResult r = F.BeginInvoke(a);
            // If the action does not finish within 20 s, the fixture is marked blocked and every
            // later Ui call fails on its first line. EndInvoke rethrows any exception the action
            // raised, so failures inside the program surface in the test.
            if (!r.AsyncWaitHandle.WaitOne(20000)) { A.UiBlocked = true; throw new TimeoutException("UI thread blocked"); }
            F.EndInvoke(r);
        }
        // a key as the form's OnKeyDown / OnKeyUp give it
        protected void Press(int k, int wait = 200) { Ui(() => { F.key_Pressed(k); F.key_Released(k); }); Thread.Sleep(wait); }
        /// <summary>
        /// Hold keeps the key down for ms between two UI calls; ContextMenu uses 1700 ms to get a
        /// long press, whereas Press sends both in one call.
        /// </summary>
        protected void Hold(int k, int ms) { Ui(() => F.key_Pressed(k)); Thread.Sleep(ms); Ui(() => F.key_Released(k)); Thread.Sleep(200); }
        protected void Mouse(string handler, int x, int y)
        {
            MethodInfo m = typeof(outscreen).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            // The handler is looked up as a non-public instance method and given a single
            // left-button click at (x, y).
            Ui(() => m.Invoke(F, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) }));
        }
        /// <summary>
        /// Down and up are 60 ms apart, followed by 250 ms for the program to react.
        /// </summary>
        protected void Tap(int x, int y) { Mouse("OnMouseDown", x, y); Thread.Sleep(60); Mouse("OnMouseUp", x, y); Thread.Sleep(250); }

        // choose item i of the open menu by moving its focus as the user does
        protected void Pick(int i)
        {
            // A menu counts as open when any of the low 12 bits of the state is set.
            Assert.True(Until(() => (State & 0xFFF) != 0, 5000), "no menu open, state 0x" + State.ToString("x"));
            // Moves the focus one step at a time toward i, at most 15 presses, and asserts it
            // arrived before JOY chooses the item.
            for (int n = 0; n < 15 && Menu.focusedIndex != i; n++) Press(Menu.focusedIndex < i ? DOWN : UP, 120);
            Assert.Equal(i, Menu.focusedIndex);
            Press(JOY, 300);
        }
        /// <summary>
        /// F1 must open the main menu (state 2); each index then picks in the menu opened by the
        /// previous pick, so MainMenu(3, 1) takes item 3 and then item 1 of its submenu.
        /// </summary>
        protected void MainMenu(params int[] path) { Press(F1); Assert.Equal(2, State); foreach (int i in path) Pick(i); }
        // focus component i of the screen with UP/DOWN (smooth scrolling may take a press to scroll first)
        protected void Focus(int i)
        {
            // Up to 60 presses; after each one it waits up to 2 s for runing_scrool to clear.
            for (int n = 0; n < 60 && Screen.focusedIndex != i; n++)
            {
                Press(Screen.focusedIndex < i ? DOWN : UP, 120);
                Until(() => !Screen.runing_scrool, 2000);
            }
            Assert.Equal(i, Screen.focusedIndex);
        }

        // back to a screen whose left soft key opens the main menu
        protected void Escape()
        {
            // Each round waits for Idle, then sends F2 for states 0x10000, 0x40000, 0x20000 and
            // 0x4000000, and F1 for an open menu, 0x40000000 or 0x10000000. For 0x800000,
            // 0x8000000 and 0x8000 it chooses an item of the F1 menu. Any other state ends the
            // loop; after 8 rounds it stops without asserting.
            for (int n = 0; n < 8; n++)
            {
                Idle();
                int s = State;
                if (s == 0x10000 || s == 0x40000 || s == 0x20000 || s == 0x4000000) Press(F2);
                else if ((s & 0xFFF) != 0 || s == 0x40000000 || s == 0x10000000) Press(F1);
                else if (s == 0x800000) { Press(F1); Pick(4); }
                else if (s == 0x8000000 || s == 0x8000) { Press(F1); Pick(1); }
                else return;
            }
        }

        /// <summary>
        /// Null when the record file does not exist.
        /// </summary>
        protected string Rec(string name) { string p = Path.Combine(A.Home, name); return File.Exists(p) ? File.ReadAllText(p) : null; }
        protected string Logo(string name) { return Path.Combine(A.Home, "Logo", name); }

        // what a new start reads: the splash's loader run again over the records (the current channel is kept)
        protected void Restart()
        {
            // A new loading runs start on the UI thread and is disposed afterwards;
            // _Current_Channel is saved first and put back afterwards.
            Ui(() => {
                int cc = F._Current_Channel;
                using (var l = new loading()) l.start();
                F._Current_Channel = cc;
            });
        }

        protected int[] Selected { get { return Get<int[]>("_Selected"); } }
        protected static int Today { get { return outscreen.dateFormat.getDayPos(); } }
        /// <summary>
        /// Minutes since midnight, with times before 06:00 moved past 1440: at 01:30 it is 90 +
        /// 1440 = 1530, so the small hours count as the end of the day that began at 06:00.
        /// </summary>
        protected static int NowMinutes { get { DateTime n = DateTime.Now; int m = n.Hour * 60 + n.Minute; return m < 360 ? m + 1440 : m; } }
    }
}

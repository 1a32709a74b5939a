/*
 * Runs the program's jobs end to end on the shared App. Each Fact presses keys, taps and drags
 * through the helpers of T, then checks private fields, the components on the current screen and
 * the record files in the home folder. Tests run in name order on one program, so each starts with
 * Escape and an Ensure helper that sets up its preconditions (a channel selection, downloaded
 * programmes, a channel's day), whether or not an earlier test left them. Tests that change
 * settings, names or the selection restore them in finally blocks, and the Z tests, which close
 * the program, sort last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Djaz.Components;
using Xunit;

namespace TVControl.Tests
{
    // One test per job of ../shared/jobs.md, driven through the keys, the mouse and the paint of the running program.
    [Collection("app"), TestCaseOrderer("TVControl.Tests.ByName", "TVControl.Tests")]
    public partial class TV : T
    {
        /// <summary>
        /// xUnit passes in the App fixture of the "app" collection.
        /// </summary>
        public TV(App a) : base(a) { }

        string[] ServerChannels()
        {
            // Keeps non-empty lines that do not start with '#'; as J02 reads them, the part before
            // the first '|' is the id and the part after it is the name.
            return File.ReadAllLines(Path.Combine(A.Root, "stubs/server/data/channels.txt")).Where(l => l.Length > 0 && l[0] != '#').ToArray();
        }

        // Settings > Channels, F1 > download list, F1 > select all, F1 > apply (job 2's way), when the program has no channels yet
        void EnsureSelection()
        {
            // Returns at once when a selection exists, so the download and apply steps run only on
            // a program with no channels.
            if (Selected != null && Selected.Length > 0) return;
            Escape();
            MainMenu(3, 1);
            WaitState(0x800000);
            // The list is downloaded only when _Size is 0; the wait needs both the channels
            // counted and the channel screen (0x800000) back.
            if (Get<int>("_Size") == 0) { Press(F1); Pick(2); Assert.True(Until(() => Get<int>("_Size") > 0 && State == 0x800000)); Idle(); }
            Press(F1); Pick(1); Idle();
            Press(F1); Pick(0); Idle();
        }

        // F1 > Load > all channels until every selected channel has its programme (the first try may fetch newer news instead)
        void EnsureProgrammes()
        {
            EnsureSelection();
            // Runs up to three rounds while some selected channel's _Status is not 2, the value
            // J04 expects after a download.
            for (int n = 0; n < 3 && Selected.Any(i => Get<int[]>("_Status")[i] != 2); n++)
            {
                Escape();
                MainMenu(2, 1);
                Idle();
            }
        }

        // a channel's day on screen (F2, another channel of the grid, JOY)
        void EnsureDay()
        {
            // Keeps whatever channel and day are shown when a day screen is already open.
            if (State == 0x4000) return;
            EnsureProgrammes();
            Escape();
            Press(F2);
            Assert.Equal(1, State);
            Press(RIGHT);
            Press(JOY);
            Idle();
            WaitState(0x4000);
        }

        [Fact]
        public void J01_Start()
        {
            Assert.Equal(0x1000, State);
            // Static fields of Launcher.Program, read through the type.
            Assert.True((bool)G(typeof(outscreen).Assembly.GetType("Launcher.Program"), "mainReady"));
            Assert.Null(G(typeof(outscreen).Assembly.GetType("Launcher.Program"), "loadingForm"));   // the splash is closed
            Assert.Equal("Телепрограмма", G(Screen, "Title"));
            Assert.Equal("TVControl", G(Screen, "Title2"));
            Assert.Equal(new[] { "Загрузить канал", "Загрузить все" }, Comps(Screen).OfType<Buttons>().Select(Txt));
            // A fresh home starts with no channel list and no selection.
            Assert.Equal(0, Get<int>("_Size"));
            Assert.Null(Selected);
        }

        [Fact]
        public void J02_ChannelList()
        {
            Escape();
            MainMenu(3, 1);                              // Settings > Channels
            WaitState(0x800000);
            Press(F1); Pick(2);                          // download list
            Assert.True(Until(() => Get<int>("_Size") == 8 && State == 0x800000));
            Idle();
            string[] server = ServerChannels();
            Assert.Equal(server.Select(l => l.Substring(l.IndexOf('|') + 1)), Comps(Screen).OfType<Checkbox>().Select(Txt));
            Assert.All(Comps(Screen).OfType<Checkbox>(), c => Assert.False(c.state));
            // gidde stores each channel as name|id|, the reverse of the server's id|name order.
            Assert.Equal(string.Concat(server.Select(l => l.Substring(l.IndexOf('|') + 1) + "|" + l.Substring(0, l.IndexOf('|')) + "|")), Rec("gidde"));
            Press(F1); Pick(1);                          // select all
            Assert.All(Comps(Screen).OfType<Checkbox>(), c => Assert.True(c.state));
            Press(F1); Pick(0);                          // apply
            Assert.Equal(Enumerable.Range(0, 8), Selected);
            Assert.Equal(Enumerable.Range(1, 8), Get<int[]>("_Selected_ID"));
            // Before any download, data2 holds one 0|1|0|0| group per selected channel.
            Assert.Equal(string.Concat(Enumerable.Repeat("0|1|0|0|", 8)), Rec("data2"));
            int[] sel = Selected, ids = Get<int[]>("_Selected_ID");
            // Restart runs the loader over the records again; the finally block puts back the
            // arrays later tests rely on, even when an assertion failed.
            try
            {
                Ui(() => F.SaveRecord(6));               // what Exit saves
                Restart();
                Assert.Equal(sel, Selected);             // the selection survives a restart
            }
            finally { Set("_Selected", sel); Set("_Selected_ID", ids); }
        }

        [Fact]
        public void J03_ChannelIcons()
        {
            EnsureSelection();
            // EnsureSelection does not open the channel screen when a selection already exists, so
            // the test opens it itself.
            if (State != 0x800000) { Escape(); MainMenu(3, 1); WaitState(0x800000); }
            Press(F1); Pick(3);                          // download icons
            // 8.png, the last of the eight ids, is waited for; all eight are checked after Idle.
            Assert.True(Until(() => State == 0x800000 && File.Exists(Logo("8.png"))));
            Idle();
            Assert.All(Enumerable.Range(1, 8), id => Assert.True(File.Exists(Logo(id + ".png"))));
            Assert.All(Comps(Screen).OfType<Checkbox>(), c => Assert.NotNull(G(c, "icon")));   // next to each name
            Press(F1); Pick(0);                          // apply
            Idle();
            Press(F2);                                   // the channel menu
            Assert.Equal(1, State);
            // Only the first count entries of a row's icon array are checked.
            foreach (PMenus row in Comps(Menu).OfType<PMenus>())
                Assert.All(((System.Drawing.Bitmap[])G(row, "icons")).Take((int)G(row, "count")), b => Assert.NotNull(b));
            Press(F1);
        }

        [Fact]
        public void J04_DownloadProgrammes()
        {
            EnsureSelection();
            Escape();
            // The welcome screen's button is used only when Escape ended there.
            if (State == 0x1000)
            {                                            // the welcome screen's "load all" button
                Focus(2);
                Press(JOY);
                Idle();
            }
            EnsureProgrammes();                          // F1 > Load > all channels, again if the first try fetched the news
            // The expected date is UTC moved back six hours, so between 00:00 and 06:00 UTC it is
            // the previous day's date.
            string day = DateTime.UtcNow.AddHours(-6).ToString("yyyyMMdd");
            int[] status = Get<int[]>("_Status");
            foreach (int ch in Selected)
            {
                Assert.Equal(2, status[ch]);
                Assert.Equal(day, Get<string[]>("_Date")[ch]);
                // After the file's first 8 characters (a hex timestamp, which J08 rewinds by
                // 86400) come |07|, the channel id and a first programme at 0360, which is 06:00
                // counted in minutes.
                string data = T.Cp1251.GetString(File.ReadAllBytes(Logo(F.ChannelId[ch].ToString())));
                Assert.StartsWith("|07|" + F.ChannelId[ch] + "|0360 ", data.Substring(8));
            }
            // After the download, each data2 group carries the date and status 2.
            Assert.Equal(string.Concat(Enumerable.Repeat(day + "|2|0|0|", 8)), Rec("data2"));
            WaitState(0x200000);                         // then what is on air now
            // A '^' anywhere in the file marks a programme with a description.
            Func<int, bool> described = ch => T.Cp1251.GetString(File.ReadAllBytes(Logo(F.ChannelId[ch].ToString()))).Contains("^");
            Assert.Equal("0", F.option[13]);             // "Загружать анонсы" is off at first: titles alone
            Assert.DoesNotContain(Selected, ch => described(ch));
            for (int n = 0; n < 2; n++)                  // F2 cancels while the server holds its answer back, twice
            {
                Escape();
                // The server process is stopped before Load > all, so the request waits in state
                // 0x1000000 until F2 cancels it. The finally block resumes the server, so a failed
                // assertion never leaves it stopped.
                A.PauseServer(true);
                try
                {
                    MainMenu(2, 1);
                    Assert.True(Until(() => State == 0x1000000, 5000), "downloading");
                    Thread.Sleep(1000);
                    Press(F2);
                }
                finally { A.PauseServer(false); }
                // A cancel must end in state 0x10000 with IsDownloadInterrupted set. The second
                // round checks that a new download still starts and can be cancelled after the
                // first was.
                Assert.True(Until(() => State == 0x10000 && Get<bool>("IsDownloadInterrupted")), "the download was cancelled");
                Idle();
                Press(F2);
            }
            Escape();
            MainMenu(3, 0);                              // Settings > settings: "Загружать анонсы", save
            WaitState(0x8000000);
            // Item 15 of the settings screen toggles the descriptions option; F1 > item 0 saves
            // it.
            Focus(15);
            Press(JOY);
            Press(F1); Pick(0);
            Assert.Equal("1", F.option[13]);
            Idle();
            Escape();
            MainMenu(2, 1);                              // a download still completes, now with the descriptions
            Idle();
            Assert.True(Selected.All(described), "downloaded again with the descriptions");
            WaitState(0x200000);
            // StoreDownloadedChannel is called directly on the test thread for each selected
            // channel back to back, with gzip-packed bytes and file names t0, t1 and so on. The
            // wait and the extra 300 ms allow the files to be written after the calls return. Each
            // file must hold exactly the unpacked bytes and is deleted afterwards.
            byte[][] saved = Selected.Select(ch => T.Cp1251.GetBytes("|07|" + ch + "|0360 A|")).ToArray();
            byte[][] packed = saved.Select(Gzip).ToArray();
            for (int i = 0; i < saved.Length; i++)                 // the channels of one run, saved back to back
                Invoke(F, "StoreDownloadedChannel", packed[i], "t" + i, Selected[i], day);
            Assert.True(Until(() => Enumerable.Range(0, saved.Length).All(i => File.Exists(Logo("t" + i))), 5000));
            Thread.Sleep(300);
            for (int i = 0; i < saved.Length; i++) { Assert.Equal(saved[i], File.ReadAllBytes(Logo("t" + i))); File.Delete(Logo("t" + i)); }
        }

        // the channel's days as the server sent them (no time shift): "HH:MM Title[^Description]" per programme, split at 06:00
        List<List<string>> ServerDays(int id)
        {
            string[] f = T.Cp1251.GetString(File.ReadAllBytes(Logo(id.ToString()))).Split('|');
            var days = new List<List<string>>();
            // Larger than any tv value, so the first programme opens the first day.
            int prev = 9999;
            // Split at '|', the file holds three header fields (timestamp, 07, id), one field per
            // programme, a closing field and an empty tail; for example, 10 fields give 5
            // programmes.
            foreach (string x in f.Skip(3).Take(f.Length - 5))   // the closing field and the empty tail are not programmes
            {
                // The first four characters are minutes since midnight. Adding 1080 modulo 1440
                // maps 06:00 to zero (360 → 0, 359 → 1439), so a drop in tv between two programmes
                // starts a new day.
                int m = int.Parse(x.Substring(0, 4)), tv = (m + 1080) % 1440;
                if (tv < prev) days.Add(new List<string>());
                prev = tv;
                // 0375 Title becomes 06:15 Title.
                days.Last().Add((m / 60).ToString("00") + ":" + (m % 60).ToString("00") + x.Substring(4));
            }
            return days;
        }
        /// <summary>
        /// Turns the program's day number into a date string, counting from 1970-01-01 with a fixed
        /// offset.
        /// </summary>
        static string Date(int day, string format) { return new DateTime(1970, 1, 1).AddDays(day + 13560).ToString(format); }
        /// <summary>
        /// An entry written as ServerDays writes it: its text, then ^ and the description if it has
        /// one.
        /// </summary>
        static string Shown(object entry) { string d = Desc(entry); return Txt(entry) + (d == null ? "" : "^" + d); }
        bool Sliding { get { return Get<bool>("IsSlideShown") || Get<bool>("IsSliding") || Get<bool>("IsSlideDone") || Get<bool>("IsSlideSettling"); } }
        void Day(int key)
        {
            // The key goes in a single UI call without Press's sleep, so the slide can still be
            // caught running; the test then waits up to 5 s for all four flags to clear.
            Ui(() => { F.key_Pressed(key); F.key_Released(key); });
            Assert.True(Sliding, "smooth scrolling is on: the day slides");
            Assert.True(Until(() => !Sliding, 5000));
            Thread.Sleep(200);
        }

        [Fact]
        public void J05_ChannelDay()
        {
            EnsureProgrammes();
            Escape();
            Press(F2);                                   // the channel menu, then another channel of the grid
            Assert.Equal(1, State);
            Press(RIGHT);
            // The focused icon's id, read before JOY opens that channel.
            int id = Menu.getPID();
            Press(JOY);
            Idle();
            WaitState(0x4000);
            Assert.Null(Get<ScreenCanvas>("PendingScreen"));   // the built day is handed on, not kept a second time
            int ch = F._Current_Channel;
            Assert.Equal(id, F.ChannelId[ch]);
            List<List<string>> days = ServerDays(id);
            // One programme array per day found in the server file.
            Assert.Equal(days.Count, F._CH_Program.Length);
            Assert.Equal(Today, F._CH_Date[0]);
            Assert.Equal(days[0], Entries(Screen).Select(Shown));
            Assert.Equal(Date(Today, "dd.MM.yyyy"), G(Screen, "Title"));
            Assert.Equal(outscreen._Name[ch], G(Screen, "Title2"));
            var running = Entries(Screen).Where(e => (bool)G(e, "inRange")).ToList();   // the running one's progress
            // Code[2] is the start and Code[4] the end, in the same minutes as NowMinutes. After
            // the last programme's start plus 15 minutes no running programme is expected, and the
            // check is skipped.
            if (NowMinutes < Code(Entries(Screen).Last())[2] + 15)   // (the day's last one is given 15 minutes)
            {
                Assert.Single(running);
                // The running range is start inclusive, end exclusive.
                Assert.InRange(NowMinutes, Code(running[0])[2], Code(running[0])[4] - 1);
            }
            Day(RIGHT);                                  // tomorrow
            Assert.Equal(1, Get<int>("SelectionIndex"));
            Assert.Equal(days[1], Entries(Screen).Select(Shown));
            Assert.Equal(Date(Today + 1, "dd.MM.yyyy"), G(Screen, "Title"));
            Day(LEFT);
            Assert.Equal(days[0], Entries(Screen).Select(Shown));
            Focus(0);                                    // the day opens with a programme that has a description
            Press(JOY);
            WaitState(0x40000);
            // The alert's text, joined from its components, must equal the focused entry's
            // description.
            Assert.Equal(Desc(Screen.components.elementAt(0)), string.Join(" ", Comps(Get<AlertCanvas>("AlertView")).Select(Txt)));
            Press(F2);
            WaitState(0x4000);
        }

        [Fact]
        public void J06_NowOnAir()
        {
            EnsureProgrammes();
            Escape();
            MainMenu(1, 1);                              // View > now on air
            Idle();
            WaitState(0x200000);
            List<object> comps = Comps(Screen);
            // One Headline per selected channel, in selection order.
            Assert.Equal(Selected.Select(i => outscreen._Name[i]), comps.OfType<Headline>().Select(Txt));
            int now = NowMinutes;
            for (int h = 0; h < comps.Count; h++)
            {
                if (!(comps[h] is Headline)) continue;
                List<object> progs = comps.Skip(h + 1).TakeWhile(c => !(c is Headline)).ToList();
                // Each channel shows the running programme plus at most option[6] later ones.
                Assert.InRange(progs.Count, 1, 1 + int.Parse(F.option[6]));
                Assert.True(Code(progs[0])[2] <= now || now < 380, "the first one is running");   // (the day's first starts a few minutes after 06:00)
                // The second programme has not begun yet and starts where the first ends.
                if (progs.Count > 1) { Assert.True(Code(progs[1])[2] > now); Assert.Equal(Code(progs[0])[4], Code(progs[1])[2]); }
            }
            Assert.True(Until(() => Get<bool>("IsNowOnAirTimed"), 3000));
            byte[][] texts = Get<byte[][]>("ProgramTexts");
            // Moving the tick stamp back 300001 ms, one millisecond past five minutes, makes the
            // screen due for refresh; a different ProgramTexts reference shows it was rebuilt.
            Set("NowOnAirTicks", (long)Environment.TickCount - 300001);   // five minutes later
            Assert.True(Until(() => !ReferenceEquals(texts, Get<byte[][]>("ProgramTexts")), 10000), "refreshed");
            Idle();
            WaitState(0x200000);
        }

        [Fact]
        public void J07_Search()
        {
            EnsureProgrammes();
            Escape();
            MainMenu(1, 2);                              // View > search
            WaitState(0x8000);
            Focus(1);
            foreach (int d in new[] { 6, 6, 6, 5, 5, 5, 4, 4, 4 }) Press(Num(d), 80);   // multi-tap: т о к
            Assert.Equal("ток", F.TextField.getText());
            Focus(4);
            Press(JOY);                                  // today only
            Assert.True(((Checkbox)Screen.components.elementAt(4)).state);
            // The last selected channel other than the current one gets _Status 3 for this search
            // only; 2 is put back after Idle, before the result is checked.
            int gone = Selected.Last(i => i != F._Current_Channel);
            F._Status[gone] = 3;                         // a channel the server had no programme for is not searched
            Press(F1); Pick(0);                          // find
            Idle();
            F._Status[gone] = 2;
            WaitState(0x100000);
            var expect = new List<string>();
            foreach (int ch in Selected.Where(i => i != gone))
            {
                // Today's programmes whose upper-cased text contains ТОК; a name за dd.MM headline
                // is expected only for channels with a hit.
                List<string> hits = ServerDays(F.ChannelId[ch])[0].Where(p => p.ToUpper().Contains("ТОК")).ToList();
                if (hits.Count > 0) expect.Add(outscreen._Name[ch] + " за " + Date(Today, "dd.MM"));
                expect.AddRange(hits);
            }
            Assert.Equal(expect, Comps(Screen).Where(c => c is Headline || c.GetType().Name == "ChannelEntry").Select(c => c is Headline ? Txt(c) : Shown(c)));
            Assert.Equal("ток", outscreen.search_memory[0]);
            MainMenu(1, 2);                              // the earlier search is offered again
            WaitState(0x8000);
            Focus(1);
            // JOY on the filled field opens the menu of earlier searches (state 1024), which holds
            // only ток.
            Press(JOY);
            Assert.Equal(1024, State);
            Assert.Equal(new[] { "ток" }, Comps(Menu).Select(Txt));
            Pick(0);
            WaitState(0x8000);
            Assert.Equal("ток", F.TextField.getText());
            Escape();
        }

        // a programme of tomorrow (reminders need one that has not begun) with its context menu open by holding JOY
        object ContextMenu(int index)
        {
            EnsureDay();
            // Day 0 is today; RIGHT moves to tomorrow unless it is already shown.
            if (Get<int>("SelectionIndex") == 0) Day(RIGHT);
            Focus(index);
            // The entry is taken before the long press so its code can be compared afterwards.
            object e = Screen.getFocusedComponents();
            Hold(JOY, 1700);
            WaitState(0x800);
            return e;
        }

        [Fact]
        public void J08_Favourites()
        {
            object e = ContextMenu(1);
            int[] code = Code(e);
            // With a description the menu has one more item before this one, so the index shifts
            // by one.
            Pick(Desc(e) != null ? 1 : 0);               // "to favourites"
            WaitState(0x4000);
            Assert.Contains(code, F._FavoriteCode);
            Assert.True((bool)G(Screen.components.elementAt(1), "isFavorite"));
            Focus(2);                                    // key 0 marks the next one
            object e2 = Screen.getFocusedComponents();
            Press(Num(0));
            Assert.Contains(Code(e2), F._FavoriteCode);
            // Code[0] is the day and code[1] the channel, as the favourites title and headline
            // checks show.
            int day = code[0], ch = code[1];
            MainMenu(1, 0);                              // View > favourites
            Idle();
            WaitState(0x2000000);
            Assert.Equal("Избранное", G(Screen, "Title"));
            Assert.Equal(Date(day, "dd.MM.yyyy"), G(Screen, "Title2"));
            Assert.Equal(new[] { outscreen._Name[ch] }, Comps(Screen).OfType<Headline>().Select(Txt));
            Assert.Equal(new[] { Shown(e), Shown(e2) }, Entries(Screen).Select(Shown));
            Assert.All(Entries(Screen), x => Assert.True((bool)G(x, "isFavorite")));
            int other = Selected.First(i => i != ch);    // another channel downloaded yesterday (its days end a day earlier) with today's favourite,
            string file = Logo(F.ChannelId[other].ToString()), text = T.Cp1251.GetString(File.ReadAllBytes(file));
            // Builds a code for the first programme of day n of channel c, placed on day d: the
            // minutes come from its HH:MM, followed by Today and 0.
            Func<int, int, int, int[]> first = (c, n, d) => { string p = ServerDays(F.ChannelId[c])[n][0]; return new[] { d, c, int.Parse(p.Substring(0, 2)) * 60 + int.Parse(p.Substring(3, 2)), Today, 0 }; };
            int[] older = first(other, 1, Today), last = first(ch, 6, Today + 6);   // and a favourite on the last day, which only this channel has
            // Rewinds the file's hex timestamp by 86400 seconds; day 1 of that channel's server
            // file then falls on today, which is why older uses n = 1.
            File.WriteAllText(file, (Convert.ToInt64(text.Substring(0, 8), 16) - 86400).ToString("x8") + text.Substring(8), T.Cp1251);
            F.add2favorite(older, true);
            F.add2favorite(last, true);
            try
            {
                MainMenu(1, 0);
                Idle();
                WaitState(0x2000000);
                // The favourite dates up to PageIndex are, in order, today (the rewound channel),
                // the day of e and f2 (tomorrow, from ContextMenu) and Today + 6; the first page
                // shows the other channel.
                Assert.Equal(new[] { Today, day, Today + 6 }, F._Favorite_CH_Date.Take(Get<int>("PageIndex") + 1));
                Assert.Equal(new[] { outscreen._Name[other] }, Comps(Screen).OfType<Headline>().Select(Txt));
            }
            finally { F.add2favorite(older, false); F.add2favorite(last, false); File.WriteAllText(file, text, T.Cp1251); }
        }

        [Fact]
        public void J09_Reminders()
        {
            Escape();
            object e = ContextMenu(3);
            int[] code = Code(e);
            string title = T.Cp1251.GetString((byte[])G(e, "TextBytes"));
            Pick(Desc(e) != null ? 2 : 1);               // "remind"
            WaitState(0x4000);
            Assert.Equal(new[] { code }, F._ReminderCode);
            Assert.True((bool)G(Screen.components.elementAt(3), "hasReminder"));
            // The reminders record is the code joined by |, then the channel name and the title,
            // each followed by |.
            Assert.Equal(string.Join("|", code) + "|" + outscreen._Name[code[1]] + "|" + title + "|", Rec("reminders"));
            Restart();
            Assert.Equal(new[] { code }, F._ReminderCode);   // kept across restarts
            Focus(3);
            Hold(JOY, 1700);
            WaitState(0x800);
            // The index shifts by one with a description, as for the remind item.
            Pick(Desc(e) != null ? 4 : 3);               // "clear marks"
            WaitState(0x4000);
            // Clearing leaves _ReminderCode null and deletes the reminders file.
            Assert.Null(F._ReminderCode);
            Assert.Null(Rec("reminders"));
            Assert.False((bool)G(Screen.components.elementAt(3), "hasReminder"));
        }

        [Fact]
        public void J10_ChannelMenu()
        {
            EnsureProgrammes();
            Escape();
            Press(F2);                                   // icon grid
            Assert.Equal(1, State);
            List<PMenus> rows = Comps(Menu).OfType<PMenus>().ToList();
            // Names across the rows, each row cut at its count, must be the selected names in
            // order; the marked flags, cut the same way, must all be true.
            Assert.Equal(Selected.Select(i => outscreen._Name[i]), rows.SelectMany(r => ((string[])G(r, "names")).Take((int)G(r, "count"))));
            Assert.All(rows.SelectMany(r => ((bool[])G(r, "marked")).Take((int)G(r, "count"))), Assert.True);   // all have programmes
            var row = (PMenus)Menu.getFocusedComponents();
            // Moves to a neighbouring icon: RIGHT unless the focus is on the row's last one,
            // otherwise LEFT.
            Press(row.getFocus() + 1 < (int)G(row, "count") ? RIGHT : LEFT);
            int id = Menu.getPID();
            Press(JOY);
            Idle();
            WaitState(0x4000);
            Assert.Equal(id, F.ChannelId[F._Current_Channel]);
            // With option[22] set to 1, F2 opens the channels as a Menus list, checked next.
            F.option[22] = "1";                          // the list style
            try
            {
                Press(F2);
                Assert.Equal(1, State);
                Assert.Equal(Selected.Select(i => outscreen._Name[i]), Comps(Menu).OfType<Menus>().Select(Txt));
                int pick = Selected.First(i => i != F._Current_Channel);
                // A channel's item index in the list is its position in _Selected.
                Pick(Array.IndexOf(Selected, pick));
                Idle();
                WaitState(0x4000);
                Assert.Equal(pick, F._Current_Channel);
            }
            finally { F.option[22] = "0"; }
            int[] all = Selected;                        // one channel more than a row holds: the grid is two rows high
            // perRow channels fill one row, so perRow + 1 forces a second. A cell is one icon plus
            // its padding, so with size 48 and padding 4 a cell is 52 and two rows need at least
            // 104.
            int perRow = (int)G(rows[0], "count"), cell = (int)G(rows[0], "icon_size") + (int)G(rows[0], "icon_p");
            F._Selected = all.Take(perRow + 1).ToArray();
            try
            {
                Press(F2);
                Assert.True(Menu.ScreenHeight >= 2 * cell, "the menu is " + Menu.ScreenHeight + " high");
                Press(F1);
            }
            finally { F._Selected = all; }
        }

        [Fact]
        public void J11_SelectedChannels()
        {
            EnsureSelection();
            Escape();
            MainMenu(3, 2);                              // Settings > selected channels
            WaitState(0x40000000);
            Focus(1);
            int[] before = Selected.ToArray();
            // Each ChanelLine shows the name with its time shift in brackets.
            Func<IEnumerable<string>> lines = () => Comps(Screen).OfType<ChanelLine>().Select(Txt);
            Press(RIGHT);                                // the first one down
            Assert.Equal(new[] { before[1], before[0] }.Concat(before.Skip(2)), Selected);
            Assert.Equal(Selected.Select(i => outscreen._Name[i] + " (+0000)"), lines());
            // The focus follows the moved channel to index 2.
            Assert.Equal(2, Screen.focusedIndex);
            Press(LEFT);                                 // and up again
            Assert.Equal(before, Selected);
            Assert.Equal(1, Screen.focusedIndex);
            int ch = Selected[0];
            string name = outscreen._Name[ch];
            try
            {
                Press(JOY);                              // edit its name and time shift
                WaitState(0x10000000);
                Assert.Equal(name, F.TextField.getText());
                // CLEAR removes the last character, so the saved name is one character shorter.
                Press(CLEAR);
                Focus(4);
                Press(RIGHT);                            // one hour later
                Press(F1);
                WaitState(0x40000000);
                string cut = name.Substring(0, name.Length - 1);
                Assert.Equal(cut, outscreen._Name[ch]);
                // One step right is 60 minutes, shown as +0100.
                Assert.Equal(60, F._TimeShift[ch]);
                Assert.Equal(cut + " (+0100)", lines().First());
            }
            finally { outscreen._Name[ch] = name; F._TimeShift[ch] = 0; }
        }

        [Fact]
        public void J12_Settings()
        {
            EnsureProgrammes();
            Escape();
            Press(F2);                                   // a channel's day, picked in the grid
            Press(RIGHT);
            Press(JOY);
            Idle();
            WaitState(0x4000);
            int ch = F._Current_Channel;
            MainMenu(3, 0);                              // Settings > settings
            WaitState(0x8000000);
            string[] old = F.option.ToArray();
            int type = F.date_type;
            try
            {
                Focus(1); Press(RIGHT);                  // time zone one hour east
                Focus(5); Press(RIGHT);                  // the next date format
                Focus(10); Press(RIGHT);                 // a larger font
                Press(F1); Pick(0);                      // save
                Assert.Equal("60", F.option[5]);
                Assert.Equal(type + 1, F.date_type);
                // The font option is one step higher than before.
                Assert.Equal((int.Parse(old[15]) + 1).ToString(), F.option[15]);
                string[] rec = outscreen.str2array(Rec("option"));
                // The saved option record holds the zone at index 5, the date type at 11 and the
                // font at 15.
                Assert.Equal(new[] { "60", (type + 1).ToString(), F.option[15] }, new[] { rec[5], rec[11], rec[15] });
                Func<string> alert = () => Get<AlertCanvas>("AlertView") == null ? "" : string.Join(" ", Comps(Get<AlertCanvas>("AlertView")).Select(Txt));
                // The alert text is read from AlertView's components, or is empty while there is
                // none; the wait needs state 0x10000 and the Новый шрифт message.
                Assert.True(Until(() => State == 0x10000 && alert().Contains("Новый шрифт")), "the font needs a restart: 0x" + State.ToString("x") + " " + alert());
                Press(F2);                               // "ОК"
                WaitState(0x4000);                       // back to the same channel's day
                Assert.Equal(ch, F._Current_Channel);
            }
            finally
            {
                // Restores the three settings in the fields and saves record 1 again.
                F.option[5] = old[5]; F.option[15] = old[15]; F.date_type = type;
                F.SaveRecord(1);
            }
        }

        [Fact]
        public void J13_News()
        {
            EnsureProgrammes();
            Escape();
            string[] news = File.ReadAllLines(Path.Combine(A.Root, "stubs/server/data/news.txt"));
            Set("news_text", null);
            // One below the news id on the first line of news.txt, so the server's news counts as
            // newer.
            F.newsID = int.Parse(news[0]) - 1;           // the server has newer news than the program
            MainMenu(2, 0);                              // Load > this channel
            // Load > this channel must also fetch the news: newsID becomes the server's and
            // news_text is filled.
            Assert.True(Until(() => F.newsID == int.Parse(news[0]) && F.news_text != null), "fetched by itself");
            Idle();
            Escape();
            MainMenu(2, 2);                              // Load > news
            WaitState(0x20000000);
            List<string> labels = Comps(Screen).OfType<staticLabel>().Select(Txt).ToList();
            Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), labels[0]);
            Assert.Equal(news[1], labels[1]);
            Assert.Equal(string.Join(" ", news.Skip(2)), string.Join(" ", labels.Skip(2)));
        }

        [Fact]
        public void J14_HelpTrafficAbout()
        {
            Escape();
            MainMenu(4, 0);                              // Help > help
            WaitState(0x80000);
            // One SpecLabel per item of the three help strings split by str2array, in that order.
            Assert.Equal(new[] { F.help_key, F.hot_pound_key, F.hot_star_key }.SelectMany(outscreen.str2array), Comps(Screen).OfType<SpecLabel>().Select(Txt));
            Escape();
            MainMenu(4, 1);                              // Help > traffic
            WaitState(0x4000000);
            // Above 1024 bytes the size is shown in whole Кбайт by integer division: 2047 gives 1
            // Кбайт, while 1024 stays 1024 байт.
            Func<int, string> size = b => b > 1024 ? b / 1024 + " Кбайт" : b + " байт";
            int traff = F.traff;
            Assert.True(traff > 0, "the downloads counted");
            // The total line adds the session traffic to total_traff; the cache line counts the
            // files in Logo.
            Assert.Equal(new[] { "Трафик за сеанс: " + size(traff), "Трафик всего: " + size(traff + F.total_traff),
                "Файлов в кэше: " + Directory.GetFiles(Path.Combine(A.Home, "Logo")).Length }, Comps(Screen).OfType<Labels>().Select(Txt));
            Press(F1); Pick(0);                          // service > reset traffic
            Assert.Equal(0, F.traff + F.total_traff);
            Assert.Equal("Трафик за сеанс: 0 байт", Txt(Comps(Screen).OfType<Labels>().First()));
            Escape();
            MainMenu(4, 2);                              // Help > about
            WaitState(0x400000);
            Assert.Equal("Версия: " + typeof(outscreen).Assembly.GetName().Version, Txt(Comps(Screen).OfType<Labels>().First()));
        }

        [Fact]
        public void J16_HotKeys()
        {
            EnsureProgrammes();
            Escape();
            // # is sent without Press's sleep; the overlay must be absent after 1.5 s and appear
            // within the next 4 s.
            Ui(() => { F.key_Pressed(outscreen.KEY_POUND); F.key_Released(outscreen.KEY_POUND); });
            Thread.Sleep(1500);
            Assert.NotEqual(0x20000, State);             // not before 3 s
            Assert.True(Until(() => State == 0x20000, 4000), "the # overlay");
            Thread.Sleep(250);
            Assert.Equal(outscreen.str2array(F.hot_pound_key), Comps(Get<AlertCanvas>("AlertView")).Select(Txt));
            Press(Num(3));                               // 3 - news
            Idle();
            WaitState(0x20000000);
            Ui(() => { F.key_Pressed(outscreen.KEY_STAR); F.key_Released(outscreen.KEY_STAR); });
            Assert.True(Until(() => State == 0x20000, 5000), "the * overlay");
            Thread.Sleep(250);
            Assert.Equal(outscreen.str2array(F.hot_star_key), Comps(Get<AlertCanvas>("AlertView")).Select(Txt));
            Press(Num(3));                               // 3 - channels
            WaitState(0x800000);
            Assert.Equal("", Get<string>("HotKeyText"));   // the next overlay's status bar starts without this digit
            Escape();
        }

        [Fact]
        public void J17_Touch()
        {
            EnsureProgrammes();
            Escape();
            // The y of the status bar's middle line; x picks a third of it: w/2 the middle, w-3
            // the right, 3 the left.
            int bar = outscreen.ScreenHeight - outscreen.statusBarHeight / 2, w = outscreen.ScreenWidth;
            Tap(w / 2, bar);                             // status bar, middle: refresh now
            Idle();
            WaitState(0x200000);
            Tap(w - 3, bar);                             // right third: the channel menu
            Assert.Equal(1, State);
            var row = Comps(Menu).OfType<PMenus>().First();
            int[] ids = (int[])G(row, "ids");
            // The first icon whose id differs from the current channel's, or the first one when
            // _Current_Channel is above 1000.
            int col = Enumerable.Range(0, (int)G(row, "count")).First(i => F._Current_Channel > 1000 || ids[i] != F.ChannelId[F._Current_Channel]);
            int ip = (int)G(row, "icon_p"), size = (int)G(row, "icon_size");
            // Centre of icon col: x = posX + ip + col × (size + ip) + size/2, so ip 4, size 48 and
            // col 2 give posX + 132; y is the row's top plus ip/2 plus half an icon.
            Tap(Menu.posX + ip + col * (size + ip) + size / 2, Menu.posY + row.screenY + ip / 2 + size / 2);   // tap an icon
            Idle();
            WaitState(0x4000);
            Assert.Equal(ids[col], F.ChannelId[F._Current_Channel]);
            // An entry fully between the title and the status bar, not focused and with a
            // description, so the tap moves the focus and the opened alert has text.
            int bottom = outscreen.ScreenHeight - outscreen.statusBarHeight, k = Entries(Screen).FindIndex(e =>
                ((Component)e).isVisible && ((Component)e).screenY > Screen.titleHeight && ((Component)e).screenY + ((Component)e).height < bottom
                && Screen.components.indexOf(e) != Screen.focusedIndex && Desc(e) != null);
            var entry = (Component)Screen.components.elementAt(k);
            Mouse("OnMouseDown", w / 2, entry.screenY + entry.height / 2);
            Assert.Equal(k, Screen.focusedIndex);        // a tap focuses
            Mouse("OnMouseUp", w / 2, entry.screenY + entry.height / 2);
            WaitState(0x40000);                          // and opens: the description
            Assert.Equal(Desc(entry), string.Join(" ", Comps(Get<AlertCanvas>("AlertView")).Select(Txt)));
            Tap(2, 2);                                   // a tap beside the alert closes it
            WaitState(0x4000);
            Mouse("OnMouseDown", w / 2, 200);            // drag up: the list follows, then glides on
            // Five moves of 10 px drag the body 50 px up; bodyOffset must show at least 40.
            for (int i = 1; i <= 5; i++) { Mouse("OnMouseMove", w / 2, 200 - 10 * i); Thread.Sleep(15); }
            int offset = Screen.bodyOffset;
            Assert.True(offset >= 40, "dragged by " + offset);
            Mouse("OnMouseUp", w / 2, 150);
            // After release the offset must grow by more than 10 px more on its own.
            Assert.True(Until(() => Screen.bodyOffset > offset + 10, 2000), "momentum");
            Assert.True(Until(() => !F.dragged, 3000));
            int day = Get<int>("SelectionIndex");
            Mouse("OnMouseDown", 200, 150);              // swipe left: the next day
            // Twelve moves of 4 px, 48 px left in all, must switch to the next day, and the slide
            // must finish within 3 s.
            for (int i = 1; i <= 12; i++) { Mouse("OnMouseMove", 200 - 4 * i, 150); Thread.Sleep(15); }
            Mouse("OnMouseUp", 152, 150);
            Assert.True(Until(() => Get<int>("SelectionIndex") == day + 1 && !Sliding, 3000), "swiped to the next day");
            Thread.Sleep(300);
            Assert.Equal(0x4000, State);
            Tap(3, bar);                                 // left third: the main menu
            Assert.Equal(2, State);
            Tap(2, 2);                                   // beside the menu: closed
            Assert.Equal(0x4000, State);
            MainMenu(4, 1);                              // a screen shorter than the paint area stays at the top when dragged
            WaitState(0x4000000);
            Mouse("OnMouseDown", w / 2, 200);
            // On the short traffic screen bodyOffset must stay 0 after every move.
            for (int i = 1; i <= 5; i++) { Mouse("OnMouseMove", w / 2, 200 - 10 * i); Assert.Equal(0, Screen.bodyOffset); }
            Mouse("OnMouseUp", w / 2, 150);
            Escape();
        }

        // the last two close the program: the first one's Application.Exit is refused (FormClosing), the last one's is not

        [Fact]
        public void Z1_J15_DeleteFiles()
        {
            EnsureProgrammes();
            Escape();
            MainMenu(4, 1);                              // Help > traffic
            WaitState(0x4000000);
            // Taken before the delete; menu_line is put back after the refused exit.
            int exits = A.ExitCalls, line = F.menu_line;
            Press(F1); Pick(1);                          // service > delete files
            // Delete files ends in an Application.Exit, which the fixture's FormClosing handler
            // refuses and counts.
            Assert.Equal(exits + 1, A.ExitCalls);        // the program closes
            // Cleared by hand before PrepareChannels is called below.
            Set("IsLoadingPrograms", false);
            Assert.Empty(Directory.GetFiles(Path.Combine(A.Home, "Logo")));
            Assert.Equal("998", outscreen.str2array(Rec("option"))[0]);   // the next start opens without a channel
            F.menu_line = line;                          // (the refused exit left the program as it never runs)
            Call("PrepareChannels");                     // what the next start checks: no programme is taken for loaded
            Assert.DoesNotContain(2, F._Status);
        }

        [Fact]
        public void Z2_J18_HideTrayExit()
        {
            EnsureSelection();
            Escape();
            MainMenu(3, 0);                              // Settings > settings: the tray icon
            WaitState(0x8000000);
            // Item 25 of the settings screen is the tray icon checkbox.
            Focus(25);
            Press(JOY);
            Assert.True(((Checkbox)Screen.components.elementAt(25)).state);
            Press(F1); Pick(0);
            Assert.Equal("1", F.option[21]);
            Assert.NotNull(Get<object>("TrayIcon"));
            Assert.Equal("1", outscreen.str2array(Rec("option"))[21]);
            Idle();
            Escape();
            MainMenu(5);                                 // hide
            Idle();
            // Hiding leaves no menu open, so the low 12 bits are zero.
            Assert.Equal(0, State & 0xFFF);
            // A favourite is added only when there is none, so the favorit record has content to
            // write on exit.
            if (F._FavoriteCode == null) F.add2favorite(new[] { Today, Selected[0], 600, Today, 660 }, true);
            outscreen.search_memory = new[] { "ток", "кино" };
            string[] recs = { "option", "searches", "data2", "gidde", "seldde", "favorit" };
            // Deleting the records first means their presence afterwards shows that exit wrote
            // each of them.
            foreach (string r in recs) File.Delete(Path.Combine(A.Home, r));
            int[][] fav = F._FavoriteCode;
            int[] sel = Selected, ids = Get<int[]>("_Selected_ID");
            // From here on the fixture's FormClosing handler lets Application.Exit close the form.
            A.AllowExit = true;
            Escape();
            MainMenu(6);                                 // exit
            // Closed means the form is disposed and the Main thread has ended, within 10 s.
            Assert.True(Until(() => F.IsDisposed && !A.Main.IsAlive, 10000), "closed");
            Assert.All(recs, r => Assert.NotNull(Rec(r)));
            Assert.Equal("ток|кино|", Rec("searches"));
            // Each record is compared with values kept before the exit: favourites as |-terminated
            // codes, seldde as channel|id| pairs in selection order, and option in full.
            Assert.Equal(string.Concat(fav.Select(c => string.Join("|", c) + "|")), Rec("favorit"));
            Assert.Equal(string.Concat(sel.Select((c, i) => c + "|" + ids[i] + "|")), Rec("seldde"));
            Assert.Equal(F.option, outscreen.str2array(Rec("option")));
        }
    }
}

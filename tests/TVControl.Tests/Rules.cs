/*
 * Checks the rules beneath the program's jobs against one shared running program, reaching its
 * internals through reflection helpers and public fields. The checks cover a gzip reader,
 * programme parsing into TV days with time shifts, records that survive a restart, the favourite
 * and reminder lists, channel-list merging, text wrapping, time zone labels and a Vector
 * collection. The tests share state and do not reset it between runs, so each test that changes
 * fields first copies them and writes them back in a finally block. For R03 and R05, the
 * write-back also rewrites the stored records or file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Djaz.Components;
using Xunit;

namespace TVControl.Tests
{
    // The rules the jobs rest on, on the same running program.
    public partial class TV
    {
        static byte[] Gzip(byte[] data)
        {
            // The using on the next line disposes the GZipStream before ToArray runs, which writes
            // the final block and the trailer. ToArray still works on a closed MemoryStream.
            var ms = new MemoryStream();
            using (var z = new GZipStream(ms, CompressionMode.Compress)) z.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        [Fact]
        public void R01_GzipReader()
        {
            // stored blocks, by hand, behind a header with FEXTRA and FNAME; the reader ignores the CRC
            byte[] a = Cp1251.GetBytes("0360 Доброе утро|"), b = Cp1251.GetBytes("0480 Новости|");
            // Magic 1f 8b and method 8 (deflate), then flags 0x0c, which sets FEXTRA and FNAME.
            // Next come four zero mtime bytes, XFL 0 and OS 3. Last is a 2-byte little-endian
            // extra length of 2, followed by the two extra bytes 0xab 0xcd.
            var gz = new List<byte> { 0x1f, 0x8b, 8, 0x0c, 0, 0, 0, 0, 0, 3, 2, 0, 0xab, 0xcd };
            // FNAME is a zero-terminated string that the reader must skip before the deflate data
            // starts.
            gz.AddRange(Encoding.ASCII.GetBytes("p.txt\0"));
            foreach (byte[] block in new[] { a, b })
            {
                // The three header bits take a whole byte because a stored block pads to a byte
                // boundary before LEN.
                gz.Add((byte)(block == b ? 1 : 0));      // BFINAL on the last one, BTYPE 00
                gz.AddRange(BitConverter.GetBytes((ushort)block.Length));
                // NLEN is the one's complement of LEN. The 17-byte first block gives LEN 0x0011
                // and NLEN 0xFFEE, written in the machine's byte order, which is little-endian on
                // the usual platforms.
                gz.AddRange(BitConverter.GetBytes((ushort)~block.Length));
                gz.AddRange(block);
            }
            // This is the zeroed CRC32 field.
            gz.AddRange(new byte[4]);
            // ISIZE is the uncompressed length in four bytes.
            gz.AddRange(BitConverter.GetBytes(a.Length + b.Length));
            Assert.Equal(a.Concat(b), Invoke(F, "Inflate", gz.ToArray()));
            // fixed and dynamic Huffman blocks, long repeats included
            byte[] small = Cp1251.GetBytes("0360 Ток-шоу|0360 Ток-шоу|0360 Ток-шоу|aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa|");
            // Four thousand varied records make the input large enough that the compressor picks
            // dynamic Huffman codes. The start times i*37%1440 stay within 0000 to 1439.
            byte[] big = Cp1251.GetBytes(string.Concat(Enumerable.Range(0, 4000).Select(i => (i * 37 % 1440).ToString("0000") + " Передача " + i % 97 + "^Описание " + i * 7 % 13 + "|")));
            foreach (var c in new[] { Tuple.Create(small, 1), Tuple.Create(big, 2) })
            {
                byte[] z = Gzip(c.Item1);
                // Byte 10 is read as the first deflate byte, which holds only if the library
                // writes a bare 10-byte header. BFINAL is bit 0 and BTYPE is bits 1 and 2, so the
                // expression yields 1 for fixed and 2 for dynamic codes.
                Assert.Equal(c.Item2, (z[10] >> 1) & 3);  // the block type the case is about
                Assert.Equal(c.Item1, Invoke(F, "Inflate", z));
            }
        }

        // ParseProgramData over the server's format, for channel ch with a time shift of channel + zone minutes
        string[][] Parse(long start, int channelShift, int zone, out int[] dates)
        {
            // Only the first selected channel is parsed.
            int ch = Selected[0];
            // The message holds the start in seconds as 8 hex digits, then "02", the channel id
            // and seven records of minutes and a title. For example, 0360 is shown as 06:00. With
            // no shift, R02 expects A–C as one day and D–F as the next, and Z is not kept.
            byte[] text = Cp1251.GetBytes((start / 1000).ToString("x8") + "|02|" + F.ChannelId[ch] + "|0360 A^a|0720 B|0300 C|0360 D|1080 E|0330 F|0360 Z|");
            // The zone option and the channel's shift are saved so that the finally block restores
            // them even if parsing throws.
            string z0 = F.option[5];
            int s0 = F._TimeShift[ch];
            try
            {
                Ui(() => {
                    F._TimeShift[ch] = channelShift; F.option[5] = zone.ToString();
                    F._Current_Channel = F._Current_Procces_Channel = ch;
                    // WorkKind 0, SelectionIndex 0 and PageIndex -1 put every parse in the same
                    // starting state.
                    S(F, "WorkKind", 0); S(F, "SelectionIndex", 0); S(F, "PageIndex", -1);
                    Invoke(F, "ParseProgramData", text, false);
                });
            }
            finally { F._TimeShift[ch] = s0; F.option[5] = z0; }
            // The parse results stay in _CH_Date and _CH_Program after the options are restored,
            // so they are read here.
            dates = F._CH_Date;
            // Each day's byte entries are decoded to strings so they can be compared as text.
            return F._CH_Program.Select(d => d.Select(Cp1251.GetString).ToArray()).ToArray();
        }

        [Fact]
        public void R02_ProgrammeDaysAndTimeShift()
        {
            EnsureSelection();
            long start = outscreen.dateFormat.getRealMils(Today);   // 06:00 of today's TV day
            int[] dates;
            // The description after ^ is kept in the data, but the screen on the next lines shows
            // only "06:00 A".
            Assert.Equal(new[] { new[] { "06:00 A^a", "12:00 B", "05:00 C" }, new[] { "06:00 D", "18:00 E", "05:30 F" } }, Parse(start, 0, 0, out dates));
            Assert.Equal(new[] { Today, Today + 1 }, dates);
            Assert.Equal(0x4000, State);                 // the first day is shown
            Assert.Equal(new[] { "06:00 A", "12:00 B", "05:00 C" }, Entries(Screen).Select(Txt));
            // an hour west (channel -30, zone -30): A falls into yesterday, D into the first day
            Assert.Equal(new[] { new[] { "11:00 B", "04:00 C", "05:00 D" }, new[] { "17:00 E", "04:30 F" } }, Parse(start, -30, -30, out dates));
            // an hour east: C opens the second day
            Assert.Equal(new[] { new[] { "07:00 A^a", "13:00 B" }, new[] { "06:00 C", "07:00 D", "19:00 E" } }, Parse(start, 0, 60, out dates));
            // data from yesterday: only today's day is kept
            Assert.Equal(new[] { new[] { "06:00 D", "18:00 E", "05:30 F" } }, Parse(start - DateFormat.day, 0, 0, out dates));
            Assert.Equal(new[] { Today }, dates);
        }

        [Fact]
        public void R03_RecordsRoundTrip()
        {
            EnsureSelection();
            // Every field the saved records touch is copied so that the finally block can restore
            // the fields and rewrite the records.
            string[] names = (string[])outscreen._Name.Clone(), dates = F._Date.ToArray(), opts = F.option.ToArray(), search = outscreen.search_memory;
            int[] status = F._Status.ToArray(), shift = F._TimeShift.ToArray(), sel = Selected.ToArray(), ids = F._Selected_ID.ToArray();
            int[][] fav = F._FavoriteCode;
            int ml = F.menu_line, news = F.newsID, type = F.date_type, traff = F.traff, total = F.total_traff;
            // These are the record numbers written both before the restart and again when
            // restoring.
            int[] records = { 1, 2, 3, 4, 6 };
            try
            {
                Ui(() => {
                    outscreen._Name[0] = "Мой канал"; F._Date[1] = "20260101"; F._Status[2] = 3; F._TimeShift[3] = -90;
                    F._Selected = sel.Reverse().ToArray(); F._Selected_ID = ids.Reverse().ToArray();
                    F._FavoriteCode = new[] { new[] { Today, 1, 600, Today, 660 }, new[] { Today + 1, 2, 700, Today, 760 } };
                    outscreen.search_memory = new[] { "ток", "кино" };
                    // traff 100 on top of total_traff 1000 comes back as 1100 after the restart,
                    // so saving counts the current traffic into the total.
                    F.menu_line = 2; F.newsID = 7; F.date_type = 2; F.traff = 100; F.total_traff = 1000; F.option[7] = "0";
                    foreach (int r in records) F.SaveRecord(r);
                });
                // The values are copied after saving, because saving itself changes some of them,
                // such as the traffic total.
                string[] n2 = (string[])outscreen._Name.Clone(), d2 = F._Date.ToArray(), o2 = F.option.ToArray();
                int[] st2 = F._Status.ToArray(), sh2 = F._TimeShift.ToArray(), sel2 = Selected.ToArray(), ids2 = F._Selected_ID.ToArray();
                int[][] fav2 = F._FavoriteCode;
                Restart();
                Assert.Equal(n2, outscreen._Name);
                // After the restart, the channel ids are expected to be 1 to 8.
                Assert.Equal(Enumerable.Range(1, 8), F.ChannelId);
                Assert.Equal(d2, F._Date);
                Assert.Equal(st2, F._Status);
                Assert.Equal(sh2, F._TimeShift);
                Assert.Equal(sel2, Selected);
                Assert.Equal(ids2, F._Selected_ID);
                Assert.Equal(fav2, F._FavoriteCode);
                Assert.Equal(new[] { "ток", "кино" }, outscreen.search_memory);
                Assert.Equal(o2, F.option);
                // Option slots 0, 3, 4, 7 and 11 match menu_line 2, newsID 7, the total 1100, the
                // "0" set above and date_type 2.
                Assert.Equal(new[] { "2", "7", "1100", "0", "2" }, new[] { F.option[0], F.option[3], F.option[4], F.option[7], F.option[11] });
                Assert.Equal(new[] { 2, 7, 2, 1100 }, new[] { F.menu_line, F.newsID, F.date_type, F.total_traff });
            }
            finally
            {
                Ui(() => {
                    outscreen._Name = names; F._Date = dates; F.option = opts; outscreen.search_memory = search;
                    F._Status = status; F._TimeShift = shift; F._Selected = sel; F._Selected_ID = ids; F._FavoriteCode = fav;
                    F.menu_line = ml; F.newsID = news; F.date_type = type; F.traff = traff; F.total_traff = total;
                    // Saving again returns the stored records to the starting values, so later
                    // tests see the original data.
                    foreach (int r in records) F.SaveRecord(r);
                });
            }
        }

        [Fact]
        public void R04_FavouritesSortedInsertAndRemoval()
        {
            int[][] saved = F._FavoriteCode;
            try
            {
                F._FavoriteCode = null;
                int d = Today;
                // Codes read {day, channel, start, day, end}. The expected order is b first (day
                // d), then on d+1 c (channel 0), followed by e, a and f on channel 1 at 650, 700
                // and 1500.
                int[] a = { d + 1, 1, 700, d, 760 }, b = { d, 2, 800, d, 860 }, c = { d + 1, 0, 900, d, 960 }, e = { d + 1, 1, 650, d, 700 }, f = { d + 1, 1, 1500, d, 1560 };
                // The last item is a copy of a, so duplicates are recognised by value, not by
                // reference.
                foreach (int[] x in new[] { a, b, c, e, f, (int[])a.Clone() }) F.add2favorite(x, true);
                Assert.Equal(new[] { b, c, e, a, f }, F._FavoriteCode);     // by day, channel, time; no doubles
                // Removal also matches by value, here with a new array equal to c.
                F.add2favorite(new[] { d + 1, 0, 900, d, 960 }, false);
                Assert.Equal(new[] { b, e, a, f }, F._FavoriteCode);
                F.add2favorite(new[] { d + 5, 0, 900, d, 0 }, false);       // not a favourite
                Assert.Equal(new[] { b, e, a, f }, F._FavoriteCode);
                // e, a and f are all on channel 1, so only b remains.
                F.ClearFavorite(1);                                        // channel 1's favourites go
                Assert.Equal(new[] { b }, F._FavoriteCode);
                F.add2favorite(b, false);
                // Removing the last favourite leaves null, not an empty array.
                Assert.Null(F._FavoriteCode);
            }
            finally { F._FavoriteCode = saved; }
        }

        [Fact]
        public void R05_Reminders()
        {
            EnsureDay();                                 // a programme list under the alert
            int[][] saved = F._ReminderCode;
            // The reminders record is kept so that the finally block can write the file back, but
            // only if it existed.
            string file = Rec("reminders");
            File.Delete(Path.Combine(A.Home, "reminders"));
            F._ReminderCode = null;
            int d = Today, ch = Selected[0];
            byte[] title = Cp1251.GetBytes("Концерт");
            Func<int, int[]> code = day => new[] { day, ch, 1200, d, 1260 };
            try
            {
                F.add2reming(code(d + 2), title, true);
                // A second add of the same code is refused.
                F.add2reming(code(d + 2), title, true);                    // the same one again
                Assert.Equal(new[] { code(d + 2) }, F._ReminderCode);
                // The record holds the code's fields, the channel's name and the title, each
                // followed by '|'.
                Assert.Equal(string.Join("|", code(d + 2)) + "|" + outscreen._Name[ch] + "|Концерт|", Rec("reminders"));
                F.add2reming(code(d - 1), title, true);                    // begun already: refused, and told
                Assert.Equal(new[] { code(d + 2) }, F._ReminderCode);
                // This waits up to 3 seconds for State 0x10000 and an alert whose text contains
                // the reminder word.
                Assert.True(Until(() => State == 0x10000 && Comps(Get<AlertCanvas>("AlertView")).Any(c => Txt(c).Contains("напоминание")), 3000));
                Press(F2);
                Assert.Equal(0x4000, State);             // acknowledged: back to the list
                F.add2reming(code(d + 2), title, false);
                Assert.Null(F._ReminderCode);
                // Removing the last reminder also removes the stored record.
                Assert.Null(Rec("reminders"));
            }
            finally
            {
                F._ReminderCode = saved; F.security_reminder = false;
                if (file != null) File.WriteAllText(Path.Combine(A.Home, "reminders"), file);
            }
        }

        [Fact]
        public void R06_ChannelListKeepsKnownChannels()
        {
            EnsureSelection();
            string[] names = outscreen._Name, dates = F._Date;
            int[] ids = F.ChannelId, status = F._Status, shift = F._TimeShift, sel = Selected, selIds = F._Selected_ID;
            int size = F._Size;
            var icons = F._Selected_ICON;
            try
            {
                Ui(() => {
                    // Three known channels with ids 1, 2 and 99 are given their own name, date,
                    // status and shift.
                    F._Size = 3; F.ChannelId = new[] { 1, 2, 99 }; outscreen._Name = new[] { "Мой первый", "Новости 24", "Старый" };
                    F._Date = new[] { "20260101", "0", "5" }; F._Status = new[] { 2, 0, 1 }; F._TimeShift = new[] { 30, 0, 0 };
                    F._Selected = new[] { 2, 0 }; F._Selected_ID = new[] { 99, 1 };
                    // The list arrives as id|name| pairs and brings ids 1, 2 and 3.
                    Invoke(F, "LoadChannelList", Cp1251.GetBytes("1|Первый городской|2|Новости 24|3|Кино-Клуб|"));
                });
                Assert.Equal(3, F._Size);
                Assert.Equal(new[] { 1, 2, 3 }, F.ChannelId);
                // Channel 1 keeps its user name instead of the server's name, while the new id 3
                // takes the server's name and zeroed data.
                Assert.Equal(new[] { "Мой первый", "Новости 24", "Кино-Клуб" }, outscreen._Name);   // a known channel keeps its name,
                Assert.Equal(new[] { "20260101", "0", "0" }, F._Date);                           // its data date,
                Assert.Equal(new[] { 2, 0, 0 }, F._Status);                                      // its programme
                Assert.Equal(new[] { 30, 0, 0 }, F._TimeShift);                                  // and its time shift
                Assert.Equal(new[] { 0 }, Selected);                                             // the gone channel leaves the selection
                Assert.Equal(new[] { 1 }, F._Selected_ID);
            }
            finally
            {
                F._Size = size; F.ChannelId = ids; outscreen._Name = names; F._Date = dates; F._Status = status; F._TimeShift = shift;
                F._Selected = sel; F._Selected_ID = selIds; F._Selected_ICON = icons;
            }
        }

        // runs f on its own thread: a splitting loop that never ends fails the test instead of the run
        static TR Within<TR>(Func<TR> f, int ms = 3000)
        {
            // r and err are written by the worker and read only after a successful Join.
            TR r = default(TR);
            Exception err = null;
            var t = new Thread(() => { try { r = f(); } catch (Exception e) { err = e; } }) { IsBackground = true };
            t.Start();
            // If the worker misses the limit it is aborted and a timeout is thrown, and the
            // message notes whether it was still running after a further 2 seconds.
            if (!t.Join(ms)) { t.Abort(); throw new TimeoutException("did not finish in " + ms + " ms" + (t.Join(2000) ? "" : " (and goes on)")); }
            // The worker's exception is rethrown with its type name and message and is kept as the
            // inner exception.
            if (err != null) throw new Exception(err.GetType().Name + ": " + err.Message, err);
            return r;
        }

        [Fact]
        public void R07_TextSplitting()
        {
            // A trailing '|' gives no empty last item, but an empty field in the middle is kept.
            Assert.Equal(new[] { "a", "b" }, outscreen.str2array("a|b|"));
            Assert.Equal(new[] { "a", "", "b" }, outscreen.str2array("a||b"));
            Assert.Empty(outscreen.str2array(""));
            Assert.Empty(outscreen.str2array(null));
            const int width = 100;
            // The long unbroken URL forces a word wider than 100 to be handled.
            string text = "Смотрите на сайте http://tvcontrol.example/programme/2026/premiere в пятницу";
            Action<string[], bool> check = (lines, words) => {   // split wraps at spaces only: a longer word keeps a line of its own
                Assert.All(lines, l => { Assert.NotNull(l); Assert.True(outscreen.getStringWidth(l) <= width || words && l.Trim().IndexOf(' ') < 0, "too wide: " + l); });
                // No text may be lost: with spaces removed, the joined lines must equal the input.
                Assert.Equal(text.Replace(" ", ""), string.Concat(lines).Replace(" ", ""));
            };
            // Split is held to the width on every line, while split may give an over-wide single
            // word its own line.
            check(Within(() => outscreen.Split(text, width)), false);
            check(Within(() => (string[])outscreen.split(Cp1251.GetBytes(text), width, outscreen.STRING)), true);
        }

        [Fact]
        public void R08_TimeZoneLabels()
        {
            Escape();
            MainMenu(3, 0);                              // the settings screen's time zone switchers
            WaitState(0x8000000);
            string zone = F.option[5];
            // getSelect is taken as 1-based, so the item is read at the selection minus one.
            Func<string, string> label = n => { var s = Get<Switcher>(n); return ((string[])G(s, "items"))[s.getSelect() - 1]; };
            try
            {
                foreach (int v in new[] { -720, -330, 0, 345, 1435 })
                {
                    // Worked values: -330 gives "-05" and "30", 345 gives "+05" and "45", 1435
                    // gives "+23" and "55", and -720 gives "-12" and "00".
                    string shown = (v < 0 ? "-" : "+") + (Math.Abs(v) / 60).ToString("00"), minutes = (Math.Abs(v) % 60).ToString("00");
                    // The screen is rebuilt after each change so that the switchers show the new
                    // zone.
                    Ui(() => { F.option[5] = v.ToString(); Invoke(F, "BuildSettingsScreen"); });
                    Assert.StartsWith(shown, label("ZoneHourSwitch"));
                    Assert.StartsWith(minutes, label("ZoneMinuteSwitch"));
                    string key = (string)Call("BuildTimeZoneText");
                    Assert.Equal(shown + minutes, key);
                    // The key round-trips, for example "-0530" parses back to -330.
                    Assert.Equal(v, outscreen.dateFormat.ToTimeShift(key));
                }
            }
            finally { F.option[5] = zone; Ui(() => Invoke(F, "BuildSettingsScreen")); }
            Press(F1); Pick(1);                          // cancel
        }

        [Fact]
        public void R09_Vector()
        {
            var v = new Vector();
            foreach (int i in new[] { 5, 7, 5 }) v.addElement(i);
            Assert.Equal(0, v.indexOf(5));               // boxed numbers are found by value
            Assert.Equal(1, v.indexOf(7));
            Assert.Equal(-1, v.indexOf(9));
            v.insertElementAt(9, 0);
            // Inserting 9 gives [9,5,7,5], and removing index 2 drops the 7.
            v.removeElementAt(2);
            var arr = new int[v.size()];
            // copyInto fills a typed int array from the boxed elements.
            v.copyInto(arr);
            Assert.Equal(new[] { 9, 5, 5 }, arr);
            var rows = new Vector(2);
            rows.addElement(new byte[] { 1 });
            rows.addElement(new byte[] { 2, 3 });
            var into = new byte[2][];
            // Element arrays are copied into the jagged array slot by slot, and the comparison
            // checks their contents.
            rows.copyInto(into);
            Assert.Equal(new byte[] { 2, 3 }, into[1]);
            rows.removeAllElements();
            Assert.Equal(0, rows.size());
        }
    }
}

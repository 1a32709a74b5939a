/*
 * Startup form that loads settings, the font, icons and channel data into shared static state
 * while a progress bar shows how far loading has got. The first background paint calls start,
 * which runs loadData synchronously on the UI thread. Each Repaint increments the progress counter
 * and forces an immediate repaint, which ProgressBar draws as progress out of 21. loadData fills
 * statics on outscreen, ScreenCanvas, AlertCanvas, MenuCanvas and several components in an order
 * where later steps read values set earlier, and it sets Launcher.Program.mainReady only at the
 * end.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using App.Menus;

namespace TVControl
{
	public class loading : Form
	{
        private int screenWidth;

        private int screenHeight;

        private string[] channelList;

        /// <summary>
        /// Counts Repaint calls. loadData makes exactly 21, which matches the maximum passed in
        /// OnPaint, so the bar ends at 100 percent.
        /// </summary>
        private int progress = 0;

        private ProgressBar progressBar;

        private bool started = false;


		public loading()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode =System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = false;
			this.FormBorderStyle =((System.Windows.Forms. FormBorderStyle.None));
			this.WindowState =((System.Windows.Forms. FormWindowState.Maximized));
			this.ControlBox = false;
			this.Menu = null;
			
			screenHeight = Screen.PrimaryScreen.Bounds.Height;
			screenWidth = Screen.PrimaryScreen.Bounds.Width;
			this.ClientSize = new Size(screenWidth, screenHeight);
			this.Name = "";
            this.Text = "";
            progressBar = ProgressBar.getInstance(this);
            // The height is passed first and the width second, which is the order initialize takes
            // them.
            progressBar.initialize(this.screenHeight, this.screenWidth);
			
            this.ResumeLayout(false);
		}

        public void start()
        {
            // The flag is set before loadData, so the nested background paints caused by Repaint
            // do not start loading a second time.
            started = true;
            loadData();
        }

        public void Repaint()
        {
            // Refresh repaints at once, so the bar advances even though loadData keeps the UI
            // thread busy.
            progress++;
            this.Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            progressBar.DrProgressBar(e.Graphics, progress, 21);
        }
        /// <summary>
        /// Paints no background; the first background paint only serves as the trigger to begin
        /// loading.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (!this.started)
            {
                start();
            }
        }

        void loadData()
        {
            outscreen screen = outscreen.getInstance();
            outscreen.realVS = outscreen.ScreenHeight = screenHeight;
            outscreen.realSH = outscreen.ScreenWidth = screenWidth;
            Repaint();
            // When no options file is read, all 30 options come from embedded defaults. Otherwise
            // the file contents are split into the array, whose length then depends on the file.
            string optionData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(10842), 0);
            screen.option = new string[30];
            if (optionData == null)
            {
                screen.option[0] = ResourceLoader.LoadEmbeddedString(10882);
                screen.option[1] = ResourceLoader.LoadEmbeddedString(10892);
                screen.option[2] = ResourceLoader.LoadEmbeddedString(10898);
                screen.option[3] = ResourceLoader.LoadEmbeddedString(10912);
                screen.option[4] = ResourceLoader.LoadEmbeddedString(10922);
                screen.option[5] = ResourceLoader.LoadEmbeddedString(10928);
                screen.option[6] = ResourceLoader.LoadEmbeddedString(10934);
                screen.option[7] = ResourceLoader.LoadEmbeddedString(10940);
                screen.option[8] = ResourceLoader.LoadEmbeddedString(10946);
                screen.option[9] = ResourceLoader.LoadEmbeddedString(10952);
                screen.option[10] = ResourceLoader.LoadEmbeddedString(10958);
                screen.option[11] = ResourceLoader.LoadEmbeddedString(10964);
                screen.option[12] = ResourceLoader.LoadEmbeddedString(10970);
                screen.option[13] = ResourceLoader.LoadEmbeddedString(10976);
                screen.option[14] = ResourceLoader.LoadEmbeddedString(10982);
                screen.option[15] = ResourceLoader.LoadEmbeddedString(10988);
                screen.option[16] = ResourceLoader.LoadEmbeddedString(10994);
                screen.option[17] = ResourceLoader.LoadEmbeddedString(11000);
                screen.option[18] = ResourceLoader.LoadEmbeddedString(11006);
                screen.option[19] = ResourceLoader.LoadEmbeddedString(11012);
                screen.option[20] = ResourceLoader.LoadEmbeddedString(11018);
                screen.option[21] = ResourceLoader.LoadEmbeddedString(11024);
                screen.option[22] = ResourceLoader.LoadEmbeddedString(11030);
                screen.option[23] = ResourceLoader.LoadEmbeddedString(11036);
                screen.option[24] = ResourceLoader.LoadEmbeddedString(11042);
                screen.option[25] = ResourceLoader.LoadEmbeddedString(11048);
                screen.option[26] = ResourceLoader.LoadEmbeddedString(11054);
                screen.option[27] = ResourceLoader.LoadEmbeddedString(11060);
                screen.option[28] = ResourceLoader.LoadEmbeddedString(11066);
                screen.option[29] = ResourceLoader.LoadEmbeddedString(11072);
            }
            else
            {
                screen.option = outscreen.str2array(optionData);
            }
            Repaint();
            screen.current_platform = outscreen.WINDOWS_PLATFORM;
            // Options 14 to 16 must parse as integers. Otherwise int.Parse throws, and loading
            // stops before mainReady is set.
            outscreen.font = new NativeFont(screen.CreateGraphics(), screenWidth, screenHeight, int.Parse(screen.option[14]), int.Parse(screen.option[15]), int.Parse(screen.option[16]));
            Repaint();
            // All line heights are derived from the font height. A height of 16 gives
            // MenuLineHeight 30, statusBarHeight 24, TopLine1Height 22, TopLine2Height 20 and
            // MenuTopLineHeight 24.
            outscreen.LineHeight = outscreen.font.getHeight();
            outscreen.MenuLineHeight = outscreen.font.getHeight() + 14;
            outscreen.statusBarHeight = outscreen.font.getHeight() + 8;
            ScreenCanvas.TopLine1Height = outscreen.font.getHeight() + 6;
            ScreenCanvas.TopLine2Height = outscreen.font.getHeight() + 4;
            ScreenCanvas.ScroolBarWidth = 2;
            AlertCanvas.MenuTopLineHeight = MenuCanvas.MenuTopLineHeight = outscreen.font.getHeight() + 8;
            // The width of four '0' characters plus one ':' plus one pixel.
            outscreen.FavWidth = outscreen.getCharWidth('0') * 4 + outscreen.getCharWidth(':') + 1;
            Repaint();
            Repaint();
            Repaint();
            Repaint();
            Repaint();
            screen.InitializeLayout();
            int size = outscreen.font.getHeight() - 2;
            int iconY;
            // The icon size is the font height minus 2, rounded up to an even number: 16 gives 14,
            // while 17 gives 15 and then 16. The same value is used for both sizeX and sizeY.
            size = iconY = size % 2 == 0 ? size : size + 1;
            outscreen.iconH = iconY;
            Djaz.Components.Checkbox.check = loadArt(ResourceLoader.LoadEmbeddedString(11078), iconY, size);
            Djaz.Components.Switcher.l_arr_a = loadArt(ResourceLoader.LoadEmbeddedString(11100), iconY, size);
            Djaz.Components.Switcher.l_arr_p = loadArt(ResourceLoader.LoadEmbeddedString(11136), iconY, size);
            Djaz.Components.Switcher.r_arr_a = loadArt(ResourceLoader.LoadEmbeddedString(11174), iconY, size);
            Djaz.Components.Switcher.r_arr_p = loadArt(ResourceLoader.LoadEmbeddedString(11210), iconY, size);
            Repaint();
            ScreenCanvas.r_arr_blue = loadArt(ResourceLoader.LoadEmbeddedString(11248), iconY, size);
            ScreenCanvas.l_arr_blue = loadArt(ResourceLoader.LoadEmbeddedString(11280), iconY, size);
            ScreenCanvas.r_arr_oran = loadArt(ResourceLoader.LoadEmbeddedString(11312), iconY, size);
            ScreenCanvas.l_arr_oran = loadArt(ResourceLoader.LoadEmbeddedString(11344), iconY, size);
            Repaint();
            // The close icon and the menu arrows are four pixels smaller in both directions than
            // the icons above.
            ScreenCanvas.close = loadArt(ResourceLoader.LoadEmbeddedString(11376), size - 4, size - 4);
            Djaz.Components.Menus.arr_a = loadArt(ResourceLoader.LoadEmbeddedString(11398), size - 4, size - 4);
            Djaz.Components.Menus.arr_p = loadArt(ResourceLoader.LoadEmbeddedString(11430), size - 4, size - 4);
            Djaz.Components.ChanelLine.arr_down = loadArt(ResourceLoader.LoadEmbeddedString(11468), iconY, size);
            Djaz.Components.ChanelLine.arr_up = loadArt(ResourceLoader.LoadEmbeddedString(11502), iconY, size);
            // The list icons use the font height minus 4 and the ball uses the font height minus
            // 11, each rounded up to even in the same way.
            size = outscreen.font.getHeight() - 4;
            iconY = size % 2 == 0 ? size : size + 1;
            Repaint();
            outscreen.anons_icon = loadArt(ResourceLoader.LoadEmbeddedString(11532), iconY, iconY);
            outscreen.favorite_icon = loadArt(ResourceLoader.LoadEmbeddedString(11554), iconY, iconY);
            outscreen.reminder_icon = loadArt(ResourceLoader.LoadEmbeddedString(11582), iconY, iconY);
            size = outscreen.font.getHeight() - 11;
            iconY = size % 2 == 0 ? size : size + 1;
            outscreen.ball = loadArt(ResourceLoader.LoadEmbeddedString(11610), iconY, iconY);
            // One of two image names is chosen, depending on whether screen.icon_size equals 48.
            Djaz.Components.PMenus.Ch_Icon_Select = FileStore.getInstance().ReadImg(screen.icon_size == 48 ? ResourceLoader.LoadEmbeddedString(11674) : ResourceLoader.LoadEmbeddedString(11630));
            Repaint();
            string channelData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(11718), 0);
            outscreen.search_memory = outscreen.str2array(channelData);
            channelData = null;
            Repaint();
            // If the first channel file exists, it is used and a different file is deleted;
            // otherwise a third file supplies the list. In either case channelList holds
            // alternating name and id entries.
            channelData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(11758), 0);
            if (channelData != null)
            {
                FileStore.getInstance().delete_File(ResourceLoader.LoadEmbeddedString(11792));
            }
            else
            {
                channelData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(11838), 0);
            }
            this.channelList = outscreen.str2array(channelData);
            Repaint();
            string recordData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(11884), 0);
            string[] channelStates;
            // channelStates holds four entries per channel, read below as date, status, time shift
            // and index.
            if (recordData == null)
            {
                channelStates = createDefaultStates();
            }
            else
            {
                channelStates = outscreen.str2array(recordData);
            }
            Repaint();
            recordData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(11920), 0);
            if (recordData == null)
            {
                screen._Selected = null;
                screen._Selected_ID = null;
            }
            else
            {
                // The file holds pairs of a selected value and an id, which are split into two
                // parallel arrays of half the length; for example, 6 numbers give 3 pairs.
                int[] _selected = screen.strArray2IntArray(outscreen.str2array(recordData));
                int jj = _selected.Length;
                screen._Selected = new int[jj / 2];
                screen._Selected_ID = new int[jj / 2];
                int kk = 0;
                int ii = 0;
                while (kk < jj)
                {
                    screen._Selected[ii] = _selected[kk];
                    screen._Selected_ID[ii] = _selected[kk + 1];
                    kk += 2; ii++;
                }
            }
            Repaint();
            int len = screen._Selected_ID == null ? 0 : screen._Selected_ID.Length;
            if (len > 0)
            {
                // Only ids whose icon loads are stored, so the table can have fewer entries than
                // _Selected_ID. Hashtable.Add throws if the same id is added twice.
                screen._Selected_ICON = new Hashtable(len);
                Cursor.Current = Cursors.WaitCursor;
                for (int i = 0; i < len; i++)
                {
                    int key = screen._Selected_ID[i];
                    Bitmap icon = FileStore.getInstance().loadingImage(key + ResourceLoader.LoadEmbeddedString(11974));
                    if (icon != null)
                    {
                        screen._Selected_ICON.Add(key, icon);
                        icon = null;
                    }
                }
                Cursor.Current = Cursors.Default;
            }
            outscreen.TransWidth = outscreen.realSH - 40;
            len = 0;
            Repaint();
            int i1 = 0;
            int j1 = 0;
            int ifav = 0;
            len = channelList.Length;
            // Each channel uses two channelList entries and four channelStates entries, so i1,
            // ifav and j1 advance by 2, 4 and 1. With 3 channels, channelList has 6 entries and
            // channelStates needs 12.
            int ll = len / 2;
            screen._Current_Channel = -1;
            screen._Size = ll;
            outscreen._Name = new string[ll];
            screen.ChannelId = new int[ll];
            screen._Date = new string[ll];
            screen._Status = new int[ll];
            screen._TimeShift = new int[ll];
            screen._Index = new int[ll];
            while (i1 < len)
            {
                screen._Index[j1] = int.Parse(channelStates[ifav + 3]);
                outscreen._Name[j1] = channelList[i1];
                screen.ChannelId[j1] = int.Parse(channelList[i1 + 1]);
                screen._Date[j1] = channelStates[ifav];
                screen._Status[j1] = int.Parse(channelStates[ifav + 1]);
                screen._TimeShift[j1] = int.Parse(channelStates[ifav + 2]);
                i1 += 2; ifav += 4; j1++;
            }
            Repaint();
            screen.newsID = int.Parse(screen.option[3]);

			screen.menu_line = int.Parse(screen.option[0]);
			screen.total_traff = int.Parse(screen.option[4]);
            screen.date_type = int.Parse(screen.option[11]);
            Repaint();
            // The embedded key table is split and turned into character rows for text input; type
            // 0 takes the second choice wherever generateKeyMap offers two.
            string[] keyOptions = outscreen.str2array(ResourceLoader.LoadEmbeddedString(11986));
            Djaz.Components.TextComponent.CHAR_OPTIONS = generateKeyMap(0, keyOptions);
            keyOptions = null;
            Repaint();
            string favoriteData = FileStore.getInstance().read_File(ResourceLoader.LoadEmbeddedString(12528), 0);
            if (favoriteData != null)
            {
                string[] favoriteItems = outscreen.str2array(favoriteData);
                // Favourites are read as groups of five integers, and integer division drops any
                // incomplete trailing group. When no file is read, _FavoriteCode is left as it
                // was.
                len = favoriteItems.Length / 5;
                screen._FavoriteCode = new int[len][];
                int ii = 0;
                for (int i = 0; i < len; i++)
                {
                    screen._FavoriteCode[i] = new int[5];
                    screen._FavoriteCode[i][0] = int.Parse(favoriteItems[ii]);
                    screen._FavoriteCode[i][1] = int.Parse(favoriteItems[ii + 1]);
                    screen._FavoriteCode[i][2] = int.Parse(favoriteItems[ii + 2]);
                    screen._FavoriteCode[i][3] = int.Parse(favoriteItems[ii + 3]);
                    screen._FavoriteCode[i][4] = int.Parse(favoriteItems[ii + 4]);
                    ii += 5;
                }
            }
            // << Date settings
            outscreen.dateFormat = new DateFormat();
            outscreen.dateFormat.setCorrecting(screen.option[2]);
                        
            // Option 20 is used as an index into screen.reminder_pre_timei, so it must fall within
            // that array's bounds.
            Djaz.Components.PimManadger.getInstance().pre_time = screen.reminder_pre_timei[int.Parse(screen.option[20])];
            screen._ReminderCode = Djaz.Components.PimManadger.getInstance().readCode();
            // Only the local reference is cleared; the shared instance stays in use.
            screen = null;
            Repaint();
			// Set last, so it becomes true only after every step above has finished without an
			// exception.
			Launcher.Program.mainReady = true;
        }

		/// <summary>
		/// The event-handler signature lets it be attached to an event; it closes the form and then
		/// disposes it.
		/// </summary>
		public void Close(object sender, EventArgs e)
		{
			base.Close();
			base.Dispose();
		}

        private System.Drawing.Image loadArt(string name, int sizeX, int sizeY)
        {
            return FileStore.getInstance().loadingScaledImage_(name, sizeX, sizeY);
        }
        private string[] createDefaultStates()
        {
            // channelList holds two entries per channel, so doubling its length gives four state
            // entries per channel. Each channel gets fixed date and time shift texts and its
            // position as the index.
            int size = channelList.Length * 2;
            string[] channelStates = new string[size];
            int i1 = 0; int index = 0;
            while (i1 < size)
            {
                channelStates[i1] = ResourceLoader.LoadEmbeddedString(12572);
                // i1 runs 0, 4, 8, 12 and so on, so the first three channels get one status text
                // and every later channel gets the other.
                channelStates[i1 + 1] = i1 > 9 ? ResourceLoader.LoadEmbeddedString(12602) : ResourceLoader.LoadEmbeddedString(12596);
                channelStates[i1 + 2] = ResourceLoader.LoadEmbeddedString(12608);
                channelStates[i1 + 3] = index.ToString();
                i1 += 4;
                index++;
            }
            return channelStates;
        }

        /// <summary>
        /// Builds 11 character rows from arr_option, which needs at least 17 entries. When
        /// ikbd_type is 2, the alternating rows take indices 1, 6, 8, 10, 12 and 14; for any other
        /// type they take 2, 7, 9, 11, 13 and 15. Indices 0, 3 to 5 and 16 are used in both cases.
        /// </summary>
        public char[][] generateKeyMap(int ikbd_type, string[] arr_option)
        {
            char[][] keyMap = new char[][] {
                arr_option[0].ToCharArray(),
                ikbd_type == 2 ? arr_option[1].ToCharArray() : arr_option[2].ToCharArray(),
                arr_option[3].ToCharArray(),
                arr_option[4].ToCharArray(),
                arr_option[5].ToCharArray(),
                ikbd_type == 2 ? arr_option[6].ToCharArray() : arr_option[7].ToCharArray(),
                ikbd_type == 2 ? arr_option[8].ToCharArray() : arr_option[9].ToCharArray(),
                ikbd_type == 2 ? arr_option[10].ToCharArray() : arr_option[11].ToCharArray(),
                ikbd_type == 2 ? arr_option[12].ToCharArray() : arr_option[13].ToCharArray(),
                ikbd_type == 2 ? arr_option[14].ToCharArray() : arr_option[15].ToCharArray(),
                arr_option[16].ToCharArray()
            };
            return keyMap;
        }
	}
}

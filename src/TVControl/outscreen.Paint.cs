/*
 * Paints the form and keeps the reminder and favorite code lists, where each code is an int array
 * compared on its first three elements and favorites are kept in sorted order. OnPaint draws
 * everything into the ScreenBuffer bitmap and then copies it to the screen in one step. It picks
 * what to draw from CurrentState after the hot-key flag or any alert flag has overridden that
 * state. buildMenuBuffer takes a snapshot of CurrentScreen into menu_buffer_screen, and OnPaint
 * reuses that snapshot as the backdrop behind menus and alerts. paintStatusBar, drawSpinner and
 * the progress bar are drawn last, on top of the state's content.
 */
using System;
using System.Drawing;

using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Drawing;

using App.Menus;

namespace TVControl
{
	public partial class outscreen : System.Windows.Forms.Form
	{
		/// <summary>
		/// When adding a code that is not already a reminder, it asks PimManadger to record it,
		/// using _Name[code[1]] and the decoded text. On success the code is appended to
		/// _ReminderCode. On failure security_reminder is set and a repaint is requested, so
		/// OnPaint shows that alert. Removing deletes the record and rebuilds the array without the
		/// code. Adding an existing reminder or removing a missing one does nothing.
		/// </summary>
		public void add2reming(int[] code, byte[] text, bool add)
		{
			bool isPending = IsReminder(code);
			if (add && !isPending)
			{
				bool ret = Djaz.Components.PimManadger.getInstance().record(_Name[code[1]], ByteArrayToString(text), 150000L, code);
				if (ret)
				{
					Djaz.Components.Vector tv = new Djaz.Components.Vector();
					if (_ReminderCode != null)
					{
						// Arrays have a fixed length, so existing entries go into a Vector and the
						// array is rebuilt one entry longer.
						for (int i = _ReminderCode.Length, j = 0; j < i; ++j)
						{
							tv.addElement(_ReminderCode[j]);
						}

					}
					tv.addElement(code);
					int size = tv.size();
					_ReminderCode = new int[size][];
					tv.copyInto(_ReminderCode);
				}
				else
				{
					security_reminder = true;
					Repaint();
				}
			}
			else if (!add)
			{
				if (isPending)
				{
					string tt = ByteArrayToString(text);
					Djaz.Components.PimManadger.getInstance().delete(tt, code);
					Djaz.Components.Vector tv = new Djaz.Components.Vector();
					if (_ReminderCode != null)
					{

						for (int i = _ReminderCode.Length, j = 0; j < i; ++j)
						{
							int[] vl = _ReminderCode[j];
							// Only the first three elements are compared, and every entry that
							// matches on all three is dropped.
							if (vl[0] != code[0] || vl[1] != code[1] || vl[2] != code[2])
								tv.addElement(vl);
						}
					}
					int size = tv.size();
					// When the last reminder is removed the list becomes null rather than a
					// zero-length array, which matches the null check on the add path.
					if (size > 0)
					{
						_ReminderCode = new int[size][];
						tv.copyInto(_ReminderCode);
					}
					else
						_ReminderCode = null;
				}
			}
		}

		/// <summary>
		/// isPending ends up true when nothing needs to change: adding a code that IsFavorite
		/// already reports, or removing one it does not report. Otherwise a single ordered pass
		/// over _FavoriteCode builds the new list, skipping an equal entry or inserting the code
		/// before the first larger entry.
		/// </summary>
		public void add2favorite(int[] code, bool add)
		{
			bool isPending = true;
			if (add)
				isPending = IsFavorite(code);
			else if (!add)
			{
				isPending = IsFavorite(code);
				isPending = !isPending;
			}
			if (!isPending)
			{
				Djaz.Components.Vector tv = new Djaz.Components.Vector();
				int len = 0;
				if (_FavoriteCode != null)
				{
					len = _FavoriteCode.Length;
					int i = 0;
					long diff1st;
					long diff2nd;
					long diff3rd;
					bool insert_now = true;

					// to insert sorted, we need take into consideration, insert with respect to each key (M1,M2,M3);
					while (i < len)
					{
						if (insert_now)
						{
							// Comparing the differences key by key gives a lexicographic order on
							// (code[0], code[1], code[2]). For example, with list (1,2,0),(1,5,0)
							// and code (1,3,0): at i=0 diff2nd is -1, so (1,2,0) is copied. At i=1
							// diff2nd is 2, so the code goes in before (1,5,0).
							diff1st = _FavoriteCode[i][0] - code[0];
							diff2nd = _FavoriteCode[i][1] - code[1];
							diff3rd = _FavoriteCode[i][2] - code[2];

							if (diff1st == 0 && diff2nd == 0 && diff3rd == 0) // user removed the favorite keys;
							{
								// The equal entry is skipped without being copied. Clearing
								// insert_now stops all further comparisons, so the rest of the
								// entries are copied unchanged.
								i++;
								insert_now = false;
								continue;
							}
							else if (diff1st > 0 || (diff1st == 0 && diff2nd > 0) || (diff1st == 0 && diff2nd == 0 && diff3rd >= 0))
							{
								// user inserted new favorite keys;
								tv.addElement(code);
								insert_now = false;
							}
						}

						tv.addElement(_FavoriteCode[i]);
						i++;
					}
					// The code is larger than every existing entry, so it is appended at the end.
					if (insert_now)
						tv.addElement(code);
				}
				else
					tv.addElement(code);

				// Removing the only favorite leaves the Vector empty, and the list becomes null.
				len = tv.size();
				if (len > 0)
				{
					_FavoriteCode = new int[len][];
					tv.copyInto(_FavoriteCode);
				}
				else
					_FavoriteCode = null;
			}
		}

		/// <summary>
		/// Records CurrentState in MenuBufferState and paints CurrentScreen into
		/// menu_buffer_screen. The bitmap is created once, at full width and without the status bar
		/// height. The Graphics object is recreated on each call and the previous one is disposed
		/// first. Nothing happens while CurrentScreen is null.
		/// </summary>
		private void buildMenuBuffer()
		{
			if (CurrentScreen != null)
			{
				MenuBufferState = CurrentState;
				if (menu_buffer_screen == null)
					menu_buffer_screen = new Bitmap(realSH, realVS - GetStatusBarHeight(), System.Drawing.Imaging.PixelFormat.Format32bppRgb);
				if (sg_menu_buffer_screen != null)
					sg_menu_buffer_screen.Dispose();
				sg_menu_buffer_screen = Graphics.FromImage(menu_buffer_screen);
				CurrentScreen.paint(sg_menu_buffer_screen);
			}
		}

		/// <summary>
		/// Works only while the menu canvas is active. ShadowPosition holds the menu's x, its y,
		/// and its title height minus one.
		/// </summary>
		private void saveShadow()
		{
			if (ActiveCanvas == CanvasMenu)
			{
				ShadowImage = CurrentMenu.shadow;
				ShadowPosition = new int[3];
				ShadowPosition[0] = CurrentMenu.posX;
				ShadowPosition[1] = CurrentMenu.posY;
				ShadowPosition[2] = CurrentMenu.titleHeight - 1;
			}
		}

		#region event handler;

		protected override void OnPaint(PaintEventArgs e)
		{
			// While deactivated nothing is drawn, so the window keeps whatever it showed before.
			if (IsDeactivated)
				return;

			// Each paint of a non-menu state marks the backdrop as due, so the next menu or alert
			// paint first draws the snapshot from buildMenuBuffer.
			if ((CurrentState & MenuMask) == 0)
				IsMenuBackdropDue = true;

			// The hot-key overlay is checked first, so it wins over any alert flag. Either one
			// replaces CurrentState before the switch below.
			if (IsHotKeysShown)
			{
				CurrentState = StateHotKeys;
				if (HotKeyMode > 0)
				{
					SetSoftKeyTexts("", ResourceLoader.LoadEmbeddedString(4496));
				}
			}
			else if (new_news || IsNothingFound || IsFavoritesMissing || IsFontChanged || IsErrorShown || IsDownloadInterrupted || IsFavoritesEmpty || allert_no_prog || security_reminder)
			{
				CurrentState = StateAlert;
				SetSoftKeyTexts("", ResourceLoader.LoadEmbeddedString(4512));
			}

			// ScreenBuffer is created once and never cleared. A state that draws only part of the
			// area therefore leaves the previous frame's pixels visible elsewhere.
			if (ScreenBuffer == null)
				ScreenBuffer = new Bitmap(realSH, realVS, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			using (Graphics g = Graphics.FromImage(ScreenBuffer))
			{
				// In both directions the two slide images stay exactly realSH apart, and
				// SlideOffset moves them together. With realSH 240 and offset 60, a right slide
				// places them at x 60 and 300.
				if (IsSlideShown)
				{
					if (SlideDirection == SlideRight)
					{
						SlideFromX = SlideOffset;
						SlideToX = realSH + SlideOffset;
					}
					else
					{
						SlideFromX = SlideOffset * (-1);
						SlideToX = -realSH - SlideOffset;
					}
					g.DrawImage(SlideFromImage, SlideFromX, 0);
					g.DrawImage(SlideToImage, SlideToX, 0);
				}
				else
				{
					if ((CurrentState & MenuMask) > 0 || CurrentState == StateDescription || CurrentState == StateAlert || CurrentState == StateHotKeys || new_news || IsNothingFound || IsFavoritesMissing || IsFontChanged || IsErrorShown || IsDownloadInterrupted || IsFavoritesEmpty || allert_no_prog || security_reminder)
					{
						// The backdrop is drawn only on the first menu or alert paint after a
						// non-menu paint. Later repaints draw on top of what is already in the
						// buffer.
						if (IsMenuBackdropDue && menu_buffer_screen != null)
						{
							IsMenuBackdropDue = false;
							g.DrawImage(menu_buffer_screen, 0, 0);
						}

						main_menu_flag = false;
						context_menu_flag = false;
					}
					HasPendingUpdate = false;

					switch (CurrentState)
					{
						case StateNone:
							ProgressBar.getInstance(null).DrProgressBar(g, 0, null, 0);
							break;

						// A HotKeyMode of 1 selects hot_pound_key and any other value selects
						// hot_star_key. AlertView is rebuilt on every paint.
						case StateHotKeys:
							string[] hotKeys;
							if (HotKeyMode == 1)
								hotKeys = str2array(hot_pound_key);
							else
								hotKeys = str2array(hot_star_key);
							ShowAlertMenu(ResourceLoader.LoadEmbeddedString(4520), hotKeys, Djaz.Components.Component.LLEFT, true);
							AlertView.paint(g);
							break;

						// Only one alert is drawn per paint: the first true flag in this order.
						// The no-program text cuts the last two characters from RejectedText, so
						// that string must be at least two characters long. If no flag is set,
						// only the backdrop remains.
						case StateAlert:
							if (new_news)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(4538), ResourceLoader.LoadEmbeddedString(4558));
							else if (IsNothingFound)
								PaintAlertText(g, ResourceLoader.LoadEmbeddedString(4608));
							else if (IsFavoritesMissing)
								PaintAlertText(g, ResourceLoader.LoadEmbeddedString(4646));
							else if (IsFontChanged)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(4686), ResourceLoader.LoadEmbeddedString(4706));
							else if (IsErrorShown)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(4750), ErrorMessage);
							else if (IsDownloadInterrupted)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(4766), ResourceLoader.LoadEmbeddedString(4786));
							else if (allert_no_prog)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(4834), RejectedText.Substring(0, RejectedText.Length - 2) + ResourceLoader.LoadEmbeddedString(4854));
							else if (IsFavoritesEmpty)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(4860), ResourceLoader.LoadEmbeddedString(4890));
							else if (security_reminder)
								PaintAlertDialog(g, ResourceLoader.LoadEmbeddedString(5140), ResourceLoader.LoadEmbeddedString(5160));
							break;

						case StateChannelDay:
							CurrentScreen.paint(g);
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5346), ResourceLoader.LoadEmbeddedString(5358));
							break;

						case StateDescription:
							SetSoftKeyTexts("", ResourceLoader.LoadEmbeddedString(5374));
							paintStatusBar(g);
							AlertView.paint(g);
							break;

						// The character overlay lasts for exactly one paint because
						// CharScreenPending is reset straight after. The soft-key labels depend on
						// the focused component's type and state.
						case StateSearchEntry:
							CurrentScreen.paint(g);
							if (CharScreenPending)
								charScreen(g);
							CharScreenPending = false;
							if (CurrentScreen.getTypeComponent() == Djaz.Components.Component.TEXT_FIELD)
							{
								if (CurrentScreen.isPaintText())
									SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5388), ResourceLoader.LoadEmbeddedString(5400));
								else
									SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5418), "");
							}
							else if (CurrentScreen.isState())
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5430), ResourceLoader.LoadEmbeddedString(5442));
							else
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5462), ResourceLoader.LoadEmbeddedString(5474));
							break;

						case MenuChannels:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case StateSearchResults:
							// Painting the results clears SearchFieldText, so the next search
							// entry starts without the old text.
							SearchFieldText = null;
							CurrentScreen.paint(g);
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5494), ResourceLoader.LoadEmbeddedString(5506));
							break;

						case StateNowOnAir:
							CurrentScreen.paint(g);
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5522), ResourceLoader.LoadEmbeddedString(5534));
							break;

						case MenuMain:
							// main_menu_opened is set here, while main_menu_flag was reset above
							// for every menu state.
							main_menu_opened = true;
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case StateAbout:
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5550), ResourceLoader.LoadEmbeddedString(5562));
							CurrentScreen.paint(g);
							break;

						case StateChannelList:
							CurrentScreen.paint(g);
							if (IsReordered)
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5578), ResourceLoader.LoadEmbeddedString(5594));
							else if (CurrentScreen.isState())
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5610), ResourceLoader.LoadEmbeddedString(5622));
							else
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5642), ResourceLoader.LoadEmbeddedString(5654));
							break;

						case StateSelectedChannels:
							CurrentScreen.paint(g);
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5674), ResourceLoader.LoadEmbeddedString(5690));
							break;

						// This follows the search-entry pattern: a one-shot character overlay,
						// then labels chosen by whether a text field is focused.
						case StateChannelEdit:
							CurrentScreen.paint(g);
							if (CharScreenPending)
								charScreen(g);
							CharScreenPending = false;
							if (CurrentScreen.getTypeComponent() == Djaz.Components.Component.TEXT_FIELD)
							{
								if (CurrentScreen.isPaintText())
									SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5706), ResourceLoader.LoadEmbeddedString(5722));
								else
									SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5740), "");
							}
							else
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5756), "");
							break;

						case StateSettings:
							CurrentScreen.paint(g);
							if ((CurrentScreen.getTypeComponent() == Djaz.Components.Component.CHECKBOX))
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5772), ResourceLoader.LoadEmbeddedString(5784));
							else
								SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5802), "");
							break;

						case StateChannelLoad:
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5814), ResourceLoader.LoadEmbeddedString(5826));
							CurrentScreen.paint(g);
							break;

						case StateFavorites:
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5842), ResourceLoader.LoadEmbeddedString(5854));
							CurrentScreen.paint(g);
							break;

						case StateTraffic:
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5870), ResourceLoader.LoadEmbeddedString(5882));
							CurrentScreen.paint(g);
							break;

						case StateNews:
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5898), ResourceLoader.LoadEmbeddedString(5910));
							CurrentScreen.paint(g);
							break;

						case StateHelp:
							SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(5926), ResourceLoader.LoadEmbeddedString(5938));
							CurrentScreen.paint(g);
							break;

						case StateDownload:
							// The clip keeps the progress view out of the status bar strip, and
							// the clip is reset afterwards so later drawing is unrestricted.
							using (Region clip = new Region(new Rectangle(0, 0, realSH, realVS - statusBarHeight)))
								g.Clip = clip;
							ProgressView.DrProgressBar(g, 0, ConnectingText, 0);
							g.ResetClip();
							SetSoftKeyTexts("", ResourceLoader.LoadEmbeddedString(5954));
							break;

						// Unlike the other menu cases, these four do not call paintStatusBar. The
						// call after the switch skips menu states, so the status bar stays as the
						// buffer already holds it.
						case MenuView:
							SetDefaultSoftKeys();
							CurrentMenu.paint(g);
							break;

						case MenuLoad:
							SetDefaultSoftKeys();
							CurrentMenu.paint(g);
							break;

						case MenuSettings:
							SetDefaultSoftKeys();
							CurrentMenu.paint(g);
							break;

						case MenuHelp:
							SetDefaultSoftKeys();
							CurrentMenu.paint(g);
							break;

						case MenuChannelList:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case MenuService:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case MenuSettingsSave:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case MenuSearch:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case MenuSearchHistory:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						case MenuProgram:
							SetDefaultSoftKeys();
							paintStatusBar(g);
							CurrentMenu.paint(g);
							break;

						// This state draws nothing and leaves the buffer unchanged.
						case StateBit13:
							break;
					}

					CopyGraphics = g;
					// The status bar is drawn after the content for every non-menu state except
					// the download state, which clipped it out. The spinner and the loading
					// progress bar are then drawn above everything else.
					if ((CurrentState & MenuMask) == 0 && CurrentState != StateDownload)
						paintStatusBar(g);

					if (IsSpinning)
						drawSpinner(g);

					if (IsLoadingPrograms)
						PaintProgressBar(g);
				}
			}

			Cursor.Current = Cursors.Default;
			e.Graphics.DrawImage(ScreenBuffer, 0, 0);
			// A pending no-program alert is held back until the state is NowOnAir or ChannelDay.
			// It then becomes the visible flag, the current screen is snapshotted as its backdrop,
			// and the extra repaint draws it through the alert path.
			if (allert_no_prog_buff)
			{
				if (CurrentState == StateNowOnAir || CurrentState == StateChannelDay)
				{
					allert_no_prog_buff = false;
					allert_no_prog = true;
					buildMenuBuffer();
					Repaint();
				}
			}
		}

		/// <summary>
		/// Left empty so the background is never erased. OnPaint covers the whole window from
		/// ScreenBuffer anyway.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		#endregion

		/// <summary>
		/// Places spinner points on a circle whose radius is the font height minus 5. The angle
		/// starts at 2π and steps down by π/4 while it stays positive. Casting truncates toward
		/// zero. For example, with radius 10, entry 0 is (0,10) and entry 1 is (-7,7).
		/// </summary>
		private void computeSpinOffsets()
		{
			double PI = Math.PI;
			double z = font.getHeight() - 5;
			SpinOffsetX = new int[8];
			SpinOffsetY = new int[8];
			int m = 0;
			double i = 2 * PI;
			while (i > 0)
			{
				SpinOffsetX[m] = (int)(z * Math.Sin(i));
				SpinOffsetY[m] = (int)(z * Math.Cos(i));
				m++;
				i -= PI / 4;
			}
		}

		/// <summary>
		/// The spinner is armed only while MoveStartY is positive, and the given time is stored as
		/// SpinDelay.
		/// </summary>
		private void startSpin(long _time)
		{
			if (MoveStartY > 0)
			{
				SpinDelay = _time;
				IsSpinPending = true;
			}
		}

		private void stopSpin()
		{
			IsSpinPending = false;
			IsSpinFrameDue = false;
			IsSpinning = false;
		}

		private void drawSpinner(Graphics g)
		{
			// Draws the first SpinFrame points, and only when a frame is due and SpinFrame is
			// below 9. For example, SpinFrame 3 draws points 0, 1 and 2. If MoveStartY drops below
			// 1, stopSpin clears the due flag, which ends the loop.
			for (int i = 0; IsSpinFrameDue && (i < SpinFrame && SpinFrame < 9); i++)
			{
				if (MoveStartY < 1)
					stopSpin();
				else
					GraphicsExtension.DrawImageTransparent(g, ball, PointerX + SpinOffsetX[i], MoveStartY + SpinOffsetY[i]);
			}
			// Clearing the flag means later paints draw no balls until a new frame is marked due.
			IsSpinFrameDue = false;
		}

		protected void paintStatusBar(Graphics g)
		{
			g.DrawImage(BarRightImage, 0, realVS - statusBarHeight);
			// Centres the text vertically in the bar. For example, with realVS 320, a bar of 26
			// and a font of 14, y = 294 + 13 - 7 = 300.
			int y = realVS - statusBarHeight + (statusBarHeight / 2 - font.getHeight() / 2);
			int left_width = getStringWidth(LeftKeyText);
			int right_width = getStringWidth(RightKeyText);
			int space_width = font.CharWidth(' ');

			int selected_m_flag = 0;
			int selected_s_flag = 0;

			// PressedSoftKey 1, 2 and 3 highlight the left, right and centre keys. A pressed left
			// or right label is also shifted one pixel down and toward the centre.
			if (PressedSoftKey == 1)
			{
				selected_m_flag = 1;
				GraphicsExtension.DrawImageTransparent(g, menu_select, -ScreenWidth / 16, realVS - statusBarHeight);
			}
			else if (PressedSoftKey == 2)
			{
				selected_s_flag = 1;
				GraphicsExtension.DrawImageTransparent(g, menu_select, ScreenWidth - (menu_select_width - ScreenWidth / 16), realVS - statusBarHeight);
			}
			else if (PressedSoftKey == 3)
			{
				GraphicsExtension.DrawImageTransparent(g, menu_select, ScreenWidth / 2 - menu_select_width / 2, realVS - statusBarHeight);
			}
			SolidBrush br = new SolidBrush(Color.FromArgb(Djaz.Components.Style.CLOCK_COLOR));
			System.Drawing.Font ft = font.getFont();
			g.DrawString(LeftKeyText, ft, br, space_width + selected_m_flag, y + selected_m_flag);
			g.DrawString(RightKeyText, ft, br, realSH - right_width - space_width - selected_s_flag, y + selected_s_flag);
			string clock = getTime();
			int clockWidth = getStringWidth(clock);
			// The clock appears only outside hot-key mode, and only when it fits between the two
			// labels without overlapping them.
			if (HotKeyMode == 0 && space_width + left_width < ScreenWidth / 2 - clockWidth / 2 && ScreenWidth / 2 + clockWidth / 2 < realSH - right_width - space_width)
			{
				// The string chosen by IsColonHidden is drawn centred on top of the clock text.
				string t = IsColonHidden ? ResourceLoader.LoadEmbeddedString(5972) : ResourceLoader.LoadEmbeddedString(5966);

				g.DrawString(clock, ft, br, ScreenWidth / 2 - clockWidth / 2, y);
				g.DrawString(t, ft, br, ScreenWidth / 2 - getStringWidth(t) / 2, y);
			}
			else if (HotKeyMode > 0)
			{
				string c = (HotKeyMode == 1) ? ResourceLoader.LoadEmbeddedString(5984) : ResourceLoader.LoadEmbeddedString(5978);
				br.Dispose();
				br = new SolidBrush(Color.White);

				// In hot-key mode the text is white. Its position is computed from c and a
				// separate resource string, not from HotKeyText.
				g.DrawString(c + ResourceLoader.LoadEmbeddedString(5990) + HotKeyText, ft, br, ScreenWidth / 2 - getStringWidth(c + ResourceLoader.LoadEmbeddedString(5996)) / 2, y);
			}
			br.Dispose();
		}

		private void BuildLoadScreen()
		{
			// Builds the channel loading screen and installs it as CurrentScreen through
			// PendingScreen, which is then cleared.
			ActiveCanvas = CanvasScreen;
			LoadScreenBack = new Bitmap(ScreenWidth, ScreenHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			Graphics g = Graphics.FromImage(LoadScreenBack);

			// sets gradient colors;
			int[] background1 = {0xb4b4b4 , 0xdddddd};
			int[] background2 = {0xffff00 , 0xffff99};
			int[] background3 = {0xffff , 0x99ffff};
			int[] background4 = {0xff00 , 0x77ff77};
			int[] background5 = {0xff00ff , 0xff99ff};
			int[] background6 = {0xff0000 , 0xff7777};
			int[] background7 = {0xff , 0x7777ff};
			int[] background8 = {0 , 0x444444};

			// Each strip is ScreenWidth / 8 wide and filled from the second colour of its pair to
			// the first. For example, a width of 244 gives strips of 30 and leaves 4 pixels on the
			// right unpainted by them.
			int[][] backgroundClr = {background1 , background2 , background3 , background4 , background5 , background6 , background7 , background8};

			int max = backgroundClr.Length;
			int count = ScreenWidth / max;

			for (int i = 0; i < max; ++i)
				drawGradient(g, i * count, 0, i * count + count, ScreenHeight , backgroundClr[i][1] , backgroundClr[i][0] , 1);
			g.Dispose();

			string ti = "";
			string su = "";

			// The value 100000 is checked before _Status is indexed. Statuses 3 and 1 apply only
			// when no program is requested, while status 4 applies either way. If nothing matches,
			// the title and subtitle stay empty.
			if (_Current_Channel == 100000)
			{
				ti = ResourceLoader.LoadEmbeddedString(6004);
				su = ResourceLoader.LoadEmbeddedString(6026);
			}
			else if (!IsProgramRequested && _Status[_Current_Channel] == 3)
			{
				ti = _Name[_Current_Channel];
				su = ResourceLoader.LoadEmbeddedString(6054);
			}
			else if (!IsProgramRequested && _Status[_Current_Channel] == 1)
			{
				ti = _Name[_Current_Channel];
				su = ResourceLoader.LoadEmbeddedString(6096);
			}
			else if (_Status[_Current_Channel] == 4)
			{
				ti = ResourceLoader.LoadEmbeddedString(6126);
				su = _Name[_Current_Channel];
			}
			else if (IsProgramRequested)
			{
				ti = ResourceLoader.LoadEmbeddedString(6166);
				su = ResourceLoader.LoadEmbeddedString(6186);
			}
			PendingScreen = new ScreenCanvas(su, ti, false);
			PendingScreen.back = LoadScreenBack;
			// The separator's height is half the space between the title and the status bar, minus
			// one large component height. This pushes the buttons down toward the middle.
			PendingScreen.add(new Djaz.Components.Separator((realVS - PendingScreen.titleHeight - statusBarHeight) / 2 - Djaz.Components.Component.getLargeHeight()));

			string[] keys = new string[2];
			keys[0] = ResourceLoader.LoadEmbeddedString(6228);
			keys[1] = ResourceLoader.LoadEmbeddedString(6262);

			// Both buttons share one width, the wider label plus 10, so they line up in the
			// centre.
			int bMax = getMaxWidth(keys) + 10;
			LoadChannelButton = new Djaz.Components.Buttons(keys[0], Djaz.Components.Component.CENTER, bMax);
			LoadAllButton = new Djaz.Components.Buttons(keys[1], Djaz.Components.Component.CENTER, bMax);
			PendingScreen.add(LoadChannelButton);
			PendingScreen.add(LoadAllButton);
			PendingScreen.reconfigure();
			CurrentScreen = PendingScreen;
			PendingScreen = null;
		}

	}
}

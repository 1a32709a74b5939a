/**
 *  TvControl
 */

using System;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using Djaz.Components;
using App.Menus;

namespace TVControl
{
	/// <summary>
	/// контроллер интерфейса программного обеспечения с телевизором
	/// </summary>
	public partial class outscreen : Form
	{
		/// <summary>
		/// Метод строит экран программы передач текущего канала на выбранный день
		/// </summary>
		private void BuildChannelScreen (System.Drawing.Graphics e)
		{
			// Switches input routing to the screen canvas and then builds the day's schedule for
			// the current channel into PendingScreen. CurrentScreen is replaced only after the new
			// screen is fully built and optionally painted.
			ActiveCanvas = CanvasScreen;
			// A date jump is consumed once: the flag is cleared, and SelectionIndex moves to the
			// first day in _CH_Date equal to GoToDate. If no day matches, SelectionIndex keeps its
			// old value.
			if (IsGoToDate) {
				IsGoToDate = false;
				int dayscount = _CH_Date.Length;
				for (int i = 0; i < dayscount; i ++){
					if(GoToDate == _CH_Date[i]) {
						SelectionIndex = i;
						break;
					}
				}
			}
			
			// The stored day value is offset by 13560 and multiplied by 86,400,000, the number of
			// milliseconds in a day, so the formatter gets a millisecond value for the header
			// date.
			dateFormat.setDateToFormated((_CH_Date[SelectionIndex] + 13560) * 86400000L);
			string curr_date_text = dateFormat.GetFormatedDate(date_type);
			string curr_channel = _Name[_Current_Channel];
			PendingScreen = new ScreenCanvas (curr_date_text, curr_channel, SelectionIndex, PageIndex, true);
			// The channel icon is loaded scaled to iconH + 2 pixels square. The file name is the
			// channel id plus an embedded suffix string.
			System.Drawing.Image img = FileStore.getInstance ().loadingScaledImage (ChannelId [_Current_Channel] + ResourceLoader.LoadEmbeddedString (7612), iconH + 2, iconH + 2);
			PendingScreen.setIcon (img);
			img = null;
			int programscount = _CH_Program [SelectionIndex].Length;
			
			for (int i = 0; i < programscount; i ++) {
				
				byte[] programBytes = _CH_Program [SelectionIndex] [i];
				// The start time in minutes is read from the program's raw bytes. It is used for
				// the time jump, for the entry code and as the previous program's end time.
				int startTime = ParseTimeToMinutes (programBytes);
				// A pending time jump is consumed when an exact start-time match is found: that
				// row index becomes SavedFocus. RestoreFocus applies it only when IsRestoringFocus
				// is set.
				if(GoToTime == startTime) {
					GoToTime = 0;
					SavedFocus = i;
				}
				// The last program has no successor, so its end defaults to its start plus 15. For
				// example, a start of 1380 gives 1395. Every other row takes the next program's
				// parsed start.
				int nextStart = startTime + 15;
				byte[] nextBytes;
				if (i + 1 < programscount) {
					nextBytes = _CH_Program [SelectionIndex] [i + 1];
					nextStart = ParseTimeToMinutes (nextBytes);
				}
				
				// Each row is passed as two byte slices. When the text has a '^', SplitByCaret
				// supplies both. Otherwise only slot 0 is filled and slot 1 stays null.
				byte[][] entryParts = new byte[2][];
				if (CountByteChar (programBytes, '^') > 0) {
					entryParts = SplitByCaret (programBytes);
				} else {
					entryParts [0] = programBytes;
				}
				
				// The entry code layout is [selected day, channel index, start minute, first
				// available day, next start minute]. IsFavorite and IsReminder look up by this
				// code, and the program list and favorites screens read index 1 as the channel.
				int[] entryCode = new int[]{_CH_Date [SelectionIndex],
					_Current_Channel,
					startTime,
					_CH_Date [0],
					nextStart};
				bool isFavorite, hasReminder;
				isFavorite = IsFavorite (entryCode);
				hasReminder = IsReminder (entryCode);
				
				// Row backgrounds alternate by row index: even rows use colour 0 and odd rows use
				// colour 1.
				PendingScreen.add (new ChannelEntry (entryParts, i % 2 == 0 ? Djaz.Components.Style.BACKGROUND_COLOR_0 : Djaz.Components.Style.BACKGROUND_COLOR_1,
				                           true, isFavorite, hasReminder, entryCode));
				
				
			}
			
			// The screen is laid out once after all rows are added. Focus and offset are restored
			// afterwards, so that they refer to the final row positions.
			PendingScreen.reconfigure ();
			
			RestoreFocus ();
			
			//paint the right thing
			if (null != e) {
				PendingScreen.paint (e);
			}
			
			CurrentScreen = PendingScreen;
			
			PendingScreen = null;

		}
		
		/// <summary>
		/// Метод строит экран информационных сообщений о передачах
		/// </summary>
		private void BuildProgramListScreen()
		{
			// Builds one list for two states. Search results show a status string plus the time,
			// with the search text as the description. Now-on-air shows a fixed status string with
			// the time as the description.
			ActiveCanvas = CanvasScreen;
			string s_status = "";
			string s_description = "";
			// Spaces in the time string are turned into colons before it is shown.
			string timestr = getTime().Replace(' ', ':');
			if(CurrentState == StateSearchResults)
			{
				s_status = ResourceLoader.LoadEmbeddedString(7624) + timestr;
				s_description = SearchText;
			}
			else
			{
				s_status = ResourceLoader.LoadEmbeddedString(7640);
				s_description = timestr;
			}
			PendingScreen = new ScreenCanvas(s_status, s_description, SelectionIndex, 0, true);
			
			// A null ProgramTexts gives zero rows, so the screen shows only its header.
			int needDataSize = (ProgramTexts == null) ? 0 : ProgramTexts.Length;
			
			int entryIndex = 0;
			string headline = "";
			byte[] entryBytes;
			for(;entryIndex<needDataSize;entryIndex++)
			{
				entryBytes = ProgramTexts[entryIndex];
				// A null entry ends the list early, so any later entries are ignored even if the
				// array is longer.
				if(null == entryBytes)
				{
					break;
				}
				byte firstByte = entryBytes[0];
				// Entries starting with '|' are channel headlines. The marker is stripped, and
				// ProgramCodes[entryIndex][1] gives the channel index used for the headline and
				// its icon.
				if (firstByte == '|') {
					headline = ByteArrayToString(entryBytes).Substring(1);
					
					int checkIndex = ProgramCodes[entryIndex][1];
					System.Drawing.Image img = FileStore.getInstance ().loadingScaledImage (ChannelId [checkIndex] + ResourceLoader.LoadEmbeddedString (7668), iconH + 2, iconH + 2);
					PendingScreen.add( new Djaz.Components.Headline(headline,
					                                         checkIndex,
					                                         img) );
					img = null;
				}
				else {
					
					byte[][] entryParts = new byte[2][];
					if (CountByteChar (entryBytes, '^') > 0) {
						entryParts = SplitByCaret (entryBytes);
					} else {
						entryParts [0] = entryBytes;
					}
					
					
					// Program rows use the prebuilt code for the same index, so ProgramCodes must
					// stay aligned with ProgramTexts.
					int[] entryCode = ProgramCodes[entryIndex];
					
					bool isFavorite, hasReminder;
					isFavorite = IsFavorite (entryCode);
					hasReminder = IsReminder (entryCode);
					
					// The colour parity counts headlines too, because it uses entryIndex rather
					// than a separate row counter.
					PendingScreen.add( new ChannelEntry (entryParts, 
					                               entryIndex % 2 == 0 ? Djaz.Components.Style.BACKGROUND_COLOR_0 : Djaz.Components.Style.BACKGROUND_COLOR_1,
					                               true, isFavorite, hasReminder, entryCode) );
					
				}
			}
			
			PendingScreen.reconfigure ();
			
			RestoreFocus ();
			
			CurrentScreen = PendingScreen;
			
			PendingScreen = null;

		}
		
		/// <summary>
		/// Метод показывает экран избранных телепередач
		/// </summary>
		private void ShowFavorites ()
		{
			// Builds without painting. The new screen becomes current and is drawn on the next
			// repaint.
			BuildFavoritesScreen (null);
		}
		
		/// <summary>
		/// Метод строит экран избранных телепередач на выбранный день
		/// </summary>
		private void BuildFavoritesScreen (System.Drawing.Graphics opt)
		{
			// Polls once per millisecond until the favorites date array has been filled, blocking
			// the calling thread until then.
			while (_Favorite_CH_Date == null) {
				Thread.Sleep (1);
			}
			ActiveCanvas = CanvasScreen;
			
			// An out-of-range day index, for example one left over from a screen with more days,
			// falls back to the first favorites day.
			if (SelectionIndex >= _Favorite_CH_Date.Length) {
				SelectionIndex = 0;
			}
			dateFormat.setDateToFormated((_Favorite_CH_Date[SelectionIndex] + 13560) * 86400000L);
			
			string s_status = ResourceLoader.LoadEmbeddedString(7680);
			string s_description = dateFormat.GetFormatedDate(date_type);
			PendingScreen = new ScreenCanvas (s_status, s_description, SelectionIndex, PageIndex, true);
			int count = _Favorite_CH_Program [SelectionIndex].Length;
			string headline = "";
			for (int i = 0; i < count; i++) {
				
				byte[] entryBytes = _Favorite_CH_Program[SelectionIndex][i];
				// _Favorite_CH_Code runs in parallel with _Favorite_CH_Program. Index 1 of each
				// code is the channel index, used here for the headline icon.
				int[] ids = _Favorite_CH_Code[SelectionIndex][i];
				
				// As in the program list, a leading '|' marks a channel headline, while other
				// entries become program rows keyed by their own code.
				if (entryBytes[0] == '|') {
					headline = ByteArrayToString (entryBytes).Substring (1);
					System.Drawing.Image img = FileStore.getInstance ().loadingScaledImage (ChannelId [ids[1]] + ResourceLoader.LoadEmbeddedString (7702), iconH + 2, iconH + 2);
					PendingScreen.add (new Djaz.Components.Headline (headline, img));
				} else {
					byte[][] entryParts = new byte[2][];
					if (CountByteChar (entryBytes, '^') > 0) {
						entryParts = SplitByCaret (entryBytes);
					} else {
						entryParts [0] = entryBytes;
					}
					
					bool isFavorite, hasReminder;
					isFavorite = IsFavorite (ids);
					hasReminder = IsReminder (ids);
					
					PendingScreen.add( new ChannelEntry (entryParts, i % 2 == 0 ? Djaz.Components.Style.BACKGROUND_COLOR_0 : Djaz.Components.Style.BACKGROUND_COLOR_1,
					                               true, isFavorite, hasReminder, ids) );
				}
				
			}
			PendingScreen.reconfigure ();
			RestoreFocus ();
			if(opt != null) {
				PendingScreen.paint(opt);
			}
			
			CurrentScreen = PendingScreen;
			PendingScreen = null;
		}
		
		/// <summary>
		/// Метод возвращает набор строк для выведения информации о ПО  в состоянии выбора справки
		/// </summary>
		private string[] GetSystemInfo ()
		{
			// Builds the About text. The first line holds the running assembly's version. The null
			// entries separate groups of lines.
			string[] lines =  new string[
				]{/*0*/ResourceLoader.LoadEmbeddedString(7714) + Assembly.GetExecutingAssembly().GetName().Version.ToString(),
				/*1*/null,
				/*2*/ResourceLoader.LoadEmbeddedString(7734),
				/*3*/ResourceLoader.LoadEmbeddedString(7752),
				/*4*/ResourceLoader.LoadEmbeddedString(7772),
				/*5*/null,
				/*6*/ResourceLoader.LoadEmbeddedString(7836),
				/*7*/null,
				/*8*/ResourceLoader.LoadEmbeddedString(7892),
				/*9*/null,
				/*10*/ResourceLoader.LoadEmbeddedString(7940),
				/*11*/ResourceLoader.LoadEmbeddedString(7992),
				/*12*/ResourceLoader.LoadEmbeddedString(8024),
				/*13*/null,
				/*14*/ResourceLoader.LoadEmbeddedString(8064) + (System.GC.GetTotalMemory(false) / 1024).ToString() + ResourceLoader.LoadEmbeddedString(8102),
				/*15*/null,
				/*16*/ResourceLoader.LoadEmbeddedString(8118) + MenuTitles[current_platform],
				};
			return lines;
		}
		
		/// <summary>
		/// Метод возвращает набор строк со статистикой трафика и числом файлов в кэше
		/// </summary>
		private string[] GetTrafficStats()
		{
			// Fills the value slots of the label array. Slot 1 gets the session traffic, slot 3
			// the session plus stored total, and slot 5 the number of cached files. Each even slot
			// is a label and is paired with the following value.
			string[] trafficLabels = TrafficLabels;
			int i = 1;
			
			string traffText;
			// Values up to 1024 are shown as is with one unit suffix. Larger values are divided by
			// 1024 and truncated, for example 3000 becomes 2, and get the other suffix.
			if (traff <= 1024)
			{
				traffText = traff + ResourceLoader.LoadEmbeddedString(8140);
			}
			else
			{
				int traffVal = traff / 1024;
				traffText = traffVal + ResourceLoader.LoadEmbeddedString(8154);
			}
			trafficLabels[i] = traffText;
			
			string[] totalLabels = TrafficLabels;
			int j = 3;
			
			string totaltraffText;
			// The total includes the current session's traffic, so the total is never below the
			// session figure while both are non-negative.
			if ((total_traff + traff) <= 1024)
			{
				int totaltraffVal = total_traff + traff;
				totaltraffText = totaltraffVal + ResourceLoader.LoadEmbeddedString(8170);
			}
			else
			{
				int totaltraffVal = (total_traff + traff) / 1024;
				totaltraffText = totaltraffVal + ResourceLoader.LoadEmbeddedString(8184);
			}
			totalLabels[j] = totaltraffText;
			
			
			
			string[] cacheLabels = TrafficLabels;
			int k = 5;
			int allfilescnt = FileStore.getInstance().GetNumAllFiles();
			string allfiles = allfilescnt.ToString();
			cacheLabels[k] = allfiles;
			
			
			// Each output line joins a label, a separator string and its value. The null entry
			// leaves a gap before the cache line.
			string[] lines = new string[] { 
				/*0*/ trafficLabels[0] + ResourceLoader.LoadEmbeddedString(8200) + trafficLabels[1],
				/*1*/ trafficLabels[2] + ResourceLoader.LoadEmbeddedString(8208) + trafficLabels[3],
				/*2*/null,
				/*3*/trafficLabels[4] + ResourceLoader.LoadEmbeddedString(8216) + trafficLabels[5]
			};
			return lines;
		}
		/// <summary>
		/// Метод возвращает набор элементов для выведения в меню справки
		/// </summary>
		private string[] GetProgramMenuItems ()
		{
			// The focused component must be a ChannelEntry, otherwise the cast throws. Callers use
			// this only on program list screens.
			ChannelEntry focused = (ChannelEntry)CurrentScreen.getFocusedComponents();
			bool hasIcon = focused.HasDescription();
			bool optionEnabled = int.Parse (option [12]) > 0;
			string menuText = ResourceLoader.LoadEmbeddedString(8224);
			// Chooses one of four menu texts from two flags: whether the entry has a description,
			// and whether option 12 parses to a positive number. The initial text is kept only
			// when both are true.
			if (!hasIcon && !optionEnabled) {
				menuText = ResourceLoader.LoadEmbeddedString(8334);
			}
			else if (hasIcon && !optionEnabled) {
				menuText = ResourceLoader.LoadEmbeddedString(8380);
			}
			else if (!hasIcon && optionEnabled) {
				menuText = ResourceLoader.LoadEmbeddedString(8438);
			}
			return (str2array(menuText));
		}
		
		/// <summary>
		/// Метод обработки событий перехода экрана из одного состояния в другое
		/// </summary>
		private void ChangeState (int new_state)
		{
			// Each state has its own builder. The search-results and now-on-air states share one
			// builder, and StateNone builds nothing.
			switch (new_state) {
				case StateChannelLoad:
					BuildLoadScreen();
					break;
				case StateChannelDay:
					ResetScreen();
					break;
				case StateSearchEntry:
					BuildTextEntryScreen ();
					break;
				case StateHelp:
					BuildHelpScreen ();
					break;
				case StateSearchResults:
					BuildProgramListScreen ();
					break;
				case StateNowOnAir:
					BuildProgramListScreen ();
					break;
				case StateAbout:
					BuildLabelScreen (ResourceLoader.LoadEmbeddedString(8536), GetSystemInfo ());
					break;
				case StateChannelList:
					BuildChannelListScreen ();
					break;
				case StateFavorites:
					ShowFavorites ();
					break;
				case StateTraffic:
					BuildLabelScreen (ResourceLoader.LoadEmbeddedString(8562), GetTrafficStats ());
					break;
				case StateSettings:
					BuildSettingsScreen();
					break;
				case StateChannelEdit:
					BuildChannelEditScreen ();
					break;
				case StateNews:
					BuildNewsScreen ();
					break;
				case StateSelectedChannels:
					BuildSelectedScreen ();
					break;
				case StateNone:
					break;
			}
			
			// The new state is recorded only after the builder returns, so builders that read
			// CurrentState see the previous value. A full collection then reclaims the replaced
			// screen.
			CurrentState = new_state;
			System.GC.Collect();
		}
		
		/// <summary>
		/// Метод восстановления фокуса и смещения списка на формируемом экране
		/// </summary>
		private void RestoreFocus()
		{
			// The flag is one-shot: the saved focus and scroll offset are applied to the screen
			// being built and then cleared, so later rebuilds keep their default position.
			if (IsRestoringFocus) {
				IsRestoringFocus = false;
				PendingScreen.changeFocus (SavedFocus);
				PendingScreen.bodyOffset = SavedBodyOffset;
			}
		}
		
		/// <summary>
		/// Метод восстановления смещения списка на формируемом экране
		/// </summary>
		private void RestoreOffset ()
		{
			// Like RestoreFocus but keeps the default focus. Only the scroll offset is restored,
			// and the same one-shot flag is consumed.
			if (IsRestoringFocus) {
				IsRestoringFocus = false;
				PendingScreen.bodyOffset = SavedBodyOffset;
			}
		}
		
		/// <summary>
		/// Метод возвращает текст цифровой клавиши
		/// </summary>
		private string DigitKeyText (int keyCode)
		{
			int[] digitKeys = new int[] { KEY_NUM0, KEY_NUM1, KEY_NUM2, KEY_NUM3, KEY_NUM4,
				KEY_NUM5, KEY_NUM6, KEY_NUM7, KEY_NUM8, KEY_NUM9 };
			// The key's position in the digit table selects a string six ids apart. For example,
			// KEY_NUM3 loads id 8598. A non-digit key gets the fallback string.
			for (int i = 0; i < digitKeys.Length; i++) {
				if (keyCode == digitKeys[i]) {
					return ResourceLoader.LoadEmbeddedString(8580 + i * 6);
				}
			}
			return ResourceLoader.LoadEmbeddedString(8640);
		}
		
		/// <summary>
		/// Переопределение платформонезависимого метода для ревью словарей клавиш на конкретных платформах
		/// </summary>
		public int keyAction (KeyEventArgs pressed_key)
		{
			// Converts Windows Forms key codes into the application's own key constants. Enter and
			// F23 both act as the joystick press, and any unlisted key gives 0.
			switch (pressed_key.KeyCode) {
				case Keys.Up:
					return UP_KEY;
				case Keys.Down:
					return DOWN_KEY;
				case Keys.Enter:
				case Keys.F23:
					return JOY_KEY;
				case Keys.Left:
					return LEFT_KEY;
				case Keys.Right:
					return RIGHT_KEY;
				case Keys.Clear:
					return CLEAR_KEY;
				case Keys.F1:
					return LEFT_SOFT_KEY;
				case Keys.F2:
					return RIGHT_SOFT_KEY;
				case Keys.D0:
					return KEY_NUM0;
				case Keys.D1:
					return KEY_NUM1;
				case Keys.D2:
					return KEY_NUM2;
				case Keys.D3:
					return KEY_NUM3;
				case Keys.D4:
					return KEY_NUM4;
				case Keys.D5:
					return KEY_NUM5;
				case Keys.D6:
					return KEY_NUM6;
				case Keys.D7:
					return KEY_NUM7;
				case Keys.D8:
					return KEY_NUM8;
				case Keys.D9:
					return KEY_NUM9;
				case Keys.F9:
					return KEY_POUND;
				case Keys.F8:
					return KEY_STAR;
			}
			return 0;
		}

			
		/// <summary>
		/// Метод вычисления модуля числа
		/// </summary>
		private int Absolute(int value)
		{
			if (value < 0) {
				return value*(-1);
			}
			else {
				return value;
			}
			
		}

		/// <summary>
		/// Метод обработки сенсорных событий мыши.
		/// </summary>
		protected override void OnMouseMove (MouseEventArgs e) {
			
			// Gestures are tracked only while a button is held and no spin is running.
			if (IsSpinning == false && e.Button != MouseButtons.None) {
				int x = e.X;
				int y = e.Y;
				
				
				// The drag threshold in pixels depends on the canvas: 5 for the menu, 2 for an
				// alert and 10 for the screen. DragStep is reset to 0 every time.
				if (ActiveCanvas == CanvasMenu) {
					DragThreshold = 5;
					DragStep = 0;
				} else if (ActiveCanvas == CanvasAlert) {
					DragThreshold = 2;
					DragStep = 0;
				} else {
					DragThreshold = 10;
					DragStep = 0;
				}
				
				// The first move of a gesture fixes its start point. OnMouseUp sets IsFirstMove
				// again so that the next gesture starts fresh.
				if (IsFirstMove == true) {
					IsFirstMove = false;
					MoveStartY = y;
					MoveStartX = x;
				}
				// The direction is locked once per gesture from the distance between the start
				// point and the previous pointer position. For example, with a threshold of 10, a
				// start y of 100, a previous y of 115 and an x change of 3, the drag is vertical
				// (1).
				if (DragDirection < 1) {
					if (Absolute(MoveStartY - PointerY) > DragThreshold && Absolute(MoveStartX - PointerX) < DragThreshold) {
						DragDirection = 1;
					} else if (Absolute(MoveStartX - PointerX) > DragThreshold && Absolute(MoveStartY - PointerY) < DragThreshold) {
						DragDirection = 2;
					}
				}
				
				switch (DragDirection) {
					case 1:
						// A vertical drag starts scrolling on any change in y once MoveCount
						// reaches DragStep. The pointer start is sent to whichever canvas is
						// active.
						if ((MoveCount >= DragStep && (y > PointerY)) || (MoveCount >= DragStep && (y < PointerY))) {
							BeginDrag ();
							MoveCount = 0;
							if (ActiveCanvas == CanvasAlert) {
								AlertView.StartPointer (x, y);
							} else if (ActiveCanvas == CanvasScreen) {
								CurrentScreen.StartPointer (x, y);
							} else if (ActiveCanvas == CanvasMenu) {
								CurrentMenu.StartPointer (x, y);
							}
						}
						break;
					case 2:
						// A horizontal swipe fires after more than SwipeMoves move events, and
						// only while no work is in progress. In the program list states a
						// rightward move sends RIGHT_KEY and marks the swipe handled. Elsewhere it
						// sends LEFT_KEY unless the swipe was already handled.
						if (MoveCount > SwipeMoves && x > PointerX && !IsWorking) {
							BeginDrag ();
							MoveCount = 0;
							if (CurrentState == StateNowOnAir || CurrentState == StateSearchResults) {
								IsSwipeHandled = true;
								Key (RIGHT_KEY);
							} else if (IsSwipeHandled == false) {
								Key (LEFT_KEY);
							}
						} else if (MoveCount > SwipeMoves && x < PointerX && !IsWorking) {
							MoveCount = 0;
							Key (RIGHT_KEY);
						}
						break;
						
				}
				
				// The previous position is updated after the checks, so the next event compares
				// against this one.
				PointerY = y;
				PointerX = x;
				MoveCount++;
			}
			
		}
		
		/// <summary>
		/// Метод начала перетаскивания: скрывает отрисовку фокуса.
		/// </summary>
		private void BeginDrag () {
			// The dragged flag makes OnMouseUp route the release to StartPointerUp and skip tap
			// handling. Clearing IsSpinPending and setting IsJoyReleased cancel any pending press
			// action.
			dragged = true;
			IsSpinPending = false;
			IsJoyReleased = true;
			
			if (ActiveCanvas == CanvasScreen) {
				CurrentScreen.PaintFocus = false;
			} else if (ActiveCanvas == CanvasMenu) {
				CurrentMenu.PaintFocus = false;
			}
			
		}

		/// <summary>
		/// Метод обработки событий отдельного нажатия мыши.
		/// </summary>
		protected override void OnMouseUp (MouseEventArgs e) {
			int x = e.X;
			int y = e.Y;
			IsSpinning = false;
			int selected = -1;
			
			// Ends the drag on whichever canvas received it.
			if(dragged && ActiveCanvas == CanvasScreen) {
				CurrentScreen.StartPointerUp (x, y);
			} else if(dragged && ActiveCanvas == CanvasAlert) {
				AlertView.StartPointerUp (x, y);
			} else if(dragged && ActiveCanvas == CanvasMenu) {
				CurrentMenu.StartPointerUp (x, y);
			}
			
			// In the program list states a release always marks the joystick as released and
			// repaints, clearing any pressed highlight.
			if(CurrentState == StateChannelDay || CurrentState == StateFavorites || CurrentState == StateNowOnAir || CurrentState == StateSearchResults) {
				IsJoyReleased = true;
				Repaint();
			}
			
			// Clears the swipe latch and the soft-key highlight set in OnMouseDown.
			IsSwipeHandled = false;
			PressedSoftKey = 0;
			
			// On the search and channel-edit screens, a release over the touch keyboard is handled
			// by the keyboard, and the screen repaints if a key was hit.
			if(ActiveCanvas == CanvasScreen &&
			   CurrentState != StateDownload &&
			   CurrentScreen.getTypeComponent() == Djaz.Components.Component.TEXT_FIELD &&
			   CurrentScreen.TouchKeyb != null)
			{
				if(CurrentState == StateSearchEntry || CurrentState == StateChannelEdit)
				{
					if(CurrentScreen
					   .TouchKeyb
					   .pointerReleased(x,
					                    y) > -1)
					{
						Repaint();
					}
				}
			}
			
			// The soft keys are hit-tested along the status bar at the bottom of the screen. The
			// left and right zones are LeftKeyWidth and RightKeyWidth wide. The middle zone is
			// MiddleKeyWidth wide and centred: with a width of 240 and a middle width of 60, x
			// must lie strictly between 90 and 150.
			if (x < LeftKeyWidth && (y > ScreenHeight - GetStatusBarHeight())) {
				Key (LEFT_SOFT_KEY);
			} else if (x > ScreenWidth - RightKeyWidth && (y > ScreenHeight - GetStatusBarHeight())) {
				Key (RIGHT_SOFT_KEY);
			} else if (x > ScreenWidth / 2 - MiddleKeyWidth / 2 && x < ScreenWidth / 2 + MiddleKeyWidth / 2 && (y > ScreenHeight - GetStatusBarHeight())) {
				// The middle soft key clears the menu line selection and starts loading the
				// now-on-air list.
				SelectedMenuLine = menu_line = -1;
				StartLoadNowOnAir();
			} else if (!dragged && ActiveCanvas == CanvasMenu && (selected = CurrentMenu.pointerReleased(x, y)) > -1) {
				HandleMenuSelection (selected);
			} else if (ActiveCanvas == CanvasAlert && y > AlertView.posY && y < AlertView.posY + AlertView.titleHeight && x > AlertView.posX + AlertView.ScreenWidth - AlertView.titleHeight && x < AlertView.posX + AlertView.ScreenWidth) {
				AlertView.isAktive = false;
				Key (RIGHT_SOFT_KEY);
			} else if (ActiveCanvas == CanvasMenu && y > CurrentMenu.posY && y < CurrentMenu.posY + CurrentMenu.titleHeight && x > CurrentMenu.posX + CurrentMenu.ScreenWidth - CurrentMenu.titleHeight && x < CurrentMenu.posX + CurrentMenu.ScreenWidth) {
				CurrentMenu.isAktive = false;
				Key (LEFT_SOFT_KEY);
			} else if (!dragged && ActiveCanvas == CanvasScreen && CurrentScreen.pointerReleased(x, y) > -1) {
				if(CurrentState == StateChannelLoad) {
					
					Key(JOY_KEY);
				} else {
					stopSpin();
					key_Released(JOY_KEY);
					Repaint();
				}
				
			}
			// Resets the gesture state so that the next move sets a new start point and direction.
			DragDirection = 0;
			PointerY = 0;
			PointerX = 0;
			IsFirstMove = true;
		}

		/// <summary>
		/// Метод обработки событий нажатия мыши.
		/// </summary>
		protected override void OnMouseDown (MouseEventArgs e) {
			int x = e.X;
			int y = e.Y;
			
			// The press time is stored so that key_Released can tell a short tap, released within
			// 350 ms, from a hold.
			LastUpdateTicks = Environment.TickCount;
			
			PointerY = y;
			PointerX = x;
			dragged = false;
			
			// The press is forwarded to the active canvas. Screen presses are ignored while a
			// download is running and make the focus visible.
			if(ActiveCanvas == CanvasAlert) {
				AlertView.StartPointerDown(x, y);
			} else if(ActiveCanvas == CanvasMenu) {
				CurrentMenu.StartPointerDown(x, y);
			} else if(ActiveCanvas == CanvasScreen && CurrentState != StateDownload) {
				CurrentScreen.StartPointerDown(x, y);
				CurrentScreen.PaintFocus = true;
			}

			if(ActiveCanvas == CanvasScreen &&
			   CurrentState != StateDownload &&
			   CurrentScreen.getTypeComponent() == Djaz.Components.Component.TEXT_FIELD &&
			   CurrentScreen.TouchKeyb != null)
			{
				if(CurrentState == StateSearchEntry || CurrentState == StateChannelEdit)
				{
					if(CurrentScreen
					   .TouchKeyb
					   .pointerPressed(x,
					                   y) > -1)
					{
						Repaint();
					}
				}
			}
			// While work is in progress, only the canvas and keyboard forwarding above run. Soft
			// keys, menus and alerts do not react.
			if(IsWorking == false) {
				
				if(x < LeftKeyWidth && (y > ScreenHeight - GetStatusBarHeight())) {
					// PressedSoftKey only highlights the zone (1 left, 2 right, 3 middle). The
					// matching action fires from OnMouseUp.
					PressedSoftKey = 1;
					Repaint();
					return;
				} else if(x > ScreenWidth - RightKeyWidth && (y > ScreenHeight - GetStatusBarHeight())) {
					PressedSoftKey = 2;
					Repaint();
					
					return;
				} else if(x > ScreenWidth / 2 - MiddleKeyWidth / 2 && x < ScreenWidth / 2 + MiddleKeyWidth / 2 && (y > ScreenHeight - GetStatusBarHeight())) {
					PressedSoftKey = 3;
					Repaint();
					return;
				} else if (ActiveCanvas == CanvasMenu && CurrentMenu.pointerPressed(x, y) > -1) {
					// Pausing focus painting for 250 ms keeps a press that turns into a scroll
					// from flashing the menu highlight.
					PausedPaintFocus(250);
					return;
				} else if (ActiveCanvas == CanvasMenu && y > CurrentMenu.posY && y < CurrentMenu.posY + CurrentMenu.titleHeight && x > CurrentMenu.posX + CurrentMenu.ScreenWidth - CurrentMenu.titleHeight && x < CurrentMenu.posX + CurrentMenu.ScreenWidth) {
					CurrentMenu.isAktive = true;
					Repaint ();
					return;
				} else if (ActiveCanvas == CanvasMenu && (y < CurrentMenu.posY || x < CurrentMenu.posX || x > CurrentMenu.posX + CurrentMenu.ScreenWidth)) {
					Key (LEFT_SOFT_KEY);
					return;
				} else if (ActiveCanvas == CanvasAlert && AlertView.pointerPressed(x, y) > -1) {
					Repaint ();
					return;
				} else if (ActiveCanvas == CanvasAlert && y > AlertView.posY && y < AlertView.posY + AlertView.titleHeight && x > AlertView.posX + AlertView.ScreenWidth - AlertView.titleHeight && x < AlertView.posX + AlertView.ScreenWidth) {
					AlertView.isAktive = true;
					Repaint ();
					return;
				} else if (ActiveCanvas == CanvasAlert && (y < AlertView.posY || y > AlertView.posY + AlertView.ScreenHeight || x < AlertView.posX || x > AlertView.posX + AlertView.ScreenWidth)) {
					new_news = IsFavoritesMissing = IsErrorShown = IsDownloadInterrupted = allert_no_prog = IsNothingFound = false;
					if (ReturnState != StateNone) {
						ChangeState (ReturnState);
					} else {
						BuildLoadScreen ();
						CurrentState = StateChannelLoad;
					}
					Repaint ();
					return;
				} else if (ActiveCanvas == CanvasScreen && (PointerHit = CurrentScreen.pointerPressed(x, y)) > -1) {
					// The result of the screen hit test picks the action. Hit 2 starts a 450 ms
					// spin and presses the joystick. Hit 1 schedules a repaint after 350 ms.
					switch (PointerHit) {
						case 2 :
						startSpin (450);
						key_Pressed (JOY_KEY);
						break;
						case 1:
						PausedRepaint (350);
						break;
					}
					
					// In the now-on-air and search lists, hits above 2 select a channel with an
					// offset of 3. For example, hit 5 selects channel index 2.
					if (((CurrentState == StateNowOnAir) || (CurrentState == StateSearchResults)) && PointerHit > 2) {
						SelectChannelIndex (PointerHit - 3);
						return;
					}
				} else if (CurrentState == StateFavorites || CurrentState == StateChannelDay) {
					// On the day and favorites screens, taps in the top header line act as arrow
					// keys: the left quarter sends LEFT_KEY and the right quarter sends RIGHT_KEY.
					if (y < ScreenCanvas.TopLine1Height && x < ScreenWidth / 4) {
						Key (LEFT_KEY);
						return;
					} else if (y < ScreenCanvas.TopLine1Height && x > (ScreenWidth) - ScreenWidth / 4) {
						Key (RIGHT_KEY);
					}
				}
				
			}
			
		}

		/// <summary>
		/// Метод обработки событий  нажатия клавиши клавиатуры(кнопки).
		/// </summary>
		protected override void OnKeyDown (System.Windows.Forms.KeyEventArgs e) {
			// The IsKeyDown latch turns held-key auto-repeat into a single key_Pressed. OnKeyUp
			// clears it again.
			IsKeyReleased = false;
			if (!IsKeyDown) {
				IsKeyDown = true;
				key_Pressed (keyAction (e));
			}
		}

		/// <summary>
		/// Метод обработки событий нажатия клавиши(кнопки). Обобщает события от разных источников.
		/// </summary>
		public void key_Pressed (int key) {
			LastUpdateTicks = Environment.TickCount;
			IsFontChanged = false;
			// When focus is hidden after a drag, the first non-horizontal key only shows the focus
			// again and is otherwise consumed. Left and right keys act straight away.
			if (ActiveCanvas == CanvasScreen && CurrentState != StateDownload && !CurrentScreen.PaintFocus && key != LEFT_KEY && key != RIGHT_KEY) {
				CurrentScreen.PaintFocus = true;
				Repaint();
			} else if (ActiveCanvas == CanvasMenu && !CurrentMenu.PaintFocus && key != LEFT_KEY && key != RIGHT_KEY) {
				CurrentMenu.PaintFocus = true;
				Repaint();
			} else {
				if(IsWorking == false) {
					// Arrow keys are queued for repetition while held.
					if ((key == UP_KEY) || (key == LEFT_KEY) || (key == RIGHT_KEY) || (key == DOWN_KEY)) {
						QueueKeyRepeat (key);
						
					}
					if ((CurrentState == StateChannelDay) || (CurrentState == StateFavorites) || (CurrentState == StateNowOnAir) || (CurrentState == StateSearchResults)) {
						// In the program list states the joystick acts on release. Here the app
						// only saves navigation state, marks the joystick as down and, unless the
						// description is closed, starts a 1350 ms hold timer.
						if (key == JOY_KEY) {
							
							SaveNavigationState ();
							
							IsJoyReleased = false;
							
							if (!IsDescriptionClosed) {
								StartHoldTimer (1350);
							}
							
						} else {
							Key (key);
						}
						
					} else {
						Key (key);
					}
				}
			}
		}

		/// <summary>
		/// Метод обработки событий отпускания клавиши клавиатуры(кнопки).
		/// </summary>
		protected override void OnKeyUp (System.Windows.Forms.KeyEventArgs e) {
			// Clearing IsKeyDown here re-arms OnKeyDown. The IsKeyReleased latch passes on only
			// one release per press.
			IsKeyDown = false;
			if (!IsKeyReleased) {
				IsKeyReleased = true;
				key_Released (keyAction (e));
			}
		}

		/// <summary>
		/// Метод обработки событий отпускания клавиши(кнопки). Обобщает события от разных источников.
		/// </summary>
		public void key_Released (int key) {
			IsKeyRepeating = false;
			if (CurrentState == StateChannelDay || CurrentState == StateFavorites || CurrentState == StateNowOnAir || CurrentState == StateSearchResults) {
				// A short joystick tap in a list state runs the action. The tap must be released
				// within 350 ms of the last press, no work may be in progress, and the previous
				// release must have happened outside a menu.
				if ((IsOutsideMenu == true) && (key == JOY_KEY) && (Environment.TickCount - LastUpdateTicks < 350) && IsWorking == false) {
					stopSpin ();
					IsJoyReleased = true;
					Key (key);
					return;
				}
			}
			// States with any MenuMask bit set count as menus. The result is stored for the next
			// release check.
			if ((CurrentState & MenuMask) > 0) {
				IsOutsideMenu = false;
				return;
			} else {
				IsOutsideMenu = true;
				return;
			}
		}

		/// <summary>
		/// Метод обработки событий непрерывного нажатия клавиши клавиатуры(кнопки).
		/// </summary>
		public void keyRepeated (int keyCode) {}
		
		/// <summary>
		/// Метод запоминает состояние навигации (экран возврата, фокус и смещение списка) перед переходом
		/// </summary>
		private void SaveNavigationState () {
			
			// On leaving an ordinary screen, the menu buffer is prepared and the screen is
			// remembered as the previous state. Hot-key and menu states are excluded, so they
			// never overwrite it.
			if ((CurrentState & MenuMask) == 0 && CurrentState != StateHotKeys) {
				buildMenuBuffer ();
				
				PreviousReturnState = CurrentState;
			}
			
			// In hot-key mode 0 with favorites present, the joystick returns to the remembered
			// screen and nothing else is saved.
			if(HotKeyMode == 0 && IsFavoritesEmpty == false && CurrentState == StateHotKeys)
			{
				ChangeState(PreviousReturnState);
				Repaint();
				return;
			}

			if ((CurrentState == StateChannelDay) || (CurrentState == StateFavorites) || (CurrentState == StateChannelLoad)
			    || (CurrentState == StateNowOnAir) || (CurrentState == StateSearchResults) || (CurrentState == StateNews)
			    || (CurrentState == StateHelp) || (CurrentState == StateAbout)) {
				// Main screens become the return target, together with the main menu index. Their
				// scroll offset is saved, except on the load screen.
				ReturnState = CurrentState;
				SavedMainMenuIndex = MainMenuIndex;
				
				if (CurrentState != StateChannelLoad) {
					if (CurrentScreen != null) {
						SavedBodyOffset = CurrentScreen.bodyOffset;
					}
				}
			}

			// List-like screens also save the focused row, which RestoreFocus later puts back.
			if ((CurrentState == StateChannelDay) || (CurrentState == StateFavorites) || (CurrentState == StateNowOnAir)
			    || (CurrentState == StateSearchEntry) || (CurrentState == StateSearchResults) || (CurrentState == StateChannelList)
			    || (CurrentState == StateSelectedChannels) || (CurrentState == StateSettings) || (CurrentState == StateTraffic)) {
				if (CurrentScreen != null) {
					SavedFocus = CurrentScreen.focusedIndex;
					SavedBodyOffset = CurrentScreen.bodyOffset;
				}
			}


			// The load screen may have no screen object yet, so an empty one is created for later
			// code that reads CurrentScreen.
			if ((CurrentState == StateChannelLoad) && (CurrentScreen == null)) {
				CurrentScreen = new ScreenCanvas ();
			}
		}
	}
}

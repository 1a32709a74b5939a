/*
 * Helper half of the form class: it runs the per-tick animation and timing logic, parses schedule
 * bytes into per-day program lists, wraps text to pixel widths and serializes settings. Repaint
 * calls never draw directly. They store a type in RefrType and make sure the 40 ms timer runs, and
 * ScreenRefresh then calls Refresh at most once per tick. Delayed actions follow one pattern: a
 * caller stores a delay and sets an Is...Pending flag, and each tick compares TickCount -
 * LastUpdateTicks with that delay. Text sent to or read from the shared NativeFont is converted
 * between UTF-8 strings and Windows-1251 bytes.
 */
using Djaz.Components;
using Microsoft.WindowsCE.Forms;
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

namespace TVControl{
	
	public partial class outscreen : Form {
		/// <summary>
		/// Reads ASCII digits at indexes 0,1,3,4 of an "HH:MM" buffer (48 is '0') and returns
		/// minutes since midnight. Times before 06:00 (360) get 1440 added, so after-midnight
		/// entries sort after the evening ones. For example "01:30" gives 90, then 1530, while
		/// "07:15" gives 435. A null buffer yields 0.
		/// </summary>
		private int ParseTimeToMinutes(byte[] time) {
			if (time == null)
				return 0;
			int z = ((time[0] - 48) * 10 + (time[1] - 48)) * 60 + (time[3] - 48) * 10 + (time[4] - 48);
			if (z < 360)
				z += 1440;
			return z;
		}

		/// <summary>
		/// The hold fires in ScreenRefresh once TickCount - LastUpdateTicks exceeds time. The delay
		/// is counted from the last update, not from this call.
		/// </summary>
		public void StartHoldTimer(long time) {
			HoldDelay = time; IsHoldPending = true;
		}
		/// <summary>
		/// After the delay, ScreenRefresh clears the flag and sets RefrType to 1, which triggers a
		/// full Refresh on that tick.
		/// </summary>
		public void PausedRepaint(long time) {
			RepaintDelay = time;
			IsRepaintPending = true;
		}
		/// <summary>
		/// On expiry ScreenRefresh sets CurrentMenu.PaintFocus, so CurrentMenu must be non-null by
		/// then. The step is held back while a drag is in progress.
		/// </summary>
		public void PausedPaintFocus(long time) {
			PaintFocusDelay = time;
			IsPaintFocusPending = true;
		}
		/// <summary>
		/// Type 0; Refreshing only records the type and starts the timer if needed.
		/// </summary>
		public void Repaint() {
			Refreshing(0);
		}
		/// <summary>
		/// true maps to type 1 and false to type 0.
		/// </summary>
		public void Repaint(bool s) {
			if (s)
				Refreshing(1);
			else
				Refreshing(0);
		}
		/// <summary>
		/// Stores the region corners and requests type 2. The colon-blink call in ScreenRefresh
		/// passes right and bottom edges (realSH, realVS) as x1 and y1, not a width and height.
		/// </summary>
		public void Repaint(int x, int y, int x1, int y1) {
			RefrX = x;
			RefrY = y;
			RefrX1 = x1;
			RefrY1 = y1;
			Refreshing(2);
		}
		
		
		/// <summary>
		/// Unlike Repaint(x,y,x1,y1), w and h here are a width and height; ServiseRepaint
		/// invalidates this rectangle.
		/// </summary>
		public void Set_Anons_Pos(int x, int y, int w, int h) {
			RefreshRect = new Rectangle(x, y, w, h);
		}
		
		/// <summary>
		/// On the alert and menu canvases only RefreshRect is invalidated, which queues a partial
		/// paint. Other canvases get a synchronous full Refresh.
		/// </summary>
		public void ServiseRepaint() {
			if (ActiveCanvas == CanvasAlert || ActiveCanvas == CanvasMenu)
				Invalidate(RefreshRect);
			else
				Refresh();
		}
		
		/// <summary>
		/// Busy-waits, re-reading TickCount until mil milliseconds have passed. It blocks the
		/// calling thread for the whole time without yielding and always returns true.
		/// </summary>
		public static bool Delay(int mil) {
			long currTime = Environment.TickCount;
			for (long start = currTime; start < currTime + mil; start = Environment.TickCount) ;
			return true;
		}
		
		///
		///<summary>
		///обработчик событий для клавиш
		///</summary>
        /// <param name="e">номер клавиши</param>
		///<returns>
		///void
		///</returns>

		private void QueueKeyRepeat(int e) {
			// While IsKeyRepeating is set, ScreenRefresh calls Key(RepeatKey) on each tick when no
			// work is running and 500 ms have passed since LastUpdateTicks. The flag also stops
			// the clock colon from blinking.
			RepeatKey = e;
			IsKeyRepeating = true;
		}

		/// <summary>
		/// Every call overwrites the pending type, so only the latest request before the next tick
		/// counts. A timer is created only when none exists or the current one is disabled;
		/// otherwise the running timer picks up the new RefrType.
		/// </summary>
		public void Refreshing(int type) {
			RefrType = type;
			if (aTimer == null || !aTimer.Enabled) {
				aTimer = new Timer();
				
				// The handler is attached before enabling so the first 40 ms tick (about 25 per
				// second) is handled. ScreenRefresh never disables the timer, so once started it
				// keeps ticking.
				aTimer.Tick += new EventHandler(ScreenRefresh);
				aTimer.Interval = 40;
				aTimer.Enabled = true;
			}
		}
		
		public void ScreenRefresh(Object myObject, EventArgs myEventArgs) {
			// The static DateFormat is created lazily here because getTime and
			// GetCurrentSearchTime call into it.
			if (dateFormat == null)
				dateFormat = new DateFormat();
			
			// The slide runs as a small state machine, one step per tick: IsSliding, then
			// IsSlideDone, then IsSlideSettling, then idle. Only one branch of this chain runs per
			// tick, so canvas scrolling pauses during a slide. With realSH 240 and SlideStep 48
			// the offset goes 0, -48 … -240; -240 is not below -240, so the sixth tick reaches
			// -288, which is clamped to -240 and ends the slide.
			if (IsSliding) {
				IsWorking = true;
				SlideOffset -= SlideStep;
				if (SlideOffset < -realSH) {
					SlideOffset = -realSH;
					IsSliding = false;
					IsSlideDone = true;
				}
				// Each slide frame requests a full repaint of the screen canvas.
				if (ActiveCanvas == CanvasScreen && CurrentScreen != null) {
					RefrType = 0;
				}
			} else if (IsSlideDone) {
				// One tick after the slide ends, IsSlideShown is cleared and the machine moves to
				// settling.
				IsSlideShown = false;
				IsSlideDone = false;
				IsSlideSettling = true;
				if (ActiveCanvas == CanvasScreen && CurrentScreen != null) {
					RefrType = 0;
				}
			} else if (IsSlideSettling) {
				// Clearing IsWorking on the settling tick lets the key-repeat check further down
				// in the same tick run again.
				IsSlideSettling = false;
				IsWorking = false;
			}
			else if (ActiveCanvas == CanvasScreen && CurrentScreen != null) {
				// IsWorking is true only while VerticalScrool runs. The screen and menu canvases
				// also apply scroll momentum afterwards; the alert canvas does not.
				IsWorking = true;
				CurrentScreen.VerticalScrool();
				IsWorking = false;
				CurrentScreen.ApplyScrollMomentum();
			} else if (ActiveCanvas == CanvasAlert && AlertView != null) {
				IsWorking = true;
				AlertView.VerticalScrool();
				IsWorking = false;
			} else if (ActiveCanvas == CanvasMenu && CurrentMenu != null) {
				IsWorking = true;
				CurrentMenu.VerticalScrool();
				IsWorking = false;
				CurrentMenu.ApplyScrollMomentum();
			}

			// The status-bar shadow is redrawn every tick for whichever canvas is active.
			if (ActiveCanvas == CanvasAlert && AlertView != null) {
				AlertView.StatusBarShadow();
			} else if (ActiveCanvas == CanvasMenu && CurrentMenu != null) {
				CurrentMenu.StatusBarShadow();
			} else if (ActiveCanvas == CanvasScreen && CurrentScreen != null) {
				CurrentScreen.StatusBarShadow();
			}
			// The colon flips at most every 1200 ms, and only on an idle screen canvas: no drag,
			// key repeat, program loading, hot-key mode, slide or running scroll, and favorites
			// not empty. Only the status-bar strip from realVS minus the bar height down to realVS
			// is repainted.
			if (!dragged && System.Environment.TickCount - ColonTicks > 1200 && ActiveCanvas == CanvasScreen && CurrentScreen != null && !IsKeyRepeating && !IsLoadingPrograms && HotKeyMode == 0 && !IsSliding && !CurrentScreen.runing_scrool && !IsFavoritesEmpty) {
				IsColonHidden = !IsColonHidden;
				ColonTicks = System.Environment.TickCount;
				Repaint(0, realVS - GetStatusBarHeight(), realSH, realVS);
			}
			// The first tick in the now-on-air state records the time. After 300000 ms (five
			// minutes) the data is reloaded and the count restarts. Leaving the state clears
			// IsNowOnAirTimed, so the next entry starts a fresh count.
			if (CurrentState == StateNowOnAir && !IsNowOnAirTimed) {
			    NowOnAirTicks = System.Environment.TickCount;
			    IsNowOnAirTimed = true;
			} else if (CurrentState == StateNowOnAir && IsNowOnAirTimed && System.Environment.TickCount - NowOnAirTicks > 300000) {
			    StartLoadNowOnAir();
			    NowOnAirTicks = System.Environment.TickCount;
			} else if (CurrentState != StateNowOnAir) {
			    IsNowOnAirTimed = false;
			}
			// The spinner moves one frame each time more than 80 ms have passed and requests a
			// full repaint.
			if (IsSpinning && System.Environment.TickCount - SpinFrameTicks > 80) {
				SpinFrame++;
				IsSpinFrameDue = true;
				SpinFrameTicks = System.Environment.TickCount;
				RefrType = 1;
			}
			
			// Key repeat waits until the tick is not inside scroll or slide work.
			if (!IsWorking && IsKeyRepeating && System.Environment.TickCount - LastUpdateTicks > 500) {
				Key(RepeatKey);
			}
			
			// All delayed actions below measure from LastUpdateTicks, so a later update of that
			// field postpones every pending one.
			if (IsRepaintPending && System.Environment.TickCount - LastUpdateTicks > RepaintDelay) {
				IsRepaintPending = false;
				RefrType = 1;
			}
			if (!dragged && IsPaintFocusPending && System.Environment.TickCount - LastUpdateTicks > PaintFocusDelay) {
				IsPaintFocusPending = false;
				CurrentMenu.PaintFocus = true;
				RefrType = 1;
			}
			// The spinner starts at frame -2 and the 80 ms step above advances it from there.
			if (IsSpinPending && System.Environment.TickCount - LastUpdateTicks > SpinDelay) {
				IsSpinPending = false;
				SpinFrame = -2;
				IsSpinning = true;
			}
			// After the hold delay, pending hot keys are shown. Otherwise, if the joystick has not
			// been released, the context menu opens.
			if (IsHoldPending && System.Environment.TickCount - LastUpdateTicks > HoldDelay) {	
				IsHoldPending = false;
				if (IsHotKeysPending) {
					IsHotKeysShown = true;
					Repaint();
				}
				else if (!IsJoyReleased) {
					OpenContextMenu();
				}
			}

			// RefrType is reset before Refresh, so any request made while painting stays pending
			// and is served on the next tick.
			if (RefrType >= 0) {
				RefrType = -1;
				this.Refresh();
			}
		}
		
		/// <summary>
		/// Starts a page slide at most once per 400 ms after the previous one. The current screen
		/// is painted into SlideFromImage, SelectionIndex moves one page, the new day or favorites
		/// page is built into SlideToImage, and ScreenRefresh then animates the offset.
		/// CurrentScreen must be non-null.
		/// </summary>
		public void scrooling() {
			if (System.Environment.TickCount - SlideTicks > 400) {
				IsRestoringFocus = true;
				// The bitmaps are allocated lazily at screen width by height minus the status bar.
				// ReleaseImages disposes them before each worker run, so they and SlideStep (20%
				// of the width) are recreated on the next slide.
				if (SlideFromImage == null) {
					SlideFromImage = new Bitmap(realSH, realVS - GetStatusBarHeight(), System.Drawing.Imaging.PixelFormat.Format32bppRgb);
					SlideToImage = new Bitmap(realSH, realVS - GetStatusBarHeight(), System.Drawing.Imaging.PixelFormat.Format32bppRgb);
					SlideStep = realSH * 2 / 10;
				}
				// Each Graphics is disposed right after drawing so the bitmap can be used again.
				SlideGraphics = Graphics.FromImage(SlideFromImage);
				CurrentScreen.paint(SlideGraphics);
				SlideGraphics.Dispose();
				SlideGraphics = Graphics.FromImage(SlideToImage);
				// SlideRight moves to the next page; any other direction moves back one.
				if (SlideDirection == SlideRight)
					SelectionIndex++;
				else
					SelectionIndex--;
				if (CurrentState == StateChannelDay) {
					BuildChannelScreen(SlideGraphics);
				} else if (CurrentState == StateFavorites) {
					BuildFavoritesScreen(SlideGraphics);
				}
				SlideGraphics.Dispose();
				IsSlideShown = true;
				SlideOffset = 0;
				IsSliding = true;
				SlideTicks = System.Environment.TickCount;
			}
		}


		private void LoadChannelProgram(int e, int z){
			// Reads the file named after the channel id from the Logo folder. PrepareChannels and
			// OpenChannel make sure only channels whose file exists reach this path.
			byte[] time = restoree(e.ToString());
			// If bytes 8 and 11 are both '|' (124), the data is already plain pipe-separated text
			// and is kept as is. Any other content is passed through Inflate first.
			if(time[8] == 124 && time[11] == 124){
				ProgramBuffer = time;
				time = null;
				return;
			}
			ProgramBuffer = Inflate(time);
			time = null;
		}
		
		/// <summary>
		/// Finds the program running at minute e in day 0 of the main buffer, or of the temporary
		/// buffer when z is 1. It returns the index before the first entry that starts later than
		/// e, or the last index when none does. Starts 360, 450, 540 with e = 500 stop at i = 2 and
		/// return 1. If the first entry already starts after e, the result is clamped to 0. e must
		/// use the same scale as the shifted start times, where times before 06:00 get 1440 added.
		/// </summary>
		private int FindProgramIndexAt(int e, int z){
			byte[][][] programs = null;
			if(z == 1){
				programs = _CH_Program_tmp;
			} else {
				programs = _CH_Program;
			}
			// With no buffer or no first day loaded, program 0 is reported.
			if(programs == null || programs[0] == null){
				return 0;
			}
			int count = programs[0].Length;
			int Program_Pos = count - 1;
			for(int i=0;i<count;i++){
				byte[] timel = programs[0][i];
				int th = ((timel[0] - 48)*10 + (timel[1] - 48))*60 + (timel[3]- 48)*10 + (timel[4] - 48);
				if(th < 360){
					th += 1440;
				}
				if(th > e){
					Program_Pos = i - 1;
					break;
				}
			}
			if(Program_Pos <= 0){
				return 0;
			}
			return  Program_Pos;
		}

		private static int GetCurrentSearchTime() {
			// Sets the shared DateFormat to the current clock before asking for the search time.
			// The static dateFormat must already exist; ScreenRefresh creates it.
			dateFormat.setRealDate();
			return dateFormat.GetSearchTime();
		}
		
		private String BuildChannelShiftText(){
			// The switch selections are 1-based, hence the -1. 'Ч' and 'M' are removed from the
			// hour and minute labels before the parts are joined. A result shorter than five
			// characters gets one leading '0'.
			String q = HourLabels[ShiftHourSwitch.getSelect() - 1].Replace('Ч',' ').Trim() + MinuteLabels[ShiftMinuteSwitch.getSelect() - 1].Replace('M',' ').Trim();
			if(q.Length >= 5){
				return q;
			}
			return "0"+q;
		}
		
		private String BuildTimeZoneText(){
			// Same construction as BuildChannelShiftText, but it uses the time-zone hour and
			// minute switches.
			String q = HourLabels[ZoneHourSwitch.getSelect() - 1].Replace('Ч',' ').Trim() + MinuteLabels[ZoneMinuteSwitch.getSelect() - 1].Replace('M',' ').Trim();
			if(q.Length >= 5){
				return q;
			}
			return "0"+q;
		}
		
		private String ToUpperText(String info) {
		    // Uses the current culture's upper-casing rules.
		    return info.ToUpper();
		}
		
		private bool ContainsText(byte[] cBytes, String key) {
		    // The match ignores case and surrounding spaces. The bytes are read as Windows-1251.
		    // An empty key matches any text, because IndexOf of an empty string returns 0.
		    bool found = false;
		    key = ToUpperText(key.Trim());
		    String keyWord = ToUpperText(ByteArrayToString(cBytes).Trim());
		    if (keyWord.IndexOf(key) > -1) {
		        found = true;
		    }
		    return found;
		}
		
		/// <summary>
		/// Parses a pipe-separated schedule into per-day arrays of formatted program entries. The
		/// arrays are _CH_Program/_CH_Date for WorkChannelDay and the _tmp pair otherwise. Field 0
		/// is a hex timestamp, field 1 a two-digit day count, field 2 is ignored, and every later
		/// field is one program. A new day starts when the shifted start time falls back. Days
		/// already in the past are dropped, and with res only the day at the current position is
		/// kept.
		/// </summary>
		private void ParseProgramData(byte[] time, bool res) {
		        bool first = true;
		        // The channel's own shift plus the global shift from option[5], both in minutes.
		        int timeshift = _TimeShift[_Current_Procces_Channel] + int.Parse(option[5]);
		
		        int shift = dateFormat.getDayPos();
		        int skippedDays = 0;
		        // md is the real time in milliseconds of the day position that DateFormat
		        // currently holds; the days between it and the file timestamp are skipped.
		        long md = dateFormat.getRealMils(shift);
		        Djaz.Components.Vector queries = new Djaz.Components.Vector();
		
		        long timel = 0;
		        int count_nt = 1;
		        int pos = 0, lenn = 0, fieldIndex = 0, minutes = 0, tData_Cnt = 0, dayCnt = 0, prev = 0, i = 0, dayCount = 0;
		        int t_count = time.Length;
		        for (; i < t_count; i++) {
		            if (time[i] == 124) {// |'
		                lenn = i - pos;
		                byte[] buffer = new byte[lenn];
		                Array.Copy(time, pos, buffer, 0, lenn);

		                if (fieldIndex < 3) { //три первых позиции не относятся к телепрограмме
		                    switch (fieldIndex) {
		                        case 2:
		                            break;
		                        case 0: {
		                            // The timestamp is hex seconds, so it is multiplied by 1000 to
		                            // give milliseconds comparable with md.
		                            timel = long.Parse(ByteArrayToString(buffer), NumberStyles.AllowHexSpecifier) * 1000;
		                            break;
		                        }
		                        case 1: {
		                            skippedDays = (int)((md - timel) / DateFormat.day);//количество дней между датами
		                            // The day count from the file, minus the days already past. A
		                            // file dated two days before md with "07" leaves 5 days.
		                            dayCount = (buffer[0] - 48) * 10 + (buffer[1] - 48) - skippedDays;
		                            // This break leaves only the switch. No arrays are allocated,
		                            // parsing continues without storing anything (tData_Cnt <
		                            // dayCount never holds), and the check after the loop then
		                            // shows the load screen.
		                            if (dayCount <= 0) {
		                                break;
		                            }
		                            // With res only one day slot is allocated; the loop stops
		                            // after storing that one day.
		                            if (res) {
		                                dayCount = 1;
		                            };
		                            if (WorkKind == WorkChannelDay) {
		                                _CH_Program = new byte[dayCount][][];
		                                _CH_Date = new int[dayCount];
		                            } else {
		                                _CH_Program_tmp = new byte[dayCount][][];
		                                _CH_Date_tmp = new int[dayCount];
		                            }
		                            break;
		                        }
		                    }
		                } else {
		                    // The first four bytes are a decimal minute count, not HHMM. The shift
		                    // is added and the sum is wrapped into 0..1439. "0450" with a +60
		                    // shift gives 510, and -30 with a -60 shift becomes 1410.
		                    minutes = (buffer[0] - 48) * 1000 + (buffer[1] - 48) * 100 + (buffer[2] - 48) * 10 + buffer[3] - 48 + timeshift;
		                        if (minutes < 0)
		                            minutes += 1440;
		                        else if (minutes > 1439)
		                            minutes -= 1440;
		                    // Makes a copy one byte longer in which the four digits are replaced
		                    // by "HH:MM"; 510 gives "08:30" followed by the rest of the field.
		                    byte[] tbuf = FormatProgramTime(minutes, lenn + 1, buffer);
		                    // Only the first program field (fieldIndex 3) can change count_nt from
		                    // 1. It becomes 0 when a negative shift moves that program before
		                    // 06:00, otherwise 2.
		                    if (count_nt == 1 && minutes < 360 && fieldIndex < 5 && timeshift < 0) {
		                        count_nt = 0;
		                    } else if (count_nt == 1 && timeshift >= 0) {
		                        count_nt = 2;
		                    } else if (count_nt == 1 && fieldIndex < 5) {
		                        count_nt = 2;
		                    }
		                    // Rebases the minutes so 06:00 is 0 and 05:59 is 1439. A drop in this
		                    // value between consecutive programs marks a new day.
		                    int tl = minutes < 360 ? 1080 + minutes : minutes - 360;
		
		                    // The group is flushed before the current entry is appended, so the
		                    // entry that crossed the boundary becomes the first entry of the next
		                    // day. Reaching the last byte also forces a flush.
		                    if (prev > tl || i == t_count - 1) {
		                        if (tData_Cnt < dayCount) {
		                            // Groups before skippedDays belong to past days; they are not
		                            // stored but still advance dayCnt.
		                            if (dayCnt >= skippedDays) {
		                                if (WorkKind == WorkChannelDay) {
		                                    // The stored date is the whole-day count of the
		                                    // timestamp plus dayCnt days, less the constant 13560.
		                                    _CH_Date[tData_Cnt] = (int)((timel + DateFormat.day * dayCnt) / 86400000L - 13560L);
		                                    _CH_Program[tData_Cnt] = new byte[queries.size()][];
		                                    queries.copyInto(_CH_Program[tData_Cnt]);
		                                } else {
		                                    _CH_Date_tmp[tData_Cnt] = (int)((timel + DateFormat.day * dayCnt) / 86400000L - 13560L);
		                                    _CH_Program_tmp[tData_Cnt] = new byte[queries.size()][];
		                                    queries.copyInto(_CH_Program_tmp[tData_Cnt]);
		                                }
		                                if (WorkKind == WorkChannelDay) {
		                                    PageIndex = tData_Cnt;
		                                }
		                                // As soon as a parsed day reaches the selected page, the
		                                // channel screen is reset once and updated for each
		                                // further day. The load state ends and the state becomes
		                                // the channel day, so the page can show while later days
		                                // are still being parsed. IsDayReady is set when the
		                                // selected day or the next one is in.
		                                if (WorkKind == WorkChannelDay && PageIndex >= SelectionIndex) {
		                                    if (first) {
		                                        ResetScreen();
		                                    }
		                                    first = false;
		                                    CurrentScreen.setNewSeting(PageIndex, SelectionIndex);
		                                    IsProgramRequested = false;
		                                    IsLoadingChannel = false;
		                                    CurrentState = StateChannelDay;
		                                    if (PageIndex == SelectionIndex || PageIndex == SelectionIndex + 1) {
		                                        IsDayReady = true;
		                                    }
		                                }
		                                // With count_nt 0 (first program shifted before 06:00) the
		                                // first flush does not advance the slot or the day
		                                // counter. The next group then overwrites the same slot,
		                                // and count_nt becomes 2 from then on.
		                                if (count_nt > 1)
		                                    tData_Cnt++;
		                                // In single-day mode the loop ends as soon as the day at
		                                // position skippedDays has been stored.
		                                if (res && dayCnt == skippedDays) {
		                                    break;
		                                }
		                            }
		                            if (WorkKind == WorkChannelDay) {
		                                SetStatusText(null);
		                            }
		                            if (count_nt > 1) {
		                                dayCnt++;
		                            } else {
		                                count_nt = 2;
		                            }
		                            // The collected entries have been copied into the day array,
		                            // so the vector is emptied for the next day.
		                            queries.removeAllElements();
		                        }
		                    }
		                    prev = tl;
		                    queries.addElement(tbuf);
		                }
		                fieldIndex++;
		                pos = i + 1;
		                ;
		            }
		
		        }
		
		        // When the file holds no current day, the channel gets status 4, a new request is
		        // flagged and the load screen is shown, but only for channel-day and now-on-air
		        // work.
		        if (dayCount <= 0) {
		            if (WorkKind == WorkChannelDay || WorkKind == WorkNowOnAir) {
		                _Status[_Current_Procces_Channel] = 4;
		                IsProgramRequested = true;
		                BuildLoadScreen(); 
		                CurrentState = ReturnState = StateChannelLoad; 
						Repaint();

		            }
		        }
		}

    /// <summary>
    /// c must be d.Length + 1. Bytes 0..4 get the zero-padded "HH:MM" and d from index 4 onward is
    /// copied after them. An hour above 23 is wrapped once, so st up to 2879 still gives a valid
    /// hour.
    /// </summary>
    private byte[] FormatProgramTime(int st, int c, byte[] d) {
		byte[] ret = new byte[c];
		ret[2] = (byte)':';
		int h = st / 60;
		int m = st - h * 60;
		if(h > 23){
			h -= 24;
		}
		if(h < 10){
			ret[0] = (byte)'0';
			ret[1] = (byte)(h + 48);
		} else {
			ret[0] = (byte)(h/10 + 48);
			ret[1] = (byte)(h%10 + 48);
		}
		if(m < 10){
			ret[3]=(byte)'0';
			ret[4] = (byte)(m + 48);
		} else {
			ret[3] = (byte)(m/10 + 48);
			ret[4] = (byte)(m%10 + 48);
		}
		Array.Copy(d,4,ret,5,c - 5);
		return ret;
	}
	public string getTime() {
	    // The clock text is recomputed at most once per 60000 ms and the cached string is returned
	    // between updates, so it can lag real time by up to a minute.
	    long ctime = System.Environment.TickCount;
	    if (TimeTicks + 60000 <= ctime) {
	        TimeTicks = ctime;

	        dateFormat.setRealDate();
	        TimeText = dateFormat.GetTime();
	    }
	    return TimeText;
	}
	
	/// <summary>
	/// RGB and RGB1 are 0xRRGGBB values. horvert 1 draws one vertical line per column from x up to
	/// but not including x1, giving a left-to-right blend. horvert 2 draws one horizontal line per
	/// row from y to y1. Any other value draws nothing. A pen is created and disposed for each
	/// line.
	/// </summary>
	public static void drawGradient(System.Drawing.Graphics g, int x, int y, int x1, int y1, int RGB, int RGB1, int horvert) {
		int red1 = (RGB >> 16) & 0xFF;
		int green1 = (RGB >> 8) & 0xFF;
		int blue1 = RGB & 0x000000FF;	
			
		int red2 = (RGB1 >> 16) & 0xFF;
		int green2 = (RGB1 >> 8) & 0xFF;
		int blue2 = RGB1 & 0x000000FF;
		
		switch(horvert){
			case 1:
				for(int i = x; i < x1; i++){
					int[] gradient = InterpolateColor(red1,green1,blue1,red2,green2,blue2,i,x,x1);
					Pen cPen = new Pen(Color.FromArgb(gradient[0],gradient[1],gradient[2]));
					g.DrawLine(cPen, i, y, i, y1);
					cPen.Dispose();
				}
			break;
	
			case 2:
				for(int i = y; i < y1; i++){
					int[] gradient = InterpolateColor(red1,green1,blue1,red2,green2,blue2,i,y,y1);
					Pen cPen = new Pen(Color.FromArgb(gradient[0],gradient[1],gradient[2]));
					g.DrawLine(cPen, x, i, x1, i);
					cPen.Dispose();
				}
			break;
		}
	}
	
	/// <summary>
	/// Blends each channel linearly with integer division: num = min gives the first colour and num
	/// = max the second. With red 0 to 200, min 0, max 4 and num 1 the result is (200*1 + 0*3)/4 =
	/// 50. drawGradient never passes max equal to min, because its loop is empty in that case.
	/// </summary>
	private static int[] InterpolateColor(int red1, int green1, int blue1, int red2, int green2, int blue2, int num, int min, int max) {
	    int[] ret = new int[3];
	    ret[0] = (red2 * (num - min) + red1 * (max-num)) / (max - min);
	    ret[1] = (green2 * (num - min) + green1 * (max-num)) / (max - min);
	    ret[2] = (blue2 * (num - min) + blue1 * (max-num)) / (max - min);
	    return ret;
	}

	private void SetAlertText(String txt) {
	    // The text is drawn on the next full repaint (type 1).
	    alert_text = txt;
	    Repaint(true);
	}

	private void PaintAlert(Graphics g) {
	    // A null alert text is replaced by a fixed placeholder message.
	    String text = alert_text == null ? "Нет информации" : alert_text;
	    PaintAlertText(g, text);
	}

	private void PaintAlertText(Graphics g, String text) {
	    PaintAlertDialog(g, "Информация", text);
	}

	private void PaintAlertDialog(Graphics g, string title, string txt) {
	    // The wrap width is the text's pixel width plus 10, capped at realSH - 14. When Split
	    // returns fewer than two lines, the text is wrapped in "<<_ " and " _>>" and split at '|'
	    // instead. ShowAlertMenu then builds AlertView, which draws onto g.
	    int linipat = getStringWidth(txt);
	    int strsize = linipat >= realSH - 14 ? realSH - 14 : linipat + 10;
	    string[] text = Split(txt, strsize);
	    if (text.Length < 2) {
	        text = str2array("<<_ " + txt + " _>>");
	    }
	    ShowAlertMenu(title, text, Djaz.Components.Component.CENTER, false);
	    AlertView.paint(g);
	}
	
	public static string[] Split(string LongString, int width) {
		// Uses the normal font rather than the small one.
		return Split(LongString, width, false);
	}
	
    /// <summary>
    /// Greedy word wrap by pixel width. Each step measures the segment from the current space to
    /// the next one, leading space included, and adds it to the running width while the total stays
    /// below width. When it does not fit, the text so far becomes a line. A segment wider than
    /// width on its own is cut into pieces that each fit. The remainder after the loop is always
    /// added as the last line.
    /// </summary>
    public static string[] Split(string LongString, int width, bool small) {
        string[] dummy1 = null;
        Djaz.Components.Vector lines = new Djaz.Components.Vector(1);
        int NextSpace = 0, PrevSpace = 0, PrevSplit = 0, str_stringWidth = 0, StrSize = 0;
        int t_size = LongString.Length;
        bool nezhral = true;
        while (nezhral) {
            PrevSpace = LongString.IndexOf(' ', NextSpace + 1);
            // IndexOf returns -1 when no space is left, so the end of the string becomes the last
            // boundary and the loop runs one final pass.
            if (PrevSpace <= NextSpace) {
                PrevSpace = t_size;
                nezhral = false;
            }
            if (small) {
                SizeF fn = font.SmallStringW(LongString.Substring(NextSpace, PrevSpace - NextSpace));
                str_stringWidth = (int)fn.Width;
            }
            else {
                str_stringWidth = getStringWidth(LongString.Substring(NextSpace, PrevSpace - NextSpace));
            }
            if (StrSize + str_stringWidth < width) {
                StrSize += str_stringWidth;
                NextSpace = PrevSpace;
            }
            else {
                if (PrevSplit != NextSpace) {
                    lines.addElement(LongString.Substring(PrevSplit, NextSpace - PrevSplit));
                    // The next line starts after the space where the break happened, so the space
                    // is not output. When nothing was collected yet, PrevSplit stays at NextSpace.
                    PrevSplit = NextSpace + 1;
                } else
                    PrevSplit = NextSpace;
                StrSize = str_stringWidth;
                if (str_stringWidth > width) {
	                // Hard break for an over-wide word. The end index grows one character at a
	                // time until the width is reached, then steps back one character. That chunk
	                // is output, its width is subtracted, and the process repeats until the rest
	                // fits.
	                PrevSpace = NextSpace;
	                while (StrSize > width) {
	                    str_stringWidth = 0;
	                    while (str_stringWidth < width) {
	                        PrevSpace += 1;
	                        try {
	                            if (small) {
	                                SizeF fn = font.SmallStringW(LongString.Substring(PrevSplit, PrevSpace - PrevSplit));
	                                str_stringWidth = (int)fn.Width;
	                            }
	                            else {
	                                str_stringWidth = getStringWidth(LongString.Substring(PrevSplit, PrevSpace - PrevSplit));
	                            }
	                        } catch (Exception) {
	                            // When the end index runs past the string, Substring throws. The
	                            // whole string's width is then used so the inner loop stops.
	                            str_stringWidth = getStringWidth(LongString);
	                        }
	                    }
	                    PrevSpace -= 1;
	                    if (small) {
	                        str_stringWidth = (int)font.SmallStringW(LongString.Substring(PrevSplit, PrevSpace - PrevSplit)).Width;
	                    }
	                    else {
	                        str_stringWidth = getStringWidth(LongString.Substring(PrevSplit, PrevSpace - PrevSplit));
	                    }
	                    lines.addElement(LongString.Substring(PrevSplit, PrevSpace - PrevSplit));
	                    StrSize -= str_stringWidth;
	                    NextSpace = PrevSpace;
	                    PrevSplit = PrevSpace;
	                }
	                StrSize = 0;
                } else {
                    NextSpace = PrevSpace;
                }
            }

        }
        // Whatever follows the last break, possibly the whole string, becomes the final line.
        lines.addElement(LongString.Substring(PrevSplit, t_size - PrevSplit));
        dummy1 = new String[lines.size()];
        lines.copyInto(dummy1);
        return dummy1;
    }
    
    /// <summary>
    /// Wraps space-separated bytes to a pixel width. The result is a byte[][] when type is
    /// BYTE_ARR_ARR and a String[] otherwise, so callers must cast it. A trailing space is appended
    /// so the last word is also examined.
    /// </summary>
    public static object split(byte[] buf, int width, int type) {
        int t_size = buf.Length;
        byte[] tempBuf = new byte[t_size + 1];
        Array.Copy(buf, 0, tempBuf, 0, t_size);
        tempBuf[t_size] = 32;
        t_size++;
        int nextSpace = 0;
        int prevSpace = 0;
        int strSize = 0;
        object ret;
        object dummy = new object[1];
        Djaz.Components.Vector temp = new Djaz.Components.Vector();
        for (int i = 0; i < t_size; i++) {
            if (tempBuf[i] == 32) {
                prevSpace = i - nextSpace;
                byte[] buffer = new byte[prevSpace];
                Array.Copy(tempBuf, nextSpace, buffer, 0, prevSpace);
                // While the text from the line start to this space stays under width, it is
                // remembered as the candidate line. When it reaches width, the last candidate is
                // output and scanning restarts just after the last space that fitted.
                if (getStringWidth(buffer) >= width && dummy != null) {
                    temp.addElement(dummy);
                    // With no candidate left, a single word wider than width does not trigger
                    // another output. It becomes the next candidate and ends up as a line of its
                    // own.
                    dummy = null;
                    i = nextSpace = strSize + 1;
                } else {
                    strSize = i;
                    if (type == BYTE_ARR_ARR) {
                        dummy = buffer;
                    } else {
                        dummy = ByteArrayToString(buffer);
                    }
                }
            }
        }
        if (dummy != null) {
            temp.addElement(dummy);
        }
        temp.trimToSize();
        if (type == BYTE_ARR_ARR) {
            ret = new byte[temp.size()][];
            temp.copyInto((byte[][])ret);
        } else {
            ret = new String[temp.size()];
            temp.copyInto((String[])ret);
        }
        return ret;
    }
    private byte[][] BuildEmptyBlocks(byte[] array, int width) {
        byte[][] ret = null;
        return ret;
    }

    /// <summary>
    /// Splits at CR LF pairs. CR bytes are never copied. LF ends a piece only after a CR has been
    /// seen, so a lone LF stays as data. Only text terminated by CR LF produces an entry.
    /// </summary>
    private byte[][] SplitByCrLf(byte[] array) {
        int t_size = array.Length;
        byte tmpByte;
        byte tmpFlag = 0;
        int bufferCounter = 0;
        byte[][] ret;
        byte[] chunk = new byte[t_size];
        byte[] buffer = new byte[1];
        Djaz.Components.Vector temp = new Djaz.Components.Vector();
        for (int i = 0; i < t_size; i++) {
            tmpByte = array[i];
            if (tmpByte == 13) {
                tmpFlag = 13;
            } else if (tmpByte == 10 && tmpFlag == 13) {
                buffer = new byte[bufferCounter];
                Array.Copy(chunk, 0, buffer, 0, bufferCounter);
                temp.addElement(buffer);

                bufferCounter = 0;
                tmpFlag = 0;
            } else {
                chunk[bufferCounter] = tmpByte;
                bufferCounter++;
            }
            
        }
        ret = new byte[temp.size()][];
        temp.copyInto(ret);
        return ret;
    }
    
    /// <summary>
    /// Splits at '^' (94), and the last byte always closes the final piece. "ab^cd" gives "ab" and
    /// "cd": at the second-to-last index the final byte is copied ahead, so the last piece takes
    /// bufferCounter + 1 bytes.
    /// </summary>
    private byte[][] SplitByCaret(byte[] array) {
        int t_size = array.Length;
        byte tmpByte;
        int bufferCounter = 0;
        byte[][] ret;
        byte[] chunk = new byte[t_size];
        byte[] buffer = new byte[1];
        Djaz.Components.Vector temp = new Djaz.Components.Vector();
        for (int i = 0; i < t_size; i++) {
            tmpByte = array[i];
            if (tmpByte == 94 || i == t_size - 1) {
                buffer = new byte[bufferCounter + (i == t_size - 1 ? 1 : 0)];
                Array.Copy(chunk, 0, buffer, 0, bufferCounter + (i == t_size - 1 ? 1 : 0));
                temp.addElement(buffer);

                bufferCounter = 0;
            } else {
                chunk[bufferCounter] = tmpByte;
                if (i == t_size - 2) {
                    chunk[bufferCounter + 1] = array[t_size - 1];
                }
                bufferCounter++;
            }
            
        }
        ret = new byte[temp.size()][];
        temp.copyInto(ret);
        return ret;
    }
	
	///<summary>
	/// Устанавливает дополнительно поля отображения для текущего шрифта 
	///</summary> 
    ///<param name="x">координата X</param>
    ///<param name="y">координата Y</param>
    ///<param name="w">ширина</param>
    ///<param name="h">высота</param>
	///<returns>
	///void
	///</returns>
	public static void setClip(int x, int y, int w, int h) {
		font.setClip(x, y, w, h);
	}
	
    ///<param name="g">Графическое окружение Graphics</param>
    ///<param name="buff">Текст для отображения</param>
    ///<param name="posX">X координата отображения</param>
    ///<param name="posY">Y координата отображения</param>
    ///<param name="drawBrush">Цвет формата</param>
	///<returns>
	///void
	///</returns>
	public static void drawString(Graphics g, String buff, int posX, int posY, SolidBrush drawBrush) {
		// The string is converted to Windows-1251 bytes first, because the font draws code-page
		// bytes.
		drawString(g, FONTencode(buff), posX, posY, drawBrush);
	}
	
    ///<param name="g">Графическое окружение Graphics</param>
    ///<param name="posX">X координата отображения</param>
    ///<param name="posY">Y координата отображения</param>
    ///<param name="drawBrush">Цвет формата</param>
	///<returns>
	///void
	///</returns>
	public static void drawString(Graphics g, byte[] buff, int posX, int posY, SolidBrush drawBrush) {
		font.drawString(g, buff, posX, posY, drawBrush);
	}

	///<summary>
	///Получение ширины строки.
	///</summary>
    ///<param name="buff">Строка</param>
	///<returns>
	///int - Ширина строки
	///</returns>
	public static int getStringWidth(byte[] buff) {
		return font.stringWidth(buff);
	}
	
	///<summary>
	///Получение ширины буквы.
	///</summary>
    ///<param name="ch">Буква</param>
	///<returns>
	///int - Ширина буквы
	///</returns>
	public static int getCharWidth(char ch) {
		return font.CharWidth(ch);
	}

	///<summary>
	///Получение ширины строки.
	///</summary>
    ///<param name="buff">Строка</param>
	///<returns>
	///int - Ширина строки
	///</returns>
	public static int getStringWidth(String buff) {
		return font.stringWidth(buff);
	}
	
	///<summary>
	///Получение максимальной ширины строки из массива строк
	///</summary>
    ///<param name="str">Массив строк</param>
	///<returns>
	///int - Максимальная ширина
	///</returns>
	public static int getMaxWidth(String[] str) {
		// The widest entry in pixels; an empty array gives 0.
		int width = 0;
		int length = str.Length;
		for (int i = 0; i < length; ++i) {
			width = Math.Max(getStringWidth(str[i]), width);
		}
		return width;
	}
	
	/// <summary>
	/// One "date|status|shift|0|" record for each of the _Size channels, each ending in '|'.
	/// SaveRecord(2) stores this as "data2".
	/// </summary>
	private String SerializeChannelStatus() {
	    string ret = "";
	    for (int y = 0; y < _Size; ++y) {
	        ret += _Date[y];
	        ret += '|';
	        ret += _Status[y];
	        ret += '|';
	        ret += _TimeShift[y];
	        ret += '|';
	        ret += "0";
	        ret += '|';
	    }
	    return ret;
	}

	/// <summary>
	/// One "name|id|" record for each channel; SaveRecord(6) stores this as "gidde".
	/// </summary>
	private String SerializeChannelNames() {
	    string ret = "";
	    for (int y = 0; y < _Size; ++y) {
	        ret += _Name[y];
	        ret += '|';
	        ret += ChannelId[y];
	        ret += '|';
	    }
	    return ret;
	}
	/// <summary>
	/// A null selection gives an empty string. _Selected_ID is read at the same indexes, so it must
	/// be at least as long as _Selected.
	/// </summary>
	private String SerializeSelection() {
	    string ret = "";
	    for (int y = 0; _Selected != null && y < _Selected.Length; ++y) {
	        ret += _Selected[y];
	        ret += '|';
	        ret += _Selected_ID[y];
	        ret += '|';
	    }
	    return ret;
	}
	/// <summary>
	/// Each favorite's ints are joined with '|' and a trailing '|', and the records are placed back
	/// to back with no other marker between them.
	/// </summary>
	private string SerializeFavorites() {
		string ret = "";
		int length = _FavoriteCode.Length;
		for (int j = 0; j < length; j++) {
			string tmp = JoinIntsWithSeparator(_FavoriteCode[j], '|');
			ret += tmp;
		}
		return ret;
	}
	/// <summary>
	/// The record ids match the *_REC constants. Id 5 (KEYS_REC) and unknown ids do nothing. For id
	/// 1, several option fields are refreshed from live values first: index 0 gets menu_line with
	/// negatives stored as 0, 3 the news id, 4 the traffic total, 8 is reset to "0" and 11 gets the
	/// date type. Null favorites or searches delete their file instead of writing it.
	/// </summary>
	public void SaveRecord(int recordID) {
		switch (recordID) {
			case 1: {
				option[0] = ((menu_line < 0)?0:menu_line).ToString();
				option[3] = newsID.ToString();
				option[4] = (total_traff + traff).ToString();
				option[8] = "0";
				option[11] = date_type.ToString();
				WriteSaveFile("option", JoinWithSeparator(option, '|'));
				break;
			}
			case 2: {
				WriteSaveFile("data2", SerializeChannelStatus());
				break;
			}
			case 3: {
				if (_FavoriteCode != null) {
					WriteSaveFile("favorit", SerializeFavorites());
				} else {
					FileStore.getInstance().delete_File("favorit");
				}
				break;
			}
			case 4: {
				if (search_memory != null) {
					WriteSaveFile("searches", JoinWithSeparator(search_memory, '|'));
				} else {
					FileStore.getInstance().delete_File("searches");
				}
				break;
			}
			case 6:{
				WriteSaveFile("gidde", SerializeChannelNames());
				WriteSaveFile("seldde", SerializeSelection());
				break;
			}
		}
	}
	
	private void WriteSaveFile(string name, string mydata) {
		FileStore.getInstance().save_File(name, mydata);
	}

	///<summary>
	///Чтение данных из файла
	///</summary>
    ///<param name="name">Имя сохраняемого ресурса</param>
	///<returns>
	///byte[] - Массив байт представляющий записанные данные в ресурсе
	///</returns>
	public byte[] restoree(String name) {
		// Reads the whole file from the Logo folder under the home path into memory, using the
		// shared DataStream field. It returns null when the file does not exist.
		String buffer = FileStore.getInstance().GetHomePath() + "/Logo/"+ name;
		if (File.Exists(buffer)) {
			DataStream = File.OpenRead(buffer);
			int length = (int) DataStream.Length;
			byte[] data = new byte[length];
			DataStream.Read(data, 0, length);
			DataStream.Close();
			return data;
		}
		return null;
	}
	/// <summary>
	/// Keeps every favorite whose element [1] differs from chanel. When none remain the list
	/// becomes null, and SaveRecord(3) turns that into deleting the file.
	/// </summary>
	public void ClearFavorite(int chanel) {
		Djaz.Components.Vector _temp = new Djaz.Components.Vector();
		int size = 0;
		if(_FavoriteCode != null){
			size = _FavoriteCode.Length;	
			for(int i=0; i<size; i++){
				int[] buf = _FavoriteCode[i];
				if(buf[1] != chanel){
					_temp.addElement(buf);
				}
			}
		}
		size = _temp.size();
		if(size > 0){
			_FavoriteCode = new int[size][];
			_temp.copyInto(_FavoriteCode);
		} else {
			_FavoriteCode = null;
		}
	}
	
	
	///<summary>
	///Разбивает массив байтов на части по разделительному символу
	///</summary>
    ///<param name="buff">исходный массив байтов</param>
    ///<param name="ch">Разделительный символ</param>
	///<returns>
	///byte[][] - двухмерный массив байтов преобразованных по разделительному символу
	///</returns>
	public byte[][] ByteArr2ByteArr(byte[] buff, char ch) {
		// One piece per occurrence of ch. The scan starts at index 1, so buff[0] acts as a leading
		// separator. Each piece runs to the next ch, and the last piece also includes the final
		// byte. "|ab|cd" has count 2 and gives "ab" and "cd".
		int count = CountByteChar(buff, ch);
		int length = buff.Length;
		int b = 1;
		int f = 0;
		int len = 0;
		byte[][] ret = new byte[count][];
		for(int i=1;i < length;++i){
			if(buff[i] == ch || i == length - 1){
				len = i - b + (i == length - 1?1:0);
				ret[f] = new byte[len];
				Array.Copy(buff, b, ret[f], 0, len);
				++f;
				b = i + 1;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Formats signed minutes as sign, two-digit hours and two-digit minutes: -210 gives "-0330"
	/// and 0 gives "+0000".
	/// </summary>
	private String FormatUtcOffset(int even) {
		string event1 = even >= 0?"+":"-";
		even = Math.Abs(even);
		int h = even / 60;
		int m = even - h * 60;
		string mh = h < 10?"0"+h:""+h;
		string mm = m < 10?"" + "0"+m:""+m;
		return event1 + mh + mm;
	}
	
	///<summary>
	///Расчитывает количество байт заданного символа в заданном массиве байтов buff
	///</summary>
    ///<param name="buff">Исходный массив байтов</param>
    ///<param name="c">Символ, который нужно найти</param>
	///<returns>
	///int - Количество вхождений байта c в массив байтов buff
	///</returns>
    private int CountByteChar(byte[] buff, char c) {
        int cm = 0;
        for (int length = buff.Length, i = 0; i < length; ++i) {
            // Each byte is compared with the char's code, so only characters below 256 can ever
            // match.
            if (buff[i] == c) {
                cm++;
            }
        }
        return cm;
    }

	private static int CountPipes(char[] str_buff) {
		int len = str_buff.Length;
		int j = 0;
		for(int i=0;i < len;i++){
			if(str_buff[i] == '|'){
				j++;
			}
		}
		return j;
	}

	public int get_lenn(String str) {
		// Counts the '|' characters in the string.
		return CountPipes(str.ToCharArray());
	}
	/// <summary>
	/// Reverses JoinWithSeparator. Null or empty input gives an empty array, a single trailing '|'
	/// is dropped and inner empty fields are kept. "a|b|" gives {"a","b"} and "a||b" gives
	/// {"a","","b"}.
	/// </summary>
	public static string[] str2array(string s) {
		if (s == null || s.Length == 0)
			return new string[0];
		string[] parts = s.Split('|');
		if (s.EndsWith("|")) {
			string[] items = new string[parts.Length - 1];
			Array.Copy(parts, items, items.Length);
			return items;
		}
		return parts;
	}
	public int[] strArray2IntArray(string[] str) {
		int length = str.Length;
		int[] buf = new int[length];
		for(int i=0; i<length;++i){
			// int.Parse throws on any element that is not a plain integer.
			buf[i] = int.Parse(str[i]);
		}
		return buf;
	}

    /// <summary>
    /// Every element is followed by the separator, including the last one, so {"a","b"} becomes
    /// "a|b|". str2array drops that trailing separator when reading back.
    /// </summary>
    private string JoinWithSeparator(string[] buf, char splitlet) {
		string ret = "";
		for (int length = buf.Length, i = 0; i < length; ++i) {
            ret += buf[i];
            ret = ret + splitlet;
        }
        return ret;
    }
	
    private string JoinIntsWithSeparator(int[] buf, char splitlet) {
		string ret = "";
		for (int length = buf.Length, i = 0; i < length; ++i) {
            ret += buf[i].ToString();
            ret = ret + splitlet;
        }
        return ret;
    }
    public static byte[] FONTencode(string text) {
        // Text is encoded as UTF-8 and then converted to code page 1251. Characters that 1251
        // cannot represent are replaced by the encoding's fallback character.
        byte[] returnBytes = utf8.GetBytes(text);
        return System.Text.Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1251), returnBytes);
    } 
    
    public static string ByteArrayToString(byte[] bytes){
		// The reverse of FONTencode: the 1251 bytes are converted to UTF-8 and then decoded.
		bytes = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8, bytes);
		return utf8.GetString(bytes, 0, bytes.Length);
    }
	}
}

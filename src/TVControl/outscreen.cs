/*
 * Main declaration of the full-screen form. It holds the state constants, screen metrics, channel
 * and schedule buffers and the flags that the timer logic reads, plus a lazily created shared
 * instance. The constructor sizes the form to the primary screen and picks an icon size tier from
 * the resolution. The first activation loads labels and channel state and opens the start screen.
 * Later deactivations close menus and stop the timer, and resizing rebuilds the layout bitmaps and
 * re-enters the current state. The Start* methods each set WorkKind and progress, then StartWorker
 * frees images and runs All_Process on a new thread.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing.Text;
using System.Threading;
using Microsoft.Drawing;
using Djaz.Components;
using App.Menus;
using Launcher;


namespace TVControl
{
    public partial class outscreen : System.Windows.Forms.Form
    {

        /// <summary>
        /// Holds one State* or Menu* value. Every Menu* value lies inside MenuMask (0xFFF) and
        /// every State* value is a higher bit, so (CurrentState &amp; MenuMask) &gt; 0 means a menu
        /// is open.
        /// </summary>
        private int CurrentState;
        /// <summary>
        /// One of CanvasMenu, CanvasAlert or CanvasScreen; ScreenRefresh scrolls and shadows the
        /// matching canvas object.
        /// </summary>
        private int ActiveCanvas;

        /// <summary>
        /// Each state is its own single bit from 0x1000 upward, above every menu bit; StateNone is
        /// 0.
        /// </summary>
        private const int StateChannelLoad = 0x1000;
        private const int StateBit13 = 0x2000;
        private const int StateChannelDay = 0x4000;
        private const int StateSearchEntry = 0x8000;
        private const int StateAlert = 0x10000;
        private const int StateHotKeys = 0x20000;
        private const int StateDescription = 0x40000;
        private const int StateHelp = 0x80000;
        private const int StateSearchResults = 0x100000;
        private const int StateNowOnAir = 0x200000;
        private const int StateAbout = 0x400000;
        private const int StateChannelList = 0x800000;
        private const int StateDownload = 0x1000000;
        private const int StateFavorites = 0x2000000;
        private const int StateTraffic = 0x4000000;
        private const int StateSettings = 0x8000000;
        private const int StateChannelEdit = 0x10000000;
        private const int StateNews = 0x20000000;
        private const int StateSelectedChannels = 0x40000000;
        private const int StateNone = 0x0;
        /// <summary>
        /// Twelve single-bit menu values from 0x1 to 0x800, all covered by MenuMask.
        /// </summary>
        private const int MenuChannels = 0x1;
        private const int MenuMain = 0x2;
        private const int MenuView = 0x4;
        private const int MenuLoad = 0x8;
        private const int MenuSettings = 0x10;
        private const int MenuHelp = 0x20;
        private const int MenuChannelList = 0x40;
        private const int MenuService = 0x80;
        private const int MenuSettingsSave = 0x100;
        private const int MenuSearch = 0x200;
        private const int MenuSearchHistory = 0x400;
        private const int MenuProgram = 0x800;
        /// <summary>
        /// Canvas selectors compared with ActiveCanvas.
        /// </summary>
        private const int CanvasMenu = 0x1;
        private const int CanvasAlert = 0x2;
        private const int CanvasScreen = 0x4;

        /// <summary>
        /// Set from the primary screen bounds in the constructor and again in OnResize, together
        /// with realSH and realVS.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;
        // real screen width, height
        public static int realVS;
        public static int realSH;


        // COMPONENT'S CONSTANTS FOR STATUS
        public const int COMPONENT_UNSELECT = 0;
        /// <summary>
        /// _Status entries are written as the bare numbers. PrepareChannels drops 2 to 1 when the
        /// channel's file is missing, OpenChannel reads the file only for 2, and ParseProgramData
        /// writes 4 when no current day is left.
        /// </summary>
        public const int COMPONENT_SELECT = 1;
        public const int COMPONENT_LOADED = 2;
        public const int COMPONENT_ERROR = 3;
        public const int COMPONENT_AGING = 4;

        /// <summary>
        /// Request kinds for current_request.
        /// </summary>
        public const int PROGRAM_REQUEST = 0;
        public const int NEWS_REQUEST = 1;
        public const int ONE_PROGRAM_REQUEST = 3;
        public const int LIST_REQUEST = 4;
        public const int ICON_REQUEST = 5;

        /// <summary>
        /// Ids accepted by SaveRecord. KEYS_REC has no case there, so saving it writes nothing.
        /// </summary>
        public const int OPTION_REC = 1;
        public const int CHAN_REC = 2;
        public const int FAVORITE_REC = 3;
        public const int SEARCH_REC = 4;
        public const int KEYS_REC = 5;
        public const int CHAN_NAME_ID_REC = 6;

        /// <summary>
        /// Status-bar strips rebuilt at the current width by InitializeLayout.
        /// </summary>
        public static Image BarRightImage;
        public static Image BarLeftImage;
        public static Image ProgressImage;



        public int current_platform;
        // current request at server
        public int current_request;

        /// <summary>
        /// Pipe-separated settings saved by SaveRecord(1). Index 2 holds the zone text matched by
        /// InitTimeLabels, 5 the global shift in minutes used by ParseProgramData, 10 the start
        /// mode and 21 the tray-icon switch.
        /// </summary>
        public string[] option;

        private bool HasPendingUpdate;
        private bool IsDownloadCancelled;
        private bool IsReordered;

        // menu's line number
        public int menu_line;

        public int date_type;

        public int total_traff;
        public int traff;
        public int newsID;


        /// <summary>
        /// The clock colon blinks only while this is 0.
        /// </summary>
        private int HotKeyMode;

        private string SearchFieldText;


        public static int LineHeight;
        public static int MenuLineHeight;

        public static int FavWidth;
        public static int TransWidth;

        // screen height for anons screen
        public int screenVS;
        // screen height for allert
        public int Alert_screenVS;

        public int AllTimeShift;
        /// <summary>
        /// TimeTicks and TimeText form getTime's one-minute cache.
        /// </summary>
        private long TimeTicks;

        private String TimeText;
        private String SearchHistoryText;

        // main font
        public static NativeFont font;

        // date format
        public static DateFormat dateFormat;

        /// <summary>
        /// One of the Work* constants. It must be set before StartWorker, which chooses the thread
        /// priority from it, and ParseProgramData uses it to pick the target buffers.
        /// </summary>
        private int WorkKind;

        // REQUEST VARIABLES
        private int FavoriteDayColumn;

        /// <summary>
        /// Selected day page, moved by one per slide in scrooling. PageIndex records the last day
        /// that ParseProgramData stored.
        /// </summary>
        private int SelectionIndex;
        private int PageIndex;
        /// <summary>
        /// Baseline for every delayed action in ScreenRefresh, including key repeat, repaint,
        /// focus, spinner and hold.
        /// </summary>
        private long LastUpdateTicks;
        private byte[][] ProgramTexts;
        private int[][] ProgramCodes;
        private byte[] DescriptionBytes;
        private int[] FavoriteChannels;

        private Djaz.Components.Vector EntryTexts;

        private Djaz.Components.Vector EntryCodes;
        /// <summary>
        /// Decoded file bytes produced by LoadChannelProgram.
        /// </summary>
        private byte[] ProgramBuffer;
        public byte[][] news_text;
        private bool IsMainMenu;
        private bool IsNothingFound;
        private bool IsFavoritesMissing;

        public bool new_news;

        /// <summary>
        /// While true, the clock colon does not blink.
        /// </summary>
        private bool IsFavoritesEmpty;
        public bool allert_no_prog;
        public bool allert_no_prog_buff;
        public bool security_reminder;
        private int SearchScope;
        private bool IsTodayOnly;
        private bool IsSearchFound;
        private String SearchText;
        private int MainMenuIndex;
        private int SelectedMenuLine;
        private int SavedMainMenuIndex;

        public bool main_menu_opened;

        private int SavedBodyOffset;
        private int SavedFocus;
        private int SavedFocusIndex;
        private int ReturnState;
        private int PreviousReturnState;

        private int SavedPageIndex;
        private bool IsRestoringFocus;
        private bool IsProgramRequested;

        private bool IsLoadingChannel;

        private bool IsFontChanged;
        private bool IsSelectingAll;

        public static int statusBarHeight;

        // Main screen
        private ScreenCanvas CurrentScreen;

        // Menu screen
        private MenuCanvas CurrentMenu;

        // Allerst screen
        private AlertCanvas AlertView;

        private bool[] ChannelChecks;

        private bool IsInitialized;

        // switchers
        private Switcher DateTypeSwitcher;
        private Switcher NextCountSwitch;
        private Switcher ShiftHourSwitch;
        private Switcher ShiftMinuteSwitch;
        private Switcher ZoneHourSwitch;
        private Switcher ZoneMinuteSwitch;
        private Switcher FontSwitcher;
        private Switcher FontSizeSwitch;
        private Switcher StartModeSwitch;
        private Switcher ReminderLeadSwitch;
        private Switcher ChannelMenuSwitch;

        private String[] HourLabels;
        private String[] MinuteLabels;

        private int HourIndex;
        private int MinuteIndex;

        // checkboxes
        private Checkbox FavoriteCheck;
        private Checkbox TodayOnlyCheck;
        private Checkbox DescriptionsCheck;
        private Checkbox BoldCheck;
        private Checkbox SmoothScrollCheck;
        private Checkbox TrayIconCheck;

        // butons
        private Buttons LoadChannelButton;
        private Buttons LoadAllButton;

        // text fields
        public TextField TextField;

        /// <summary>
        /// True while a tick runs scroll or slide work; key repeat waits until it is false.
        /// </summary>
        private bool IsWorking;

        // tray icon
        private NotifyIcon TrayIcon;

        public static int iconH;

        // ICON's SIZE (width or height)
        public int icon_size;
        public int icon_p;


        private bool IsDeactivated;
        private System.Threading.Thread WorkerThread;
        private int LeftKeyWidth;
        private int RightKeyWidth;
        private int MiddleKeyWidth;
        private System.Drawing.Bitmap ScreenBuffer;
        public static System.Drawing.Bitmap menu_buffer_screen;
        private System.Drawing.Bitmap ShadowImage;
        /// <summary>
        /// Before and after images of a page slide. They are allocated in scrooling and disposed by
        /// ReleaseImages.
        /// </summary>
        private System.Drawing.Image SlideFromImage;
        private System.Drawing.Image SlideToImage;
        private int SlideFromX;
        private int SlideToX;

        private int[] ShadowPosition;
        private int MenuBufferState;

        public static System.Drawing.Graphics sg_menu_buffer_screen;
        public static System.Drawing.Graphics CopyGraphics;
        public static bool main_menu_flag;
        public static bool context_menu_flag;


        private bool IsMenuBackdropDue;
        private int[] SpinOffsetX;
        private int[] SpinOffsetY;
        /// <summary>
        /// Spinner frame, started at -2 by ScreenRefresh and advanced every 80 ms while IsSpinning.
        /// </summary>
        private int SpinFrame;

        private bool IsSpinPending;
        private long SpinDelay;

        // торчащие шарики
        public static System.Drawing.Image ball;

        // курсор в меню
        public System.Drawing.Image menu_select;

        // длина курсора в меню
        public int menu_select_width;

        private System.Drawing.Image LoadScreenBack;
        private char CursorChar;
        private char[] CharLines;
        private int CursorWidth;
        private int CharScreenY;
        private bool CharScreenPending;
        private AlertCanvas AlertBackView;
        private MenuCanvas MenuBackView;
        private ScreenCanvas PendingScreen;
        private bool IsGoToDate;
        private int PointerY;
        private int PointerX;
        private int MoveStartY;
        private int MoveStartX;
        private int DragDirection;
        private int MoveCount;
        private bool IsSwipeHandled;

        // pointer for realise way to select item in the list by move mouse
        public bool dragged;

        private int PressedSoftKey;
        private int PointerHit;
        private bool IsKeyDown;
        private bool IsKeyReleased;
        private bool IsSpinning;
        private bool IsJoyReleased;
        private bool IsDescriptionClosed;
        private int GoToTime;
        private int GoToDate;
        private String ErrorMessage;
        private String RejectedText;
        private bool IsErrorShown;

        private bool IsDownloadInterrupted;

        private String IconsUrl;
        private byte[] SaveBuffer;
        private ProgressBar ProgressView;
        private System.IO.FileStream DataStream;
        private bool IsHotKeysShown;
        private bool IsHotKeysPending;
        private bool IsHoldPending;
        private long HoldDelay;

        private bool IsRepaintPending;

        private long RepaintDelay;


        private bool IsPaintFocusPending;

        private long PaintFocusDelay;
        public int RefrX;
        public int RefrX1;
        public int RefrY;
        public int RefrY1;
        /// <summary>
        /// Rectangle invalidated by ServiseRepaint on the alert and menu canvases; Set_Anons_Pos
        /// sets it.
        /// </summary>
        private System.Drawing.Rectangle RefreshRect;
        private bool IsColonHidden;
        private long ColonTicks;
        private long SpinFrameTicks;

        private int RepeatKey;

        private bool IsKeyRepeating;

        private bool IsSpinFrameDue;
        /// <summary>
        /// Single shared tick source. Refreshing creates it, OnDeactivate disables it and
        /// OnActivated re-enables it.
        /// </summary>
        public static System.Windows.Forms.Timer aTimer;
        private bool IsNowOnAirTimed;
        private long NowOnAirTicks;
        /// <summary>
        /// Pixels per tick for the slide, 20% of the screen width, which is set in scrooling.
        /// </summary>
        private int SlideStep;
        private int SlideOffset;
        private bool IsSlideShown;
        private int SlideDirection;
        private bool IsSliding;

        private bool IsSlideDone;
        private bool IsSlideSettling;
        private System.Drawing.Graphics SlideGraphics;
        private long SlideTicks;

        // сообщение с alert
        public static String alert_text;


        // ОБЪЯВЛЕНИЕ ПЕРЕМЕННЫХ ТРАНСЛЯЦИИ

        public int[] _Index;
        public static string[] _Name;
        // идентификаторы каналов
        public int[] ChannelId;
        public String[] _Date;
        // флаги, указывающие на наличие расписания
        public int[] _Status;
        // смещение времени
        public int[] _TimeShift;
        // размерность списка каналов
        public int _Size;
        // содержит id выбранных каналов
        public int[] _Selected;
        public int[] _Selected_ID;
        public System.Collections.Hashtable _Selected_ICON;

        // ===============================
        // BUFFER
        // ===============================

        public int _Current_Channel;

        // номер текущего канала
        public int _Current_Procces_Channel;

        /// <summary>
        /// Day arrays for channel-day work. Each _CH_Program[day] holds entries that begin with
        /// "HH:MM", and _CH_Date holds the matching day numbers. The _tmp pair below receives the
        /// other work kinds.
        /// </summary>
        public int[] _CH_Date;
        // программа текущего канала
        public byte[][][] _CH_Program;

        // ===============================
        // BUFFER FAVORITE
        // ===============================

        public int[][] _FavoriteCode;
        public int[] _Favorite_CH_Date;
        public byte[][][] _Favorite_CH_Program;
        public int[][][] _Favorite_CH_Code;

        public int[][] _ReminderCode;


        // ===============================
        // ПЕРЕМЕННЫЕ ДЛЯ ПЕРВОНАЧАЛЬНОЙ ИНИЦИАЛИЗАЦИИ
        // ОФОРМЛЕНИЯ
        // ===============================

        public static Image anons_icon;
        public static Image favorite_icon;
        public static Image reminder_icon;

        public int[] _CH_Date_tmp;
        public byte[][][] _CH_Program_tmp;

        private int StoredBlockType;

        private int InflatePos;
        private int BitBuffer;

        /// <summary>
        /// WorkKind values; WorkDownload gets normal thread priority and the others below normal.
        /// </summary>
        private const int WorkChannelDay = 0;
        private const int WorkNowOnAir = 1;
        private const int WorkSearch = 2;
        private const int WorkFavorites = 3;
        private const int WorkDownload = 4;
        private const int WorkDone = 0x5;
        private int BitCount;

        /// <summary>
        /// Windows CE coredll imports. LoadIcon with GetModuleHandle(null) loads the tray icon from
        /// the running module.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "ShowWindow", CharSet = CharSet.Auto)]
        private static extern Boolean ShowWindow(IntPtr p0, Int32 p1);

        [DllImport("coredll.dll", EntryPoint = "EnableWindow", CharSet = CharSet.Auto)]
        private static extern Boolean EnableWindow(IntPtr p0, Boolean p1);

        [DllImport("coredll.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(String p0, String p1);

        [DllImport("coredll.dll", EntryPoint = "LoadIcon")]
        internal static extern IntPtr LoadIcon(IntPtr p0, String p1);

        [DllImport("coredll.dll", EntryPoint = "GetModuleHandle")]
        internal static extern IntPtr GetModuleHandle(String p0);

        private int ProgressValue;

        private bool IsLoadingPrograms;
        private int ProgressMax;

        private bool IsDayReady;



        #region Singleton

        /// <summary>
        /// Created on the first getInstance call and returned on every later one.
        /// </summary>
        private static outscreen Instance;

        public static outscreen getInstance()
        {
            if (Instance == null)
            {
                Instance = new outscreen();
            }
            return Instance;
        }

        #endregion Singleton


        /// <summary>
        /// 4095 is 0xFFF, exactly the twelve Menu* bits.
        /// </summary>
        private int MenuMask = 4095;

        /// <summary>
        /// Field initializers like these run before the constructor body, so the resource strings
        /// are loaded by then.
        /// </summary>
        private String[] MenuTitles = { ResourceLoader.LoadEmbeddedString(1520), ResourceLoader.LoadEmbeddedString(1552) };
        public String AppVersion = ResourceLoader.LoadEmbeddedString(1572);
        private String HotKeyText = "";

        public String menuSeSTR = ResourceLoader.LoadEmbeddedString(1582);
        /// <summary>
        /// Seven flags, the first five true.
        /// </summary>
        public bool[] menuSe_STR = { true, true, true, true, true, false, false };
        public String vibmenuSTR = ResourceLoader.LoadEmbeddedString(1702);
        public String loadmenuSTR = ResourceLoader.LoadEmbeddedString(1764);
        public String setingmenuSTR = ResourceLoader.LoadEmbeddedString(1834);
        public String helpmenuSTR = ResourceLoader.LoadEmbeddedString(1922);
        public String chanelsmenuSTR = ResourceLoader.LoadEmbeddedString(1988);
        public String servisemenuSTR = ResourceLoader.LoadEmbeddedString(2118);
        public String seting_menuSTR = ResourceLoader.LoadEmbeddedString(2196);
        public String search_menuSTR = ResourceLoader.LoadEmbeddedString(2234);

        public String help_key = ResourceLoader.LoadEmbeddedString(2264);
        public String hot_pound_key = ResourceLoader.LoadEmbeddedString(2524);
        public String hot_star_key = ResourceLoader.LoadEmbeddedString(2664);

        private bool IsBuilding = true;
        private int FavoriteChannelColumn = 1;
        private String DateFormats = ResourceLoader.LoadEmbeddedString(2778);
        private String FontSizes = ResourceLoader.LoadEmbeddedString(2984);
        private String ReminderLeadTimes = ResourceLoader.LoadEmbeddedString(3198);

        public int[] reminder_pre_timei = { 0, 1, 2, 3, 4, 5, 10, 15, 30, 60, 120 };

        private String StartModes = ResourceLoader.LoadEmbeddedString(3456);
        private String ChannelMenuStyles = ResourceLoader.LoadEmbeddedString(3554);
        private String EmptyLabel = "";
        private String[] TrafficLabels = { ResourceLoader.LoadEmbeddedString(3594), "", ResourceLoader.LoadEmbeddedString(3632), "", ResourceLoader.LoadEmbeddedString(3662), "" };
        private String LeftKeyText = ResourceLoader.LoadEmbeddedString(3696);
        private String RightKeyText = ResourceLoader.LoadEmbeddedString(3710);
        private int DragThreshold = 20;
        private int DragStep = 7;
        private int SwipeMoves = 8;
        private bool IsFirstMove = true;
        private bool IsOutsideMenu = true;
        private String SavingText = ResourceLoader.LoadEmbeddedString(3726);
        private String LoadingText = ResourceLoader.LoadEmbeddedString(3762);
        private String ConnectingText = ResourceLoader.LoadEmbeddedString(3784);
        private String ProgramUrl = ResourceLoader.LoadEmbeddedString(3808);
        private String NewsUrl = ResourceLoader.LoadEmbeddedString(3866);
        private String ListUrl = ResourceLoader.LoadEmbeddedString(3938);
        /// <summary>
        /// -1 means no repaint is pending; any value of 0 or more makes the next tick call Refresh
        /// and reset it.
        /// </summary>
        public int RefrType = -1;
        /// <summary>
        /// Values for SlideDirection; scrooling moves forward only for SlideRight.
        /// </summary>
        private int SlideLeft = 1;
        private int SlideRight = 2;
        /// <summary>
        /// The same bit values as the gzip header flag byte: header CRC, extra field, file name and
        /// comment.
        /// </summary>
        private int FlagHeaderCrc = 2;
        private int FlagExtra = 4;
        private int FlagName = 8;
        private int FlagComment = 16;
        /// <summary>
        /// 2 is the DEFLATE block type for dynamic Huffman codes, and 256 is the DEFLATE
        /// end-of-block symbol.
        /// </summary>
        private int DynamicBlockType = 2;
        private int MaxCodeBits = 16;
        private int MaxLiteralCode = 287;
        private int MaxDistanceCode = 31;
        private int MaxCodeLengthCode = 18;
        private int EndOfBlock = 256;
        /// <summary>
        /// DEFLATE length symbols 257 upward: extra bits and base lengths by symbol. 99 marks the
        /// two unused symbols after 285, whose base length is 258.
        /// </summary>
        private int[] LengthExtraBits = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0, 99, 99 };
        private int[] LengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258, 0, 0 };
        /// <summary>
        /// DEFLATE distance codes 0 to 29: extra bits and base distances.
        /// </summary>
        private int[] DistanceExtraBits = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };
        private int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };

        // rearrange code lengths
        private int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
        private String ProgressText = "";
        /// <summary>
        /// Progress maximum used when opening a channel from its stored file.
        /// </summary>
        private int DayProgressMax = 13;

        /// <summary>
        /// Sets up a maximized, borderless-menu form at the primary screen size and chooses the
        /// icon tier. Both height and width must be under each limit: 240x320 fails the first two
        /// tiers (width not below 240) and gets 48-pixel icons. Anything at or above 480 wide or
        /// 640 high gets 64.
        /// </summary>
        public outscreen()
        {
            base.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ControlBox = false;
            this.Menu = null;

            Rectangle VS_VU = Screen.PrimaryScreen.Bounds;
            realVS = ScreenHeight = VS_VU.Height;
            realSH = ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
            this.ClientSize = new System.Drawing.Size(ScreenWidth, ScreenHeight);
            this.Name = ResourceLoader.LoadEmbeddedString(4002);
            this.Text = ResourceLoader.LoadEmbeddedString(4024);
            base.ResumeLayout(false);


            if (ScreenHeight < 320 && ScreenWidth < 240)
            {
                this.IconsUrl = ResourceLoader.LoadEmbeddedString(4046);
                icon_size = 24;
                icon_p = 4;
            }
            else if (ScreenHeight < 400 && ScreenWidth < 240)
            {
                this.IconsUrl = ResourceLoader.LoadEmbeddedString(4124);
                icon_size = 32;
                icon_p = 6;
            }
            else if (ScreenHeight < 640 && ScreenWidth < 480)
            {
                this.IconsUrl = ResourceLoader.LoadEmbeddedString(4202);
                icon_size = 48;
                icon_p = 8;
            }
            else
            {
                this.IconsUrl = ResourceLoader.LoadEmbeddedString(4280);
                icon_size = 64;
                icon_p = 10;
            }
        }



        protected override void OnResize(System.EventArgs e)
        {
            // Nothing is rebuilt before the first activation has initialized the form.
            if (IsInitialized)
            {
                Rectangle VS_VU = Screen.PrimaryScreen.Bounds;
                realVS = ScreenHeight = VS_VU.Height;
                realSH = ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
                // Rebuilds layout bitmaps for the new size. The cached canvases and buffers are
                // then dropped so ChangeState re-creates them at the new dimensions.
                InitializeLayout();

                CurrentScreen = null;
                menu_buffer_screen = null;
                ScreenBuffer = null;

                ChangeState(CurrentState);

                // An open menu is closed, and an open description is dismissed with the joystick
                // key, after the current state has been rebuilt.
                if ((CurrentState & MenuMask) > 0)
                {
                    // modal
                    GoBack();
                }
                if (CurrentState == StateDescription)
                {
                    Key(JOY_KEY);
                }
                Repaint();
            }
        }

        public void InitializeLayout()
        {
            this.screenVS = (realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14) / MenuLineHeight * MenuLineHeight + MenuCanvas.MenuTopLineHeight;
            this.Alert_screenVS = (realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14) / LineHeight * LineHeight + AlertCanvas.MenuTopLineHeight;

            // RESIZABLE TOPLINE
            ScreenCanvas.TopLine1Gradient = new System.Drawing.Bitmap(ScreenWidth, ScreenCanvas.TopLine1Height, PixelFormat.Format32bppRgb);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(ScreenCanvas.TopLine1Gradient);
            // horvert 2 gives a top-to-bottom blend across the full width.
            drawGradient(g, 0, 0, ScreenWidth, ScreenCanvas.TopLine1Height, Style.TOPLINE_GR1_COLOR, Style.TOPLINE_GR2_COLOR, 2);

            ScreenCanvas.TopLine2Gradient = new System.Drawing.Bitmap(ScreenWidth, ScreenCanvas.TopLine2Height, PixelFormat.Format32bppRgb);
            g = System.Drawing.Graphics.FromImage(ScreenCanvas.TopLine2Gradient);
            g.FillGradientRectangle(0, 0, ScreenWidth, ScreenCanvas.TopLine2Height - 1, Style.TOPLINE_2_GR1_COLOR, Style.TOPLINE_2_GR2_COLOR, FillDirection.LeftToRight);
            System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(Style.TOPLINE_2_FRAME_COLOR));
            // A frame-coloured line along the bottom pixel row of the second top line.
            g.DrawLine(p, 0, ScreenCanvas.TopLine2Height - 1, ScreenWidth, ScreenCanvas.TopLine2Height - 1);






            BarRightImage = new System.Drawing.Bitmap(ScreenWidth, statusBarHeight, PixelFormat.Format32bppRgb);
            g = System.Drawing.Graphics.FromImage(BarRightImage);
            g.FillGradientRectangle(0, 0, ScreenWidth, statusBarHeight, Style.TOPLINE_GR1_COLOR, Style.TOPLINE_GR2_COLOR, FillDirection.UpDown);


            BarLeftImage = new System.Drawing.Bitmap(ScreenWidth, statusBarHeight, PixelFormat.Format32bppRgb);
            g = System.Drawing.Graphics.FromImage(BarLeftImage);
            g.FillGradientRectangle(0, 0, ScreenWidth, statusBarHeight, 0x2D2D2D, 0x9C9C9C, FillDirection.UpDown);


            ProgressImage = new System.Drawing.Bitmap(ScreenWidth, statusBarHeight, PixelFormat.Format32bppRgb);
            g = System.Drawing.Graphics.FromImage(ProgressImage);
            g.FillGradientRectangle(0, 0, ScreenWidth, statusBarHeight, 0xDE4D4D, 0x6C0605, FillDirection.UpDown);
            g = null;

            // The menu cursor is half the screen width minus one status-bar height, and its image
            // is scaled to that width and to the bar height plus 4.
            this.menu_select_width = ScreenWidth / 2 - outscreen.statusBarHeight;

            this.menu_select = FileStore.getInstance().loadingScaledImage_(ResourceLoader.LoadEmbeddedString(4358), menu_select_width, statusBarHeight + 4);
        }

        protected override void OnDeactivate(System.EventArgs e)
        {
            this.IsDeactivated = true;
            this.KeyPreview = false;
            // During a download the timer keeps running and the current state is left alone.
            // Otherwise menus close, a description is dismissed and the timer stops until
            // reactivation.
            if (CurrentState != StateDownload)
            {
                if ((CurrentState & MenuMask) > 0)
                {
                    GoBack();
                }

                if (CurrentState == StateDescription)
                {
                    Key(JOY_KEY);
                }


                aTimer.Enabled = false;
            }
        }


        protected override void OnActivated(System.EventArgs e)
        {
            this.IsDeactivated = false;
            this.KeyPreview = true;

            base.Focus();
            base.Enabled = true;

            // First activation only. option must already be loaded, since index 21 (tray icon)
            // and, through later calls, indexes 2 and 10 are read. OpenStartScreen creates the
            // timer with Refreshing(0), which later deactivations rely on.
            if (!IsInitialized)
            {
                this.IsInitialized = true;
                this.CurrentState = StateNone;

                // если включена системная иконка в трее, запустть её
                if (int.Parse(this.option[21]) > 0)
                {
                    CreateTrayIcon();
                    // The icon is loaded from the module's own resources and added to the tray
                    // icon.
                    IntPtr p = LoadIcon(GetModuleHandle(null), ResourceLoader.LoadEmbeddedString(4378));
                    this.TrayIcon.Add(p);
                }

                if (_Selected == null)
                {
                    RebuildSelection();
                }

                InitTimeLabels();
                computeSpinOffsets();
               

                MainMenuIndex = 0;
                _Current_Channel = 0;

                PrepareChannels();

                Program.CloseLoadingForm();

                OpenStartScreen();


            }
            else
            {
                // Reactivation restarts the tick unless a download is under way.
                if (this.CurrentState != StateDownload)
                {
                    aTimer.Enabled = true;
                }
            }
        }

        private void OpenStartScreen()
        {
            // первоначальный старт
            this._Current_Channel = 0x186a0;
            Refreshing(0);
            // menu_line 0x3e7 is replaced by 0x3e6 and the channel load screen is shown instead of
            // any start mode.
            if (this.menu_line == 0x3e7)
            {
                this.menu_line = 0x3e6;

                this.IsProgramRequested = false;
                this.IsLoadingChannel = true;
                this.WorkerThread = null;
                BuildLoadScreen();
                this.CurrentState = this.ReturnState = StateChannelLoad;
                Repaint(true);
                return;
            }
            this.SelectedMenuLine = this.menu_line;

            // A remembered line beyond the current selection falls back to the first channel.
            if (this.menu_line >= this._Selected.Length)
            {
                this.SelectedMenuLine = this.menu_line = 0;
            }

            // Start mode from option[10]: 0 loads now-on-air with no menu line, 1 opens favorites,
            // and any other value opens the remembered channel.
            if (int.Parse(this.option[10]) == 0)
            {
                this.SelectedMenuLine = this.menu_line = -1;
                StartLoadNowOnAir();
            }
            else
            {
                if (int.Parse(this.option[10]) == 1)
                {
                    OpenFavorites();
                }
                else
                {
                    OpenChannel(this._Selected[this.menu_line]);
                }
            }
        }
        private void PrepareChannels()
        {
            string logo = FileStore.getInstance().GetHomePath() + "/Logo/";
            for (int i = 0; i < _Size; i++)
            {
                // A channel marked 2 whose file is absent from the Logo folder is dropped to 1.
                // OpenChannel then shows the load screen for it instead of reading a missing file.
                if (_Status[i] == 2 && !System.IO.File.Exists(logo + ChannelId[i]))
                    _Status[i] = 1;
            }
        }
        private void OpenChannel(int e)
        {
            // Negative channel indexes are ignored.
            if (e > -1)
            {
                this.WorkerThread = null;
                this._Current_Channel = e;

                if (this._Status[this._Current_Channel] == 2)
                {
                    OpenLoadedChannel(this._Current_Channel);
                }
                else
                {
                    this.IsLoadingChannel = true;
                    BuildLoadScreen();
                    this.CurrentState = StateChannelLoad;
                    Repaint(true);
                }
            }
        }

        private void OpenLoadedChannel(int e)
        {
            // Progress is sized for DayProgressMax days. The channel's file is decoded into
            // ProgramBuffer before the worker is started for channel-day work.
            BeginProgress(this.DayProgressMax);
            this.IsLoadingPrograms = true;
            LoadChannelProgram(this.ChannelId[e], e);
            this.IsProgramRequested = false;
            StartLoadProgram();
        }

        private void InitTimeLabels()
        {
            // Defaults to label 12, a zero offset, and minute 0 until a label matching option[2]
            // is found.
            this.HourIndex = 0xc;
            this.MinuteIndex = 0;
            this.HourLabels = new String[0x24];
            int e;
            // 36 hour labels for offsets -12 through +23, padded with fixed prefixes. When more
            // than one label contains the first three characters of option[2], the last match
            // wins.
            for (e = 0; e < 0x24; e++)
            {
                this.HourLabels[e] = (e - 12).ToString() + ResourceLoader.LoadEmbeddedString(4394);
                if (this.HourLabels[e].Length < 5 && e - 12 < 0)
                {
                    this.HourLabels[e] = ResourceLoader.LoadEmbeddedString(4402) + this.HourLabels[e].Substring(1);
                }
                else if (this.HourLabels[e].Length < 4 && e - 12 > 0)
                {
                    this.HourLabels[e] = ResourceLoader.LoadEmbeddedString(4410) + this.HourLabels[e];
                }
                else if (this.HourLabels[e].Length < 5 && e - 12 > 0)
                {
                    this.HourLabels[e] = ResourceLoader.LoadEmbeddedString(4418) + this.HourLabels[e];
                }
                else if (e - 12 == 0)
                {
                    this.HourLabels[e] = ResourceLoader.LoadEmbeddedString(4424) + this.HourLabels[e];
                }
                if (this.HourLabels[e].IndexOf(this.option[2].Substring(0, 3)) > -1)
                {
                    this.HourIndex = e;
                }
            }
            this.MinuteLabels = new String[12];
            int g = 0;
            int h;
            // Twelve minute labels for 0, 5 … 55. A label containing option[2] from index 3 onward
            // sets MinuteIndex.
            for (h = 0; h < 12; h++)
            {
                this.MinuteLabels[h] = g.ToString() + ResourceLoader.LoadEmbeddedString(4430);
                if (this.MinuteLabels[h].Length < 4)
                {
                    this.MinuteLabels[h] = ResourceLoader.LoadEmbeddedString(4438) + this.MinuteLabels[h];
                }
                g += 5;

                if (this.MinuteLabels[h].IndexOf(this.option[2].Substring(3)) > -1)
                {
                    this.MinuteIndex = h;
                }
            }
        }
        private void ReleaseImages()
        {
            if (LoadScreenBack != null)
            {
                LoadScreenBack.Dispose();
                LoadScreenBack = null;
            }

            // The progress bar survives during a download and before any state is set. In all
            // other states it is disposed, unless it already has been.
            if (CurrentState != StateDownload && CurrentState != StateNone)
            {
                if (!ProgressBar.disposed)
                {
                    ProgressView = ProgressBar.getInstance(null);
                    ProgressView.Dispose();
                    ProgressView = null;
                }
            }
            if (SlideFromImage != null)
            {
                SlideFromImage.Dispose();
                SlideFromImage = null;
            }

            if (SlideToImage != null)
            {
                SlideToImage.Dispose();
                SlideToImage = null;
            }

            // Forces a collection after the bitmaps are released, before a worker run allocates
            // new data.
            GC.Collect();
        }

        private void SetDefaultSoftKeys()
        {
            SetSoftKeyTexts(ResourceLoader.LoadEmbeddedString(4444), ResourceLoader.LoadEmbeddedString(4464));
        }


        private void SetSoftKeyTexts(String e, String g)
        {
            this.LeftKeyText = e;
            this.RightKeyText = g;

            // Each soft-key width is padded by the width of one '0'.
            this.LeftKeyWidth = getStringWidth(this.LeftKeyText) + getCharWidth('0');
            this.RightKeyWidth = getStringWidth(this.RightKeyText) + getCharWidth('0');
            this.MiddleKeyWidth = getStringWidth(ResourceLoader.LoadEmbeddedString(4482));
        }
        private void StartLoadProgram()
        {
            this.WorkKind = WorkChannelDay;

            StartWorker();
        }
        private void StartLoadNowOnAir()
        {
            // Progress counts one step per selected channel, or 1 when there is no selection.
            BeginProgress(((_Selected == null) ? 1 : _Selected.Length));
            this.IsLoadingPrograms = true;
            this.WorkKind = WorkNowOnAir;

            StartWorker();
        }
        private void StartLoadFavorites()
        {
            BeginProgress(this.FavoriteChannels.Length);
            this.IsLoadingPrograms = true;
            this.WorkKind = WorkFavorites;

            StartWorker();
        }
        private void StartSearch()
        {
            // Scope 0 uses three progress steps and scope 1 one per selected channel; other scopes
            // leave progress as it was.
            switch (this.SearchScope)
            {
                case 0:
                    BeginProgress(3);
                    break;
                case 1:
                    BeginProgress(_Selected.Length);
                    break;
            }
            this.IsLoadingPrograms = true;
            this.WorkKind = WorkSearch;

            StartWorker();
        }
        private void StartWorker()
        {
            // Images are released before every run, so the slide bitmaps and load background are
            // rebuilt afterwards.
            ReleaseImages();

            this.IsBuilding = true;
            this.WorkerThread = new Thread(new ThreadStart(All_Process));
            // Download work runs at normal priority; all other work kinds run below normal.
            if (WorkKind == WorkDownload)
            {
                this.WorkerThread.Priority = System.Threading.ThreadPriority.Normal;
            }
            else
            {
                this.WorkerThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            }

            this.WorkerThread.Start();
        }



    }
}

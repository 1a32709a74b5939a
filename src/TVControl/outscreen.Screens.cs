/*
 * Builds each screen, menu and alert of the form. Each builder fills a staging object first
 * (PendingScreen, MenuBackView or AlertBackView), calls reconfigure on it, and only then publishes
 * it to CurrentScreen, CurrentMenu or AlertView before clearing the staging field. This keeps a
 * half-built view out of the fields that are drawn. ActiveCanvas is set at the start of each
 * builder to record which kind of view is now live. Settings values are read from the option
 * string array, and every index read there must parse as an integer.
 */
namespace TVControl {
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using App.Menus;
using Djaz.Components;
using Microsoft.WindowsCE.Forms;

public partial class outscreen : Form {  

/// <summary>
/// Lays out the settings form from stored options. Each Switcher receives its stored index plus
/// one, the same offset used for every switcher in this file. A checkbox is checked only when its
/// option parses to exactly 1, so any other number leaves it clear.
/// </summary>
private void BuildSettingsScreen() {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(6290));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6312)));
    // The stored offset is turned into text so it can be matched against the hour and minute label
    // lists rather than computed as positions.
    string offset = FormatUtcOffset(int.Parse(option[5]));
    int[] indexes = FindSwitcherIndexes(offset);
    ZoneHourSwitch = new Switcher(HourLabels, indexes[0] + 1, 0);
    ZoneMinuteSwitch = new Switcher(MinuteLabels, indexes[1] + 1, 2);
    PendingScreen.add(ZoneHourSwitch);
    PendingScreen.add(ZoneMinuteSwitch);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6358)));
    DateTypeSwitcher = new Switcher(str2array(DateFormats), date_type + 1);
    PendingScreen.add(DateTypeSwitcher);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6384)));
    FontSwitcher = new Switcher(font.FontName, int.Parse(option[14]) + 1);
    PendingScreen.add(FontSwitcher);
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6398)));
    FontSizeSwitch = new Switcher(str2array(FontSizes), int.Parse(option[15]) + 1);
    PendingScreen.add(FontSizeSwitch);
    BoldCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(6428), false, false);
    BoldCheck.state = int.Parse(option[16]) == 1;
    PendingScreen.add(BoldCheck);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6456)));
    FavoriteCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(6476), false, false);
    FavoriteCheck.state = int.Parse(option[1]) == 1;
    PendingScreen.add(FavoriteCheck);
    DescriptionsCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(6522), false, false);
    DescriptionsCheck.state = int.Parse(option[13]) == 1;
    PendingScreen.add(DescriptionsCheck);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6558)));
    string[] modes = new string[5];
    modes[0] = ResourceLoader.LoadEmbeddedString(6586);
    modes[1] = ResourceLoader.LoadEmbeddedString(6616);
    modes[2] = ResourceLoader.LoadEmbeddedString(6646);
    modes[3] = ResourceLoader.LoadEmbeddedString(6676);
    modes[4] = ResourceLoader.LoadEmbeddedString(6706);
    // The five mode labels are built inline, so option[6] is expected to lie in 0..4.
    NextCountSwitch = new Switcher(modes, int.Parse(option[6]) + 1);
    PendingScreen.add(NextCountSwitch);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6736)));
    StartModeSwitch = new Switcher(str2array(StartModes), int.Parse(option[10]) + 1);
    PendingScreen.add(StartModeSwitch);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6784)));
    SmoothScrollCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(6802), false, false);
    SmoothScrollCheck.state = int.Parse(option[7]) == 1;
    PendingScreen.add(SmoothScrollCheck);
    TrayIconCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(6828), false, false);
    TrayIconCheck.state = int.Parse(option[21]) == 1;
    PendingScreen.add(TrayIconCheck);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6880)));
    ReminderLeadSwitch = new Switcher(str2array(ReminderLeadTimes), int.Parse(option[20]) + 1);
    PendingScreen.add(ReminderLeadSwitch);
    PendingScreen.add(new Separator(5));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(6934)));
    ChannelMenuSwitch = new Switcher(str2array(ChannelMenuStyles), int.Parse(option[22]) + 1);
    PendingScreen.add(ChannelMenuSwitch);
    PendingScreen.add(new Separator());
    // reconfigure runs before RestoreFocus so that focus is restored against the final layout.
    PendingScreen.reconfigure();
    RestoreFocus();
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Shows a titled list of text lines. A null entry in lines becomes a Separator(0) instead of a
/// label, which lets callers insert breaks by leaving array slots empty.
/// </summary>
private void BuildLabelScreen(string title, string[] lines) {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(title);
    PendingScreen.add(new Separator());
    for (int count = lines.Length, i = 0; i < count; i++) {
        if (lines[i] != null) {
            PendingScreen.add(new Labels(lines[i]));
        } else {
            PendingScreen.add(new Separator(0));
        }
    }
    PendingScreen.add(new Separator());
    PendingScreen.reconfigure();
    // Text screens restore the scroll offset rather than a focused control, unlike the form
    // screens that call RestoreFocus.
    RestoreOffset();
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Concatenates three help sections. Each section is followed by a Separator(0), and a closing
/// label comes after the last one, with the content centred.
/// </summary>
private void BuildHelpScreen() {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(6970));
    string[][] sections = new string[3][];
    sections[0] = str2array(help_key);
    sections[1] = str2array(hot_pound_key);
    sections[2] = str2array(hot_star_key);
    int sectionCount = sections.Length;
    PendingScreen.add(new Separator());
    for (int i = 0; i < sectionCount; i++) {
        for (int count = sections[i].Length, j = 0; j < count; j++) {
            PendingScreen.add(new SpecLabel(sections[i][j]));
        }
        PendingScreen.add(new Separator(0));
    }
    PendingScreen.add(new Labels(ResourceLoader.LoadEmbeddedString(6988)));
    PendingScreen.add(new Separator());
    PendingScreen.CenterScreen = true;
    PendingScreen.reconfigure();
    RestoreOffset();
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Renders news_text, which needs at least three entries. Entry 2 is shown first as a plain label,
/// then entry 1 left-aligned, and the body runs from entry 3 onward.
/// </summary>
private void BuildNewsScreen() {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(7140));
    int lineCount = news_text.Length;
    PendingScreen.add(new staticLabel(ByteArrayToString(news_text[2])));
    PendingScreen.add(new staticLabel(ByteArrayToString(news_text[1]), Component.MENU_H, Component.LLEFT));
    PendingScreen.add(new Separator(0));
    for (int i = 3; i < lineCount; i++) {
        // A line wider than realSH - 6 is split at realSH - 7. The pieces are passed on as
        // returned, while short lines are converted with ByteArrayToString first.
        if (getStringWidth(news_text[i]) > realSH - 6) {
            string[] parts = (string[])split(news_text[i], realSH - 7, STRING);
            for (int count = parts.Length, j = 0; j < count; j++) {
                PendingScreen.add(new staticLabel(parts[j], Component.MENU_H, Component.LLEFT));
            }
        } else {
            PendingScreen.add(new staticLabel(ByteArrayToString(news_text[i]), Component.MENU_H, Component.LLEFT));
        }
    }
    PendingScreen.CenterScreen = true;
    PendingScreen.reconfigure();
    RestoreOffset();
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Builds one checkbox per channel, with an icon scaled to iconH + 2 square.
/// </summary>
private void BuildChannelListScreen() {
    Cursor.Current = Cursors.WaitCursor;
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(7158));
    PendingScreen.add(new Separator());
    int iconWidth = 0;
    for (int i = 0; i < _Size; i++) {
        Image icon = FileStore.getInstance().loadingScaledImage(ChannelId[i] + ResourceLoader.LoadEmbeddedString(7188), iconH + 2, iconH + 2);
        // Only the first non-null icon sets iconWidth, so every later row shares that width and
        // its text lines up. Rows that come before the first icon get 0.
        if (icon != null && iconWidth == 0) {
            iconWidth = icon.Width;
        }
        // The checked state is decided in three steps, and each later step overrides the earlier
        // ones: _Status > 0 first, then any saved ChannelChecks, then IsSelectingAll forces true.
        Checkbox channel = new Checkbox(_Name[i], _Status[i] > 0, icon, iconWidth, true);
        icon = null;
        if (ChannelChecks != null) {
            channel.state = ChannelChecks[i];
        }
        if (IsSelectingAll) {
            channel.state = true;
        }
        PendingScreen.add(channel);
    }
    // With fewer than five channels an extra spaced label is appended below the list.
    if (_Size < 5) {
        PendingScreen.add(new Separator(8));
        PendingScreen.add(new Labels(ResourceLoader.LoadEmbeddedString(7200)));
    }
    // IsSelectingAll is a one-shot request and is cleared once it has been applied to this build.
    IsSelectingAll = false;
    PendingScreen.add(new Separator());
    PendingScreen.reconfigure();
    RestoreFocus();
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Lists the selected channels in _Selected order, each with its formatted time shift.
/// </summary>
private void BuildSelectedScreen() {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(7334));
    PendingScreen.add(new Separator());
    for (int count = _Selected.Length, i = 0; i < count; i++) {
        ChanelLine line = new ChanelLine(_Name[_Selected[i]] + ResourceLoader.LoadEmbeddedString(7372) + FormatUtcOffset(_TimeShift[_Selected[i]]) + ResourceLoader.LoadEmbeddedString(7380));
        PendingScreen.add(line);
    }
    IsSelectingAll = false;
    PendingScreen.add(new Separator());
    PendingScreen.reconfigure();
    // Focus handling has a set priority: IsRestoringFocus wins. Otherwise a pending reorder
    // refocuses SavedFocusIndex and also restores the scroll offset, except when that index is 1.
    // IsReordered is cleared so the adjustment happens only once.
    if (IsRestoringFocus) {
        RestoreFocus();
    } else if (IsReordered) {
        IsReordered = false;
        PendingScreen.changeFocus(SavedFocusIndex);
        if (SavedFocusIndex != 1) {
            PendingScreen.bodyOffset = SavedBodyOffset;
        }
    }
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Maps an offset string to positions in HourLabels and MinuteLabels. The first three characters
/// are searched for in each cleaned hour label, and the rest of the string in each minute label.
/// The last matching position wins, and a list with no match leaves 0. The offset must be at least
/// three characters long, or Substring throws.
/// </summary>
private int[] FindSwitcherIndexes(string offset) {
    int[] indexes = new int[2];
    int count = HourLabels.Length;
    for (int i = 0; i < count; i++) {
        // Hour labels have the 'Ч' character blanked and are trimmed. Anything shorter than three
        // characters is then prefixed so it has the same width as the offset's first three
        // characters.
        string hour = HourLabels[i].Replace('Ч', ' ').Trim();
        hour = hour.Length < 3 ? ResourceLoader.LoadEmbeddedString(7386) + hour : hour;
        if (hour.IndexOf(offset.Substring(0, 3)) > -1) {
            indexes[0] = i;
        }
    }
    count = MinuteLabels.Length;
    for (int i = 0; i < count; i++) {
        if (MinuteLabels[i].IndexOf(offset.Substring(3)) > -1) {
            indexes[1] = i;
        }
    }
    return indexes;
}

/// <summary>
/// Edits the name and time shift of the channel focused on the selected list.
/// </summary>
private void BuildChannelEditScreen() {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(7392));
    PendingScreen.add(new Separator(12));
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(7426)));
    TextField = new TextField(20, 131);
    // Subtracting one from SavedFocus maps the focused row back to its _Selected index, matching
    // the single Separator that BuildSelectedScreen adds before the rows.
    TextField.setText(_Name[_Selected[SavedFocus - 1]]);
    PendingScreen.add(TextField);
    PendingScreen.add(new staticLabel(ResourceLoader.LoadEmbeddedString(7460)));
    string offset = FormatUtcOffset(_TimeShift[_Selected[SavedFocus - 1]]);
    int[] indexes = FindSwitcherIndexes(offset);
    ShiftHourSwitch = new Switcher(HourLabels, indexes[0] + 1, 0);
    ShiftMinuteSwitch = new Switcher(MinuteLabels, indexes[1] + 1, 2);
    PendingScreen.add(ShiftHourSwitch);
    PendingScreen.add(ShiftMinuteSwitch);
    PendingScreen.add(new Separator());
    PendingScreen.reconfigure();
    // The keyboard grid is ScreenWidth / 11 * 11 wide and is centred horizontally. It sits four
    // key-heights above the status bar. For example, ScreenWidth 240 gives keys 21 wide, 231 in
    // total, a left margin of (240 - 231) / 2 = 4 and a height of 84.
    PendingScreen.TouchKeyb = new TouchKeyboard((ScreenWidth - ScreenWidth / 11 * 11) / 2, ScreenHeight - statusBarHeight - 2 - ScreenWidth / 11 * 4);
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Search entry form with a 40-character field. Pending history text takes priority over the last
/// search text.
/// </summary>
private void BuildTextEntryScreen() {
    ActiveCanvas = CanvasScreen;
    PendingScreen = new ScreenCanvas(ResourceLoader.LoadEmbeddedString(7490));
    PendingScreen.add(new Separator(12));
    TextField = new TextField(40, 131);
    TextField.setText(SearchHistoryText != null ? SearchHistoryText : SearchFieldText);
    PendingScreen.add(TextField);
    // SearchHistoryText is consumed here, so the next build falls back to SearchFieldText.
    SearchHistoryText = null;
    PendingScreen.add(new Separator());
    FavoriteCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(7504), false, false);
    PendingScreen.add(FavoriteCheck);
    TodayOnlyCheck = new Checkbox(ResourceLoader.LoadEmbeddedString(7540), false, false);
    PendingScreen.add(TodayOnlyCheck);
    PendingScreen.reconfigure();
    RestoreFocus();
    PendingScreen.TouchKeyb = new TouchKeyboard((ScreenWidth - ScreenWidth / 11 * 11) / 2, ScreenHeight - statusBarHeight - 2 - ScreenWidth / 11 * 4);
    CurrentScreen = PendingScreen;
    PendingScreen = null;
}

/// <summary>
/// Draws one row of characters with the cursor character highlighted. The row background is filled
/// first, then a gradient is drawn behind the cursor position, then the whole row in the normal
/// text colour, and finally the cursor character is drawn again on top in the cursor colour.
/// </summary>
public void charScreen(Graphics g) {
    int length = CharLines.Length;
    int lineWidth = MeasureTextWidth(CharLines, length);
    SolidBrush brush = new SolidBrush(Color.FromArgb(Style.COMON_BACKGROUND_COLOR));
    g.FillRectangle(brush, 2, CharScreenY + 2, lineWidth + 2, font.getHeight() + 1);
    brush.Dispose();
    // The first occurrence of CursorChar is used. If it is absent, the highlight falls on index 0.
    int cursorIndex = 0;
    for (int i = 0; i < length; i++) {
        if (CursorChar == CharLines[i]) {
            cursorIndex = i;
            break;
        }
    }
    int cursorX = MeasureTextWidth(CharLines, cursorIndex);
    drawGradient(g, 2 + cursorX, CharScreenY + 2, 2 + cursorX + CursorWidth + 1, CharScreenY + 2 + font.getHeight() + 1, Style.TOPLINE_GR1_COLOR, Style.TOPLINE_GR2_COLOR, 2);
    // This vertically centres the text in the highlighted box. For a font height of 13 the result
    // is CharScreenY + 1 + 7 - 6 = CharScreenY + 2, which is the box's top edge.
    int textY = CharScreenY + 1 + (font.getHeight() + 2) / 2 - font.getHeight() / 2;
    brush = new SolidBrush(Color.FromArgb(Style.TEXT_COLOR));
    System.Drawing.Font textFont = font.getFont();
    g.DrawString(new string(CharLines), textFont, brush, 3f, textY);
    brush.Dispose();
    brush = new SolidBrush(Color.FromArgb(Style.CURSOR_TEXT_COLOR));
    g.DrawString(CharLines[cursorIndex].ToString(), textFont, brush, cursorX + 3, textY);
    brush.Dispose();
}

/// <summary>
/// Measures the pixel width of the first length characters. length must not exceed chars.Length, or
/// Substring throws.
/// </summary>
private int MeasureTextWidth(char[] chars, int length) {
    return getStringWidth(new string(chars).Substring(0, length));
}

/// <summary>
/// Stores everything charScreen reads. CharScreenPending is set last, after the other fields are in
/// place.
/// </summary>
public void setCharScreen(char ch, char[] lines, int cw, int screenY) {
    CursorChar = ch;
    CharLines = lines;
    CursorWidth = cw;
    CharScreenY = screenY;
    CharScreenPending = true;
}

/// <summary>
/// Shows DescriptionBytes as a centred alert. The text is wrapped to realSH - 24, and the alert is
/// sized to the widest line plus 8.
/// </summary>
private void ShowAlertText() {
    ActiveCanvas = CanvasAlert;
    IsBuilding = false;
    string[] lines = (string[])split(DescriptionBytes, realSH - 24, STRING);
    int count = lines.Length;
    int height = count * LineHeight + AlertCanvas.MenuTopLineHeight;
    int width = getMaxWidth(lines) + 8;
    // space is the vertical room between the top line and the status bar, less a 14-pixel margin.
    // It is used both to clamp the height and to centre vertically.
    int space = realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14;
    // If the text would overflow that room, the alert height is capped at Alert_screenVS minus two
    // text lines. Otherwise it fits the text exactly, plus one.
    int alertHeight = (height > space ? Alert_screenVS - LineHeight * 2 : height) + 1;
    int left = realSH / 2 - width / 2;
    int top = ScreenCanvas.TopLine1Height + 7 + space / 2 - alertHeight / 2;
    AlertBackView = new AlertCanvas(ResourceLoader.LoadEmbeddedString(7572), left, top);
    AlertBackView.ScreenHeight = alertHeight;
    AlertBackView.ScreenWidth = width;
    for (int i = 0; i < count; i++) {
        AlertBackView.add(new staticLabel(lines[i], Component.VCENTER, Component.LLEFT));
    }
    AlertBackView.reconfigure();
    AlertView = AlertBackView;
    AlertBackView = null;
}

/// <summary>
/// Shows either a selectable list of SpecLabels or plain aligned labels. isMenu switches the row
/// height, the side padding (35 versus 14) and the height cap used when the content is taller than
/// the available space.
/// </summary>
private void ShowAlertMenu(string title, string[] lines, int align, bool isMenu) {
    ActiveCanvas = CanvasAlert;
    IsBuilding = false;
    int count = lines.Length;
    int height = count * (isMenu ? MenuLineHeight : LineHeight) + MenuCanvas.MenuTopLineHeight;
    int space = realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14;
    int width = getMaxWidth(lines) + (isMenu ? 35 : 14);
    int alertHeight = 0;
    if (isMenu) {
        alertHeight = (height > space ? screenVS : height) + 1;
    } else {
        alertHeight = (height > space ? Alert_screenVS : height) + 1;
    }
    int left = realSH / 2 - width / 2;
    int top = ScreenCanvas.TopLine1Height + 7 + space / 2 - alertHeight / 2;
    AlertBackView = new AlertCanvas(title, left, top);
    AlertBackView.ScreenWidth = width;
    AlertBackView.ScreenHeight = alertHeight;
    for (int i = 0; i < count; i++) {
        if (isMenu) {
            AlertBackView.add(new SpecLabel(lines[i]));
        } else {
            AlertBackView.add(new staticLabel(lines[i], Component.VCENTER, align));
        }
    }
    AlertBackView.reconfigure();
    AlertView = AlertBackView;
    AlertBackView = null;
}

/// <summary>
/// Shows the option menu without a title. Item i is enabled according to menuSe_STR[i], so that
/// array must be at least as long as the item list.
/// </summary>
private void ShowOptionMenu() {
    ActiveCanvas = CanvasMenu;
    IsBuilding = false;
    string[] items = str2array(menuSeSTR);
    bool[] states = menuSe_STR;
    int count = items.Length;
    int height = count * MenuLineHeight + MenuCanvas.MenuTopLineHeight;
    int space = realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14;
    int menuHeight = (height > space ? screenVS : height) + 1;
    // Unlike the other menus, only the body below the menu's own top line is centred within the
    // available room, and the top line is then placed above it.
    int top = ScreenCanvas.TopLine1Height + 7 + (space / 2 - (menuHeight - MenuCanvas.MenuTopLineHeight) / 2) - MenuCanvas.MenuTopLineHeight;
    int left = realSH / 2 - TransWidth / 2;
    MenuBackView = new MenuCanvas(null, left, top);
    MenuBackView.ScreenHeight = menuHeight;
    MenuBackView.ScreenWidth = TransWidth;
    for (int i = 0; i < count; i++) {
        MenuBackView.add(new Menus(items[i], states[i]));
    }
    // A remembered MainMenuIndex above the item count falls back to 0.
    MenuBackView.changeFocus(MainMenuIndex <= count ? MainMenuIndex : 0);
    MenuBackView.reconfigure();
    CurrentMenu = MenuBackView;
    MenuBackView = null;
}

/// <summary>
/// Shows the channel picker either as an icon grid (when option[22] is 0) or as a text list. Both
/// forms focus the entry for _Current_Channel.
/// </summary>
private void ShowChannelMenu(string title) {
    ActiveCanvas = CanvasMenu;
    IsBuilding = false;
    int count = _Selected.Length;
    int focus = 0;
    if (int.Parse(option[22]) == 0) {
        // perRow is how many icon cells fit across realSH after a quarter-cell margin, capped at
        // the channel count. For example, with cell 48 and realSH 240: (240 - 12) / 48 = 4. With
        // no selected channels it becomes 0 and no rows are added.
        int perRow = (realSH - (icon_size + icon_p) / 4) / (icon_size + icon_p);
        perRow = perRow > count ? count : perRow;
        int inRow = 0;
        int rows = 0;
        int currentId = -1;
        // Counts rows and records the row that holds the current channel. With 10 channels and 4
        // per row, a new row starts at i = 4 and i = 8, and the final item adds one more, giving 3
        // rows. The current channel at i = 5 gets focus 1.
        for (int i = 0; i < count; i++) {
            if (inRow == perRow) {
                rows++;
                inRow = 0;
            }
            inRow++;
            if (_Selected[i] == _Current_Channel) {
                focus = rows;
                currentId = _Selected_ID[i];
            }
            if (i == count - 1) rows++;
        }
        int height = rows * (icon_size + icon_p) + MenuCanvas.MenuTopLineHeight;
        int space = realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 16;
        // When the grid is taller than the room, the height is cut to the number of whole rows
        // that fit, so no row is drawn partly.
        int fitHeight = space / (icon_size + icon_p) * (icon_size + icon_p) + MenuCanvas.MenuTopLineHeight;
        int menuHeight = (height > space ? fitHeight : height + 1) + icon_p;
        int top = ScreenCanvas.TopLine1Height + 8 + space / 2 - menuHeight / 2 - 1 - MenuCanvas.MenuTopLineHeight / 2;
        int menuWidth = perRow * (icon_size + icon_p) + icon_p - 1;
        int left = realSH / 2 - menuWidth / 2 - 1;
        MenuBackView = new MenuCanvas(null, left, top);
        MenuBackView.ScreenHeight = menuHeight;
        MenuBackView.ScreenWidth = menuWidth;
        MenuBackView.menuP_Offset = icon_p / 2;
        string[] names = new string[perRow];
        int[] ids = new int[perRow];
        Bitmap[] icons = new Bitmap[perRow];
        bool[] marked = new bool[perRow];
        int column = 0;
        for (int i = 0; i < count; i++) {
            names[column] = _Name[_Selected[i]];
            ids[column] = _Selected_ID[i];
            Image icon = (Image)_Selected_ICON[_Selected_ID[i]];
            // Each icon is copied into a new Bitmap for the row.
            icons[column] = icon != null ? new Bitmap(icon) : null;
            marked[column] = _Status[_Selected[i]] == 2;
            column++;
            // A row is emitted when it fills up, or at the last channel when the count is not a
            // multiple of perRow. Fresh arrays are then allocated, because PMenus is handed the
            // arrays themselves. Unused slots in a short last row stay null or false.
            if (column == perRow || i == count - 1 && count % perRow > 0) {
                MenuBackView.add(new PMenus(names, ids, icons, marked, icon_p, icon_size, currentId));
                column = 0;
                names = new string[perRow];
                ids = new int[perRow];
                icons = new Bitmap[perRow];
                marked = new bool[perRow];
            }
        }
    } else {
        int height = count * MenuLineHeight + MenuCanvas.MenuTopLineHeight;
        int space = realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14;
        int menuHeight = (height > space ? screenVS - MenuLineHeight : height) + 1;
        int top = ScreenCanvas.TopLine1Height + 7 + space / 2 - menuHeight / 2;
        int left = realSH / 2 - TransWidth / 2;
        MenuBackView = new MenuCanvas(title, left, top);
        MenuBackView.ScreenHeight = menuHeight;
        MenuBackView.ScreenWidth = TransWidth;
        for (int i = 0; i < count; i++) {
            MenuBackView.add(new Menus(TruncateText(_Name[_Selected[i]]), _Selected_ID[i], false, _Status[_Selected[i]] == 2));
            if (_Selected[i] == _Current_Channel) {
                focus = i;
            }
        }
    }
    // main_menu takes the one-shot IsMainMenu flag, which is cleared once the menu is built.
    MenuBackView.main_menu = IsMainMenu;
    MenuBackView.reconfigure();
    // Focus is applied after reconfigure. In the grid form it is a row index; in the list form it
    // is an item index.
    MenuBackView.changeFocus(focus);
    IsMainMenu = false;
    CurrentMenu = MenuBackView;
    MenuBackView = null;
}

private void ShowMenu(string title, string items) {
    ShowMenuItems(title, str2array(items));
}

/// <summary>
/// Generic titled menu with all items enabled. When the items overflow, the height is capped one
/// row short of screenVS.
/// </summary>
private void ShowMenuItems(string title, string[] items) {
    ActiveCanvas = CanvasMenu;
    IsBuilding = false;
    int count = items.Length;
    int height = count * MenuLineHeight + MenuCanvas.MenuTopLineHeight;
    int space = realVS - ScreenCanvas.TopLine1Height - statusBarHeight - 14;
    int menuHeight = (height > space ? screenVS - MenuLineHeight : height) + 1;
    int top = ScreenCanvas.TopLine1Height + 7 + space / 2 - menuHeight / 2;
    int left = realSH / 2 - TransWidth / 2;
    MenuBackView = new MenuCanvas(title, left, top);
    MenuBackView.ScreenHeight = menuHeight;
    MenuBackView.ScreenWidth = TransWidth;
    for (int i = 0; i < count; i++) {
        MenuBackView.add(new Menus(items[i], false));
    }
    MenuBackView.main_menu = IsMainMenu;
    MenuBackView.reconfigure();
    IsMainMenu = false;
    CurrentMenu = MenuBackView;
    MenuBackView = null;
}

/// <summary>
/// Shortens text that is wider than TransWidth. Characters are appended one at a time until the
/// running width plus the suffix width exceeds TransWidth, and then the suffix is added. The
/// character that crossed the limit is kept before the suffix. Text that already fits is returned
/// unchanged.
/// </summary>
private string TruncateText(string text) {
    string result = "";
    if (getStringWidth(text) > TransWidth) {
        int suffixWidth = getStringWidth(ResourceLoader.LoadEmbeddedString(7586));
        char[] chars = text.ToCharArray();
        for (int count = chars.Length, i = 0; i < count; i++) {
            result += chars[i];
            if (getStringWidth(result) + suffixWidth > TransWidth) {
                result += ResourceLoader.LoadEmbeddedString(7602);
                break;
            }
        }
    } else {
        result = text;
    }
    return result;
}

/// <summary>
/// Rebuilds the channel screen with a null argument.
/// </summary>
private void ResetScreen() {
    BuildChannelScreen(null);
}

}}

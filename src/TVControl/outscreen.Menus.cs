/*
 * Handles the choices made in the form's popup menus and keeps the channel selection in step with
 * them. HandleMenuSelection first branches on CurrentState to learn which menu is open. It then
 * branches on CurrentMenu.focusedIndex, or on the passed channel ID for the channel menu, and most
 * choices build the next screen, assign the new CurrentState and call Repaint. Choices that need
 * data go through StartLoading, which switches to the download state and starts the worker with a
 * numeric request type. Channel-list checkboxes are applied by ApplyChannelChecks, which updates
 * the parallel _Status/_Date arrays, calls RebuildSelection to recompute _Selected, _Selected_ID
 * and _Selected_ICON, and then saves a record.
 */
using System;
using System.Windows.Forms;
using Djaz.Components;
using App.Menus;

namespace TVControl
{
    public partial class outscreen : Form
    {
        /// <summary>
        /// Copies an object array into a new Vector of matching capacity, keeping element order, so
        /// callers can use Vector's insert, remove and indexOf operations on it.
        /// </summary>
        private Vector ToVector(object[] v)
        {
            int num = v.Length;
            Vector vector = new Vector(num);
            for (int i = 0; i < num; i++)
            {
                vector.addElement(v[i]);
            }
            return vector;
        }
        /// <summary>
        /// Returns the position of pressed_ID within _Selected_ID, or -1 when no entry matches.
        /// Only the first match counts. _Selected_ID must be non-null here. For example, with
        /// _Selected_ID = {12, 40, 7}, an argument of 40 gives 1.
        /// </summary>
        public int Get_ID_Pos(int pressed_ID)
        {
            int j = -1;
            for (int i = 0; i < _Selected_ID.Length; i++)
            {
                if (_Selected_ID[i] == pressed_ID)
                {
                    j = i;
                    break;
                }
            }
            return j;
        }
        /// <summary>
        /// Passes -1 as the channel ID. Only the MenuChannels branch reads that argument, so every
        /// other branch still acts on CurrentMenu.focusedIndex.
        /// </summary>
        private void HandleMenuCancel()
        {
            HandleMenuSelection(-1);
        }
        //all user interface functions
        private void HandleMenuSelection(int p)
        {
            // Flags the backdrop for redraw and stops key repeat, so a held key does not carry on
            // into whatever screen the choice opens.
            IsMenuBackdropDue = true;
            IsKeyRepeating = false;
            int ma; int cha; int cha2;
            string stext;
            Vector vector; int s; ChannelEntry entry; bool remindersOn;
            int leadIndex; int num;
            if (CurrentState == MenuMain)
            {
                // The main-menu position is stored in MainMenuIndex and saveShadow runs before any
                // screen changes, whichever item was picked.
                MainMenuIndex = CurrentMenu.focusedIndex;
                saveShadow();
                switch (MainMenuIndex)
                {

                    case 0:
                        // Opening the channel menu and the view menu needs a non-null _Selected.
                        // With no channels chosen, these two items do nothing.
                        if (_Selected != null)
                        {
                            IsMainMenu = true;
                            ShowChannelMenu(ResourceLoader.LoadEmbeddedString(8856));
                            CurrentState = MenuChannels;
                            Repaint();
                        }
                        break;
                    case 1:
                        if (_Selected != null)
                        {
                            IsMainMenu = true;
                            ShowMenu(ResourceLoader.LoadEmbeddedString(8872), vibmenuSTR);
                            CurrentState = MenuView;
                            Repaint();
                        }
                        break;
                    case 2:
                        IsMainMenu = true;
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8890), loadmenuSTR);
                        CurrentState = MenuLoad;
                        Repaint();
                        break;
                    case 3:
                        IsMainMenu = true;
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8912), setingmenuSTR);
                        CurrentState = MenuSettings;
                        Repaint();
                        break;
                    case 4:
                        IsMainMenu = true;
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8934), helpmenuSTR);
                        CurrentState = MenuHelp;
                        Repaint();
                        break;
                    case 5:
                        // GoBack runs before HideApp, so the menu is closed before the form is
                        // hidden.
                        GoBack();
                        HideApp();
                        break;
                    case 6:
                        SaveAndExit();
                        break;
                    default:
                        break;
                }
                // Returning here is needed because the cases above assign a new CurrentState.
                // Without it, the separate if-tests below would run again on that new state. For
                // example, case 1 sets MenuView, and the focused index would then be dispatched a
                // second time as a view-menu choice.
                return;
            }
            if (CurrentState == MenuView)
            {
                int mid = CurrentMenu.focusedIndex;
                switch (mid)
                {
                    case 0:
                        OpenFavorites();
                        break;
                    case 1:
                        OpenNowOnAir();
                        break;
                    case 2:
                        // Opening the search text entry resets SavedFocus to 0, so the new screen
                        // starts on its first component.
                        SavedFocus = 0;
                        BuildTextEntryScreen();
                        CurrentState = StateSearchEntry;
                        Repaint();
                        break;
                    default:
                        break;
                }
                // Returns for the same reason as the main-menu branch: case 2 changes
                // CurrentState, and the following chain must not re-dispatch on it.
                return;
            }
            if (CurrentState == MenuLoad)
            {
                int id = CurrentMenu.focusedIndex;
                switch (id)
                {
                    case 0:
                        // Loading the current channel needs at least one selected channel. When
                        // _Current_Channel still holds 100000, the first entry of _Selected
                        // becomes the current channel before request type 3 starts.
                        if (_Selected != null && _Selected.Length > 0)
                        {
                            if (_Current_Channel == 100000)
                            {
                                _Current_Channel = _Selected[0];
                            }
                            StartLoading(3);
                        }
                        break;
                    case 1:
                        if (_Selected != null)
                        {
                            if (_Selected.Length > 0)
                            {
                                StartLoading(0);
                            }
                        }
                        break;
                    case 2:
                        // News is downloaded (request type 1) only while news_text is null. After
                        // that, the stored text is shown again without a new request.
                        if (news_text == null)
                        {
                            StartLoading(1);
                        }
                        else
                        {
                            // SelectedMenuLine 100 is assigned before each text screen is built,
                            // here and in the help branch.
                            SelectedMenuLine = 100;
                            BuildNewsScreen();
                            CurrentState = StateNews;
                            Repaint();
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuSettings)
            {
                int ifocus = CurrentMenu.focusedIndex;
                switch (ifocus)
                {
                    case 0:
                        BuildSettingsScreen();
                        CurrentState = StateSettings;
                        // The date formatter gets the current AllTimeShift before EmptyLabel is
                        // formatted, so the label on the settings screen reflects that shift.
                        dateFormat.setCorrecting(AllTimeShift);
                        EmptyLabel = dateFormat.GetFormatedDate(10);
                        Repaint();
                        break;
                    case 1:
                        BuildChannelListScreen();
                        CurrentState = StateChannelList;
                        Repaint();
                        break;
                    case 2:
                        BuildSelectedScreen();
                        CurrentState = StateSelectedChannels;
                        Repaint();
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuHelp)
            {
                int aid = CurrentMenu.focusedIndex;
                switch (aid)
                {
                    case 0:
                        SelectedMenuLine = 100;
                        // The page index is saved before the help and about screens are shown, so
                        // it can be restored afterwards. The traffic screen does not save it.
                        SavedPageIndex = PageIndex;
                        BuildHelpScreen();
                        CurrentState = StateHelp;
                        Repaint();
                        break;
                    case 1:
                        SelectedMenuLine = 100;
                        BuildLabelScreen(ResourceLoader.LoadEmbeddedString(8952), GetTrafficStats());
                        CurrentState = StateTraffic;
                        Repaint();
                        break;
                    case 2:
                        SelectedMenuLine = 100;
                        SavedPageIndex = PageIndex;
                        BuildLabelScreen(ResourceLoader.LoadEmbeddedString(8970), GetSystemInfo());
                        CurrentState = StateAbout;
                        Repaint();
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuChannelList)
            {
                // Focus restoration is turned off before any choice in this menu, so the rebuilt
                // channel list or the screen reached by GoBack does not reuse an old focus
                // position.
                IsRestoringFocus = false;
                int eid = CurrentMenu.focusedIndex;
                switch (eid)
                {
                    case 0:
                        // Confirming writes every checkbox state into _Status, rebuilds the
                        // selection and saves it before the menu closes.
                        ApplyChannelChecks();
                        GoBack();
                        break;
                    case 1:
                        // Select-all is a flag read while the channel list is rebuilt.
                        // ChannelChecks is cleared here and before both downloads, so stale
                        // checkbox states are not reapplied.
                        IsSelectingAll = true;
                        ChannelChecks = null;
                        BuildChannelListScreen();
                        CurrentState = StateChannelList;
                        Repaint();
                        break;
                    case 2:
                        ChannelChecks = null;
                        StartLoading(4);
                        break;
                    case 3:
                        ChannelChecks = null;
                        StartLoading(5);
                        break;
                    case 4:
                        GoBack();
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuService)
            {
                int eid2 = CurrentMenu.focusedIndex;
                switch (eid2)
                {
                    case 0:
                        // Both traffic counters are zeroed before GetTrafficStats runs, so the
                        // screen shows the reset values.
                        traff = 0;
                        total_traff = 0;
                        BuildLabelScreen(ResourceLoader.LoadEmbeddedString(8996), GetTrafficStats());
                        CurrentState = StateTraffic;
                        Repaint();
                        break;
                    case 1:
                        // GoBack runs before the progress display is set up. The sequence is to
                        // delete every stored file through FileStore, save record 1 with menu_line
                        // set to 998, pause 400 ms so the last progress text can be seen, and then
                        // end the application.
                        IsLoadingPrograms = true;
                        GoBack();
                        SetProgress(3);
                        UpdateProgress(ResourceLoader.LoadEmbeddedString(9014), 2);
                        FileStore.getInstance().deleteAllFile();
                        menu_line = 998; SaveRecord(1);
                        UpdateProgress(ResourceLoader.LoadEmbeddedString(9050), 3);
                        Delay(400);
                        System.Windows.Forms.Application.Exit();
                        break;
                    case 2:
                        GoBack();
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuSettingsSave)
            {
                int choice = CurrentMenu.focusedIndex;
                switch (choice)
                {
                    case 0:
                        // Saving settings resets the focus and scroll offset first, then copies
                        // each control into its option slot as a string. Switch values are stored
                        // as getSelect() minus 1, so a switch showing its third entry is stored as
                        // "2".
                        SavedFocus = 0;
                        SavedBodyOffset = 0;
                        date_type = DateTypeSwitcher.getSelect() - 1;
                        option[1] = (FavoriteCheck.state == true) ? ResourceLoader.LoadEmbeddedString(9094) : ResourceLoader.LoadEmbeddedString(9088);
                        option[6] = (NextCountSwitch.getSelect() - 1) + "";
                        option[7] = (SmoothScrollCheck.state == true) ? ResourceLoader.LoadEmbeddedString(9106) : ResourceLoader.LoadEmbeddedString(9100);
                        option[10] = (StartModeSwitch.getSelect() - 1) + "";
                        option[13] = (DescriptionsCheck.state == true) ? ResourceLoader.LoadEmbeddedString(9118) : ResourceLoader.LoadEmbeddedString(9112);
                        option[21] = (TrayIconCheck.state == true) ? ResourceLoader.LoadEmbeddedString(9130) : ResourceLoader.LoadEmbeddedString(9124);
                        // option[21] was just written from the tray checkbox. A value above zero
                        // creates the tray icon and replaces any icon already shown, by removing
                        // it and adding a freshly loaded one. Otherwise the icon is removed only
                        // when TrayIcon exists.
                        if (int.Parse(option[21]) > 0)
                        {
                            CreateTrayIcon();
                            TrayIcon.Remove();
                            IntPtr ptr = LoadIcon(GetModuleHandle(null), ResourceLoader.LoadEmbeddedString(9136));
                            TrayIcon.Add(ptr);

                        }
                        else
                        {
                            if (TrayIcon != null)
                            {
                                TrayIcon.Remove();
                            }
                        }
                        // The zero-based lead index selects from reminder_pre_timei. That value
                        // becomes the reminder lead time at once, and the index itself is stored
                        // in option[20].
                        leadIndex = ReminderLeadSwitch.getSelect() - 1;

                        Djaz.Components.PimManadger.getInstance().pre_time = reminder_pre_timei[leadIndex];
                        option[20] = leadIndex + "";
                        option[22] = (ChannelMenuSwitch.getSelect() - 1) + "";
                        // Font options are rewritten only when one of them differs. Stored values
                        // are zero-based and switch values one-based, hence the +1. For example,
                        // option[14] = "0" against FontSwitcher.getSelect() = 2 gives 1 != 2, so
                        // all three slots are rewritten and IsFontChanged is set.
                        if ((int.Parse(option[14]) + 1) != FontSwitcher.getSelect() || (int.Parse(option[15]) + 1) != FontSizeSwitch.getSelect() || int.Parse(option[16]) != ((BoldCheck.state == true) ? 1 : 0))
                        {
                            option[14] = (FontSwitcher.getSelect() - 1) + "";
                            option[15] = (FontSizeSwitch.getSelect() - 1) + "";
                            option[16] = (BoldCheck.state == true) ? ResourceLoader.LoadEmbeddedString(9158) : ResourceLoader.LoadEmbeddedString(9152);
                            IsFontChanged = true;
                        }
                        // The time-zone text is turned into a numeric shift and stored. All option
                        // changes are saved with SaveRecord(1) before ReturnFromSettings leaves
                        // the screen.
                        option[5] = dateFormat.ToTimeShift(BuildTimeZoneText()) + "";
                        SaveRecord(1);
                        ReturnFromSettings();
                        break;
                    case 1:
                        GoBack();
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuSearch)
            {
                num = CurrentMenu.focusedIndex;
                switch (num)
                {
                    case 0:
                        stext = TextField.getText();
                        // An empty query does nothing and the search menu stays open.
                        if (stext.Length > 0)
                        {
                            SavedPageIndex = PageIndex;
                            SelectedMenuLine = -1;
                            SearchText = stext;
                            // Scope is 0 when the favourites checkbox is ticked and 1 otherwise.
                            // The today-only flag is copied as is.
                            SearchScope = (FavoriteCheck.state == true) ? 0 : 1;
                            IsTodayOnly = TodayOnlyCheck.state;
                            vector = new Vector();
                            if (search_memory != null)
                            {
                                vector = ToVector(search_memory);
                            }
                            // Search history is kept newest first, with no duplicates and at most
                            // 10 entries. An empty history just receives the text. A new query is
                            // inserted at index 0, and the eleventh entry is dropped. A query
                            // already in the history leaves it unchanged and does not move it to
                            // the front.
                            if (vector.size() < 1)
                            {
                                vector.addElement(stext);
                                search_memory = new string[vector.size()];
                                vector.copyInto(search_memory);
                            }
                            else
                            {
                                if (vector.size() > 0 && vector.indexOf(stext) < 0)
                                {
                                    vector.insertElementAt(stext, 0);
                                    if (vector.size() > 10)
                                    {
                                        vector.removeElementAt(vector.size() - 1);
                                    }
                                    search_memory = new string[vector.size()];
                                    vector.copyInto(search_memory);
                                }
                            }
                            vector = null;
                            StartSearch();
                        }
                        break;
                    case 1:
                        // Cancelling the search clears the remembered field text before going
                        // back.
                        SearchFieldText = null;
                        GoBack();
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentState == MenuSearchHistory)
            {
                // The history menu lists search_memory in order, so the focused index picks the
                // same entry. That text is then put into the entry screen.
                SearchHistoryText = search_memory[CurrentMenu.focusedIndex];
                BuildTextEntryScreen();
                CurrentState = StateSearchEntry;
                Repaint();
            }
            else
            {
                if (CurrentState == MenuProgram)
                {
                    int fid = CurrentMenu.focusedIndex;
                    // A negative focused index means no item is focused, so nothing is changed.
                    if (fid < 0)
                    {
                        return;
                    }
                    s = fid;
                    entry = (ChannelEntry)CurrentScreen.getFocusedComponents();
                    // When the entry has a description, item 0 opens it. DescriptionBytes is kept
                    // for the alert text, and CurrentState is assigned after GoBack, so
                    // StateDescription is the state that remains.
                    if (entry.HasDescription() && s == 0)
                    {
                        DescriptionBytes = entry.Description;
                        IsRestoringFocus = true;
                        GoBack();
                        ShowAlertText();
                        CurrentState = StateDescription;
                        Repaint();
                    }
                    else
                    {
                        // The rest of the menu depends on whether option[12] is above zero and
                        // whether the entry has a description. A description adds a leading item,
                        // shifting every later index by one. The favourite-only menu has two items
                        // (set, clear). With reminders there are four: favourite only, reminder
                        // only, both, neither.
                        stext = option[12];
                        remindersOn = int.Parse(stext) > 0;
                        if (!entry.HasDescription() && !remindersOn)
                        {
                            if (s == 0)
                            {
                                entry.isFavorite = true;
                            }
                            else
                            {
                                entry.isFavorite = false;
                            }
                            // add2favorite is called even when s matches no item. In that case it
                            // receives the entry's unchanged flag.
                            add2favorite(entry.Code, entry.isFavorite);
                        }
                        else if (entry.HasDescription() && !remindersOn)
                        {
                            if (s == 1)
                            {
                                entry.isFavorite = true;
                            }
                            else if (s == 2)
                            {
                                entry.isFavorite = false;
                            }
                            add2favorite(entry.Code, entry.isFavorite);
                        }
                        else if (!entry.HasDescription() && remindersOn)
                        {
                            if (s == 0)
                            {
                                entry.isFavorite = true;
                                entry.hasReminder = false;
                            }
                            else if (s == 1)
                            {
                                entry.isFavorite = false;
                                entry.hasReminder = true;
                            }
                            else if (s == 2)
                            {
                                entry.isFavorite = true;
                                entry.hasReminder = true;
                            }
                            else if (s == 3)
                            {
                                entry.isFavorite = false;
                                entry.hasReminder = false;
                            }
                            add2favorite(entry.Code, entry.isFavorite);
                            // With reminders enabled, both the favourite and the reminder state
                            // are passed on, along with the entry's text bytes for the reminder.
                            add2reming(entry.Code, entry.TextBytes, entry.hasReminder);
                        }
                        else
                        {
                            if (s == 1)
                            {
                                entry.isFavorite = true;
                                entry.hasReminder = false;
                            }
                            else if (s == 2)
                            {
                                entry.isFavorite = false;
                                entry.hasReminder = true;
                            }
                            else if (s == 3)
                            {
                                entry.isFavorite = true;
                                entry.hasReminder = true;
                            }
                            else if (s == 4)
                            {
                                entry.isFavorite = false;
                                entry.hasReminder = false;
                            }
                            add2favorite(entry.Code, entry.isFavorite);
                            add2reming(entry.Code, entry.TextBytes, entry.hasReminder);
                        }
                        // IsRestoringFocus is set before GoBack, so the program list comes back on
                        // the same entry.
                        IsRestoringFocus = true;
                        GoBack();
                    }
                }
                else if (CurrentState == MenuChannels)
                {
                    // In this branch p is a channel ID. menu_line becomes its position in
                    // _Selected_ID, or -1 when absent.
                    menu_line = Get_ID_Pos(p);
                    // The channel is opened again when coming from search results or news, when a
                    // different channel than SelectedMenuLine was picked, or when the buffered
                    // state is the channel-load screen. Otherwise choosing the already open
                    // channel just returns to the previous screen.
                    if (ReturnState == StateSearchResults || ReturnState == StateNews || p != SelectedMenuLine || MenuBufferState == StateChannelLoad)
                    {
                        SelectedMenuLine = p;
                        cha = -1;
                        // Maps the channel ID to its index in ChannelId. ma stays -1 when the ID
                        // is absent.
                        for (cha2 = 0; cha2 < ChannelId.Length; cha2++)
                        {
                            if (ChannelId[cha2] == p)
                            {
                                cha = cha2;
                                break;
                            }
                        }
                        ma = cha;

                        // A different channel, a pending program request or a buffered load screen
                        // all go through SelectChannelIndex. Only re-picking the current channel
                        // reaches the else branch, which decides locally.
                        if (_Current_Channel != ma || IsProgramRequested == true || MenuBufferState == StateChannelLoad)
                        {
                            SelectChannelIndex(ma);
                        }
                        else
                        {
                            // When _Status for the current channel is anything but 2, the load
                            // screen is shown. When it equals 2, the saved page is restored, and
                            // ReturnState chooses between the load screen and the day view.
                            if (_Status[ma] != 2)
                            {
                                BuildLoadScreen();
                                CurrentState = StateChannelLoad;
                                _Current_Channel = ma;
                                Repaint();
                            }
                            else
                            {
                                PageIndex = SavedPageIndex;
                                if (ReturnState == StateChannelLoad)
                                {
                                    BuildLoadScreen();
                                    CurrentState = StateChannelLoad;
                                }
                                else
                                {
                                    ResetScreen();
                                    CurrentState = StateChannelDay;
                                }
                                SavedFocus = 0;
                                _Current_Channel = ma;
                                Repaint();
                            }
                        }
                    }
                    else
                    {
                        IsRestoringFocus = true;
                        GoBack();
                    }
                }
            }
        }
        /// <summary>
        /// Puts the form into the download state and starts the worker for the given request type.
        /// The cancel flag is cleared first, so a cancel left over from an earlier download does
        /// not stop this one. CurrentScreen is set to null so no menu screen remains behind the
        /// progress view. The ProgressBar instance is created once and reused, but initialize runs
        /// with realVS and realSH on every call.
        /// </summary>
        private void StartLoading(int type)
        {
            IsDownloadCancelled = false;
            current_request = type;
            CurrentScreen = null;
            CurrentState = StateDownload;
            WorkKind = WorkDownload;
            if (ProgressView == null)
            {
                ProgressView = ProgressBar.getInstance(this);
            }
            ProgressView.initialize(realVS, realSH);
            IsLoadingPrograms = true;
            StartWorker();
        }

        /// <summary>
        /// Reads the channel checkboxes from the current screen. The box for channel i is component
        /// i + 1, because the first component is skipped. The channel-list screen must therefore be
        /// current and hold at least _Size + 1 components.
        /// </summary>
        private void ApplyChannelChecks()
        {
            Vector vector = CurrentScreen.getComponents();
            for (int i = 0; i < _Size; i++)
            {
                bool state = ((Djaz.Components.Checkbox)vector.elementAt(i + 1)).state;
                // Checked channels with status 2 stay 2. Those with status 3 keep it but have
                // their date reset. Those below 2 become 1. An unchecked channel becomes 0 and its
                // date is reset to a different string.
                if (state && _Status[i] == 2)
                {
                    _Status[i] = 2;
                }
                else if (state && _Status[i] == 3)
                {
                    _Status[i] = 3;
                    _Date[i] = ResourceLoader.LoadEmbeddedString(9164);
                }
                else if (state && _Status[i] < 2)
                {
                    _Status[i] = 1;
                }
                else if (!state)
                {
                    _Status[i] = 0;
                    _Date[i] = ResourceLoader.LoadEmbeddedString(9188);
                }
            }
            // The selection is rebuilt from the new statuses before SaveRecord(2) stores them.
            RebuildSelection();
            SaveRecord(2);
        }

        /// <summary>
        /// Recomputes the selected channels as two parallel lists, one of indexes into ChannelId
        /// (_Selected) and one of channel IDs (_Selected_ID), and loads an icon for each ID into
        /// _Selected_ICON. It shows the wait cursor while icons load.
        /// </summary>
        private void RebuildSelection()
        {
            Cursor.Current = Cursors.WaitCursor;
            Vector vector = new Vector(_Size);
            Vector vector2 = new Vector(_Size);
            _Selected_ICON = new System.Collections.Hashtable(_Size);
            // With no previous selection, every channel whose status is above 0 is taken in
            // ChannelId order.
            if (_Selected == null)
            {
                for (int i = 0; i < _Size; i++)
                {
                    if (_Status[i] > 0)
                    {
                        vector.addElement(i);
                        vector2.addElement(ChannelId[i]);
                        _Selected_ICON.Add(ChannelId[i], FileStore.getInstance().loadingImage(ChannelId[i] + ResourceLoader.LoadEmbeddedString(9212)));
                    }
                }
            }
            else
            {
                // With a previous selection, its order is kept. Each old ID still present in
                // ChannelId is taken first at its new index. Channels newly set above 0 are then
                // appended in ChannelId order, and channels now at status 0 are removed.
                Vector vector3 = new Vector(_Size);
                for (int k = 0; k < _Size; k++)
                {
                    vector3.addElement(ChannelId[k]);
                }
                // For example, old IDs {7, 3} with ChannelId {3, 5, 7}, where 5 has just been
                // checked and 3 unchecked, give {7, 3}, then {7, 3, 5}, then {7, 5}. _Selected is
                // then {2, 1}.
                for (int j = 0; j < _Selected.Length; j++)
                {
                    int num = vector3.indexOf(_Selected_ID[j]);
                    if (num > -1)
                    {
                        vector.addElement(num);
                        vector2.addElement(_Selected_ID[j]);
                        _Selected_ICON.Add(_Selected_ID[j], FileStore.getInstance().loadingImage(_Selected_ID[j] + ResourceLoader.LoadEmbeddedString(9224)));
                    }
                }
                for (int l = 0; l < _Size; l++)
                {
                    int num2 = l;
                    int num3 = ChannelId[l];
                    if (vector2.indexOf(num3) < 0 && _Status[l] > 0)
                    {
                        vector.addElement(num2);
                        vector2.addElement(num3);
                        _Selected_ICON.Add(num3, FileStore.getInstance().loadingImage(num3 + ResourceLoader.LoadEmbeddedString(9236)));
                    }
                    else if (vector2.indexOf(num3) > -1 && _Status[l] == 0)
                    {
                        // The removal index is looked up in the index list. Both vectors are
                        // removed at that position, so the two lists stay aligned.
                        int index = vector.indexOf(num2);
                        vector.removeElementAt(index);
                        vector2.removeElementAt(index);
                    }
                }
            }
            int num5 = vector.size();
            // When nothing is left, all three selection fields become null, so later code sees "no
            // channels selected" as null and not as an empty array.
            if (num5 > 0)
            {
                _Selected = new int[num5];
                _Selected_ID = new int[num5];
                for (int i = 0; i < num5; i++)
                {
                    _Selected[i] = (int) vector.elementAt(i);
                    _Selected_ID[i] = (int) vector2.elementAt(i);
                }
            }
            else
            {
                _Selected = null;
                _Selected_ID = null;
                _Selected_ICON = null;
            }
        }

        /// <summary>
        /// Returns the checked state of each channel's checkbox without changing any channel data.
        /// It uses the same i + 1 component offset as ApplyChannelChecks, so the channel-list
        /// screen must be current.
        /// </summary>
        private bool[] GetCheckboxStates()
        {
            Vector vector = CurrentScreen.getComponents();
            bool[] flagArray = new bool[_Size];
            for (int i = 0; i < _Size; i++)
            {
                flagArray[i] = ((Djaz.Components.Checkbox)vector.elementAt(i + 1)).state;
            }
            return flagArray;
        }
    }
}

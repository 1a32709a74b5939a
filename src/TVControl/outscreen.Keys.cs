using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Djaz.Components;
using Microsoft.WindowsCE.Forms;
using App.Menus;

namespace TVControl
{
    public partial class  outscreen : System.Windows.Forms.Form {

        public void Key(int keyCode) {
            SaveNavigationState();
            if (keyCode == KEY_POUND && PreviousMenuIndex == 0 && CurrentScreen != null
                    && (CurrentState & MenuMask) == 0 && CurrentScreen.getTypeComponent() != Djaz.Components.Component.TEXT_FIELD) {
                PreviousMenuIndex = 1;
                IsLogAppend = true;
                IsShowingAlert = false;
                IsMenuVisible = true;
                StartTimeProcess(3000L);
                Repaint();
                return;
            }
            if (keyCode == KEY_STAR && PreviousMenuIndex == 0 && CurrentScreen != null
                    && (CurrentState & MenuMask) == 0
                    && CurrentScreen.getTypeComponent() != Djaz.Components.Component.TEXT_FIELD) {
                PreviousMenuIndex = 2;
                IsLogAppend = true;
                IsShowingAlert = false;
                IsMenuVisible = true;
                StartTimeProcess(3000L);
                Repaint();
                return;
            }

            if (PreviousMenuIndex > 0 && keyCode == RIGHT_SOFT_KEY) {
                PreviousMenuIndex = 0;
                IsLogging = IsLogAppend = false;
                IsPaused = true;
                CurrentState = PreviousReturnState;
                IsMenuVisible = true;
                Repaint();
                return;
            }

            if (PreviousMenuIndex == 1
                    && (keyCode == KEY_POUND
                    || keyCode == KEY_STAR || (keyCode >= KEY_NUM0 && keyCode <= KEY_NUM9))) {
                IsLogging = IsLogAppend = false;
                IsPaused = true;
                if (keyCode == KEY_POUND) {
                    ScratchText = ResourceLoader.LoadEmbeddedString(8646);
                } else if (keyCode == KEY_STAR) {
                    ScratchText = ResourceLoader.LoadEmbeddedString(8652);
                } else {
                    ScratchText = DigitKeyText(keyCode);
                }
                ChangeState(PreviousReturnState);
                Repaint(true);
                PreviousMenuIndex = 0;
                ScratchText = "";
                DispatchDirectKey(keyCode);
                return;
            }

            if (PreviousMenuIndex == 2
                    && (keyCode == KEY_POUND
                    || keyCode == KEY_STAR || (keyCode >= KEY_NUM0 && keyCode <= KEY_NUM9))) {
                IsLogging = IsLogAppend = false;
                IsPaused = true;
                if (keyCode == KEY_POUND) {
                    ScratchText = ResourceLoader.LoadEmbeddedString(8658);
                } else if (keyCode == KEY_STAR) {
                    ScratchText = ResourceLoader.LoadEmbeddedString(8664);
                } else {
                    ScratchText = DigitKeyText(keyCode);
                }
                ChangeState(PreviousReturnState);
                Repaint(true);
                PreviousMenuIndex = 0;
                ScratchText = DigitKeyText(keyCode);
                DispatchAlternateKey(keyCode);
                return;
            }

            if (IsLogging) {
                if (AlertView.Key(keyCode)) {
                    Repaint();
                }
                return;
            }

            if (PreviousMenuIndex != 0) {
                return;
            }

            switch (CurrentState) {

                case MenuChannels:
                    if (keyCode == RIGHT_SOFT_KEY || keyCode == JOY_KEY
                            || keyCode == (int.Parse(option[22]) != 0 ? RIGHT_KEY : -21329)
                            || keyCode == KEY_NUM5 || keyCode == KEY_NUM6) {
                        HandleMenuSelection(int.Parse(option[22]) == 0 ? CurrentMenu.getPID() : CurrentMenu.getID());
                    } else {
                        if (int.Parse(option[22]) != 0
                                && (keyCode == LEFT_KEY || keyCode == KEY_NUM4) && main_menu_opened) {
                            ShowOptionMenu();
                            HasPendingUpdate = true;
                            CurrentState = MenuMain;
                            Repaint();
                            return;
                        }
                        if (int.Parse(option[22]) != 0
                                && (keyCode == LEFT_SOFT_KEY || keyCode == LEFT_KEY)) {
                            IsMenuVisible = true;
                            GoBack();
                            return;
                        }
                        if (int.Parse(option[22]) == 0 && keyCode == LEFT_SOFT_KEY) {
                            IsMenuVisible = true;
                            GoBack();
                        } else if (CurrentMenu.Key(keyCode)) {
                            Repaint();
                        }
                    }
                    break;

                case MenuMain:
                case MenuView:
                case MenuLoad:
                case MenuSettings:
                case MenuHelp:
                case MenuChannelList:
                case MenuService:
                case MenuSettingsSave:
                case MenuSearch:
                case MenuSearchHistory:
                case MenuProgram:
                    if (keyCode == RIGHT_SOFT_KEY || keyCode == JOY_KEY
                            || keyCode == RIGHT_KEY || keyCode == KEY_NUM5
                            || keyCode == KEY_NUM6) {
                        HandleMenuCancel();
                        return;
                    }
                    if ((keyCode == LEFT_KEY || keyCode == KEY_NUM4)
                            && CurrentState != MenuMain && main_menu_opened) {
                        ShowOptionMenu();
                        HasPendingUpdate = true;
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (IsLeftKey(keyCode)
                            && CurrentState != MenuSearchHistory
                            && CurrentState != MenuChannelList
                            && CurrentState != MenuService
                            && CurrentState != MenuSettingsSave
                            && CurrentState != MenuSearch) {
                        IsMenuVisible = true;
                        GoBack();
                        return;
                    }
                    if (IsLeftKey(keyCode)) {
                        switch (CurrentState) {
                            case MenuChannelList:
                                BuildChannelScreen();
                                CurrentState = StateChannelList;
                                break;
                            case MenuService:
                                BuildLabelScreen(ResourceLoader.LoadEmbeddedString(8770), GetTrafficStats());
                                CurrentState = StateTraffic;
                                break;
                            case MenuSettingsSave:
                                BuildSettingsScreen();
                                CurrentState = StateSettings;
                                break;
                            case MenuSearch:
                            case MenuSearchHistory:
                                BuildTextEntryScreen();
                                CurrentState = StateSearchEntry;
                                break;
                        }
                        IsMenuVisible = true;
                        Repaint();
                        return;
                    }
                    if (CurrentMenu.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateChannelLoad:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        ConfirmDeleteSelection();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5)
                            && _Selected != null && _Selected.Length > 0) {
                        if (CurrentScreen.focusedIndex == 1) {
                            _Current_Channel = (_Current_Channel == 100000 ? _Selected[0]
                                    : _Current_Channel);
                            StartLoading(3);
                        } else if (CurrentScreen.focusedIndex == 2) {
                            _Current_Channel = (_Current_Channel == 100000 ? _Selected[0]
                                    : _Current_Channel);
                            StartLoading(0);
                        }
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateChannelDay:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if ((keyCode == LEFT_KEY || keyCode == KEY_NUM4) && SelectionIndex > 0) {
                        if (int.Parse(option[7]) == 1) {
                            AlarmMinutes = MaskOne;
                            scrooling();
                            return;
                        }
                        SelectionIndex--;
                        ResetScreen();
                        Repaint();
                        return;
                    }
                    if ((keyCode == RIGHT_KEY || keyCode == KEY_NUM6) && SelectionIndex < PageIndex) {
                        if (int.Parse(option[7]) == 1) {
                            AlarmMinutes = MaskTwo;
                            scrooling();
                            return;
                        }
                        SelectionIndex++;
                        ResetScreen();
                        Repaint();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && !IsOverlayShown) {
                        bool hasIcon = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasIcon();
                        IsOverlayShown = false;
                        if (IsPaused && hasIcon) {
                            AlertText = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).IconData;
                            IsMenuVisible = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && IsOverlayShown) {
                        IsPaused = true;
                        IsOverlayShown = false;
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint(false);
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        ConfirmDeleteSelection();
                        return;
                    }
                    if (keyCode == KEY_NUM0) {
                        ChannelEntry currTemp = (ChannelEntry)CurrentScreen.getFocusedComponents();
                        currTemp.isFavorite = !currTemp.isFavorite;
                        add2favorite(currTemp.Range, currTemp.isFavorite);
                        Repaint();
                    }
                    break;

                case StateSearchEntry:
                    if (keyCode == LEFT_SOFT_KEY) {
                        main_menu_opened = false;
                        ActiveMenuTitle = TextField.getText();
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8670), search_menuSTR);
                        CurrentState = MenuSearch;
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.getTypeComponent() == Djaz.Components.Component.TEXT_FIELD && search_memory != null
                            && search_memory.Length > 0 && (keyCode == JOY_KEY || keyCode == RIGHT_KEY)) {
                        main_menu_opened = false;
                        ActiveMenuTitle = TextField.getText();
                        ShowMenuItems(ResourceLoader.LoadEmbeddedString(8684),
                                search_memory);
                        CurrentState = MenuSearchHistory;
                        Repaint();
                    }
                    break;

                case StateAlert:
                    if (AlertView.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY
                            || keyCode == JOY_KEY) {
                        new_news = IsSearching = IsDirty = IsShowingAlert = IsFiltered = IsSorted = IsRefreshing
                                = allert_no_prog = security_reminder = false;
                        if (ReturnState != StateNone) {
                            ChangeState(ReturnState);
                        } else {
                            SelectedMenuLine = menu_line = -1;
                            StartLoadList();
                        }
                        Repaint();
                    }
                    break;

                case StateDescription:
                    if (keyCode == RIGHT_SOFT_KEY
                            || keyCode == JOY_KEY) {
                        IsMenuVisible = true;
                        ChangeState(ReturnState);
                        if (CurrentState == StateChannelDay
                                || CurrentState == StateNowOnAir
                                || CurrentState == StateSearchResults) {
                            if (keyCode != RIGHT_SOFT_KEY) {
                                IsOverlayShown = true;
                            }
                        }
                        Repaint();
                    } else {
                        if (AlertView.Key(keyCode)) {
                            Repaint();
                        }
                    }
                    break;

                case StateSearchResults:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        ConfirmDeleteSelection();
                        return;
                    }
                    if (keyCode == RIGHT_KEY) {
                        IsMenuVisible = true;
                        IsLocked = true;
                        int tmp_n = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Range[1];
                        ChannelNumber = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Range[2];
                        ProgramNumber = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Range[0];
                        SelectChannelIndex(tmp_n);
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && !IsOverlayShown) {
                        bool tempBool = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasIcon();
                        IsOverlayShown = false;
                        if (IsPaused && tempBool) {
                            AlertText = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).IconData;
                            IsMenuVisible = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && IsOverlayShown) {
                        IsPaused = true;
                        IsOverlayShown = false;
                    }
                    break;

                case StateNowOnAir:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        ConfirmDeleteSelection();
                        return;
                    }
                    if (keyCode == RIGHT_KEY) {
                        IsMenuVisible = true;
                        int tmp_n = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Range[1];
                        ChannelNumber = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Range[2];
                        SelectChannelIndex(tmp_n);
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && !IsOverlayShown) {
                        bool tempBool = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasIcon();
                        IsOverlayShown = false;
                        if (IsPaused && tempBool) {
                            AlertText = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).IconData;
                            IsMenuVisible = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && IsOverlayShown) {
                        IsPaused = true;
                        IsOverlayShown = false;
                    }
                    break;

                case StateChannelList:
                    if (IsKeyHandled) {
                        return;
                    }
                    if (keyCode == LEFT_SOFT_KEY) {
                        ButtonStates = GetCheckboxStates();
                        main_menu_opened = false;
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8702), chanelsmenuSTR);
                        CurrentState = MenuChannelList;
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateSelectedChannels:
                    if (keyCode == LEFT_SOFT_KEY) {
                        HandleLeftSoftKeyAction();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY || keyCode == JOY_KEY
                            || keyCode == KEY_NUM5) {
                        IsMenuVisible = true;
                        BuildChannelEditScreen();
                        CurrentState = StateChannelEdit;
                        Repaint();
                        return;
                    }
                    if (keyCode == LEFT_KEY || keyCode == KEY_NUM4) {
                        if (NewsOffset - 1 > 0) {
                            int size = _Selected.Length;

                            Djaz.Components.Vector temp = new Djaz.Components.Vector(size);

                            for (int i = 0; i < size; ++i) {
                                temp.addElement(_Selected[i].ToString());
                            }

                            String temp_s = (String)temp.elementAt(NewsOffset - 1);
                            temp.removeElementAt(NewsOffset - 1);
                            temp.insertElementAt(temp_s, NewsOffset - 2);
                            for (int k = 0; k < size; ++k) {
                                _Selected[k] = int.Parse((String)temp.elementAt(k));
                                _Selected_ID[k] = ChannelId[_Selected[k]];
                            }

                            IsKeyHandled = true;
                            SavedFocusIndex = NewsOffset - 1;

                            BuildSelectedScreen();
                            CurrentState = StateSelectedChannels;
                            Repaint();
                        }
                        return;
                    }
                    if (keyCode == RIGHT_KEY || keyCode == KEY_NUM6) {
                        int size = _Selected.Length;
                        Djaz.Components.Vector temp = new Djaz.Components.Vector(size);

                        for (int i = 0; i < size; ++i) {
                            temp.addElement(_Selected[i].ToString());
                        }
                        if (NewsOffset < size) {
                            String temp_s = (String)temp.elementAt(NewsOffset - 1);
                            temp.removeElementAt(NewsOffset - 1);
                            temp.insertElementAt(temp_s, NewsOffset);
                            for (int k = 0; k < size; ++k) {
                                _Selected[k] = int.Parse((String)temp.elementAt(k));
                                _Selected_ID[k] = ChannelId[_Selected[k]];
                            }

                            IsKeyHandled = true;
                            SavedFocusIndex = NewsOffset + 1;
                            BuildSelectedScreen();
                            CurrentState = StateSelectedChannels;
                            Repaint();
                        }
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateChannelEdit:
                    if (keyCode == LEFT_SOFT_KEY) {
                        _Name[_Selected[NewsOffset - 1]] = TextField.getText();
                        _TimeShift[_Selected[NewsOffset - 1]] = dateFormat.ToTimeShift(BuildLeftSelectionKey());
                        BuildSelectedScreen();
                        CurrentState = StateSelectedChannels;
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateSettings:
                    if (keyCode == LEFT_SOFT_KEY) {
                        main_menu_opened = false;
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8732), seting_menuSTR);
                        CurrentState = MenuSettingsSave;
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateFavorites:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if ((keyCode == LEFT_KEY || keyCode == KEY_NUM4) && SelectionIndex > 0) {
                        if (int.Parse(option[7]) == 1) {
                            AlarmMinutes = MaskOne;
                            scrooling();
                            return;
                        }
                        SelectionIndex--;
                        ShowFavorites();
                        Repaint();
                        return;
                    }
                    if ((keyCode == RIGHT_KEY || keyCode == KEY_NUM6) && SelectionIndex < PageIndex) {
                        if (int.Parse(option[7]) == 1) {
                            AlarmMinutes = MaskTwo;
                            scrooling();
                            return;
                        }
                        SelectionIndex++;
                        ShowFavorites();
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        ConfirmDeleteSelection();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if (keyCode == JOY_KEY || keyCode == KEY_NUM5) {
                        bool tempBool = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasIcon();
                        IsOverlayShown = false;
                        if (IsPaused && tempBool) {
                            AlertText = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).IconData;
                            IsMenuVisible = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    if (keyCode == KEY_NUM0) {
                        ChannelEntry currTemp = (ChannelEntry)CurrentScreen.getFocusedComponents();
                        currTemp.isFavorite = !currTemp.isFavorite;
                        add2favorite(currTemp.Range, currTemp.isFavorite);
                        Repaint();
                    }
                    break;

                case StateTraffic:
                    if (keyCode == LEFT_SOFT_KEY) {
                        main_menu_opened = false;
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8754), servisemenuSTR);
                        CurrentState = MenuService;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        GoBack();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateHelp:
                case StateAbout:
                case StateNews:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY || keyCode == JOY_KEY
                            || keyCode == KEY_NUM5) {
                        ConfirmDeleteSelection();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                case StateDownload:
                    if (keyCode == RIGHT_SOFT_KEY) {
                        IsTimerPaused = true;
                    }
                    break;
            }
        }

        private bool IsLeftKey(int k){
            if (k == LEFT_SOFT_KEY || k == LEFT_KEY) {
                return true;
            }
            return false;
        }

        private void ConfirmDeleteSelection() {
            if (_Selected != null && _Selected.Length > 0) {
                ShowChannelMenu(ResourceLoader.LoadEmbeddedString(8788));
                CurrentState = MenuChannels;
            }
            Repaint();
        }

        private void OpenContextMenu() {

            context_menu_flag = true;
            IsMuted = IsRefreshPending = false;
            main_menu_opened = false;

            ShowMenuItems(ResourceLoader.LoadEmbeddedString(8804), GetMenuItems());
            CurrentState = MenuProgram;
            Repaint(true);
        }

        private void DispatchDirectKey(int keyCode) {

            switch (keyCode) {
                case 100:
                    Repaint();
                    break;
                case 110:
                    if (_Selected != null && _Selected.Length > 0) {
                        _Current_Channel = (_Current_Channel == 100000 ? _Selected[0]
                                : _Current_Channel);
                        StartLoading(3);
                    }
                    Repaint();
                    break;
                case 120:
                    if (_Selected != null && _Selected.Length > 0) {
                        StartLoading(0);
                    }
                    Repaint();
                    break;
                case 130:
                    if (news_text == null) {
                        StartLoading(1);
                    } else {
                        SelectedMenuLine = 100;
                        BuildNewsScreen();
                        CurrentState = StateNews;
                        Repaint();
                    }
                    Repaint();
                    break;
                case 140:
                    Repaint();
                    break;
                case 150:
                    Repaint();
                    break;
                case 160:
                    Repaint();
                    break;
                case 170:
                    Repaint();
                    break;
                case 180:
                    Repaint();
                    break;
                case 190:
                    Repaint();
                    break;
                case 200:
                    SaveAndExit();
                    break;
                case 210:
                    Repaint();
                    break;
            }
        }

        private void DispatchAlternateKey(int keyCode) {
            switch (keyCode) {
                case 100:
                    Repaint();
                    break;
                case 110:
                    RunSearch();
                    break;
                case 120:
                    NewsOffset = 0;
                    BuildTextEntryScreen();
                    CurrentState = StateSearchEntry;
                    Repaint();
                    break;
                case 130:
                    BuildChannelScreen();
                    CurrentState = StateChannelList;
                    Repaint();
                    break;
                case 140:
                    Repaint();
                    break;
                case 150:
                    Repaint();
                    break;
                case 160:
                    Repaint();
                    break;
                case 170:
                    Repaint();
                    break;
                case 180:
                    Repaint();
                    break;
                case 190:
                    Repaint();
                    break;
                case 200:
                    Repaint();
                    break;
                case 210:
                    ReturnToListPage();
                    break;
            }
        }

        private void HandleLeftSoftKeyAction() {
            CurrentPage = LastKey;
            if (ReturnState == StateChannelDay) {
                CurrentState = StateNone;
                if (ProgressView == null) {
                    ProgressView = ProgressBar.getInstance(this);
                }
                ProgressView.initialize(ScreenHeight, ScreenWidth);
                PlayChannel(_Selected[menu_line]);
                return;
            }
            SelectedMenuLine = menu_line = -1;
            _Current_Channel = 100000;
            StartLoadList();
        }

        private void SelectChannelIndex(int index) {
            IsBuilding = false;
            NewsOffset = 0;
            PlayChannel(index);
        }

        private void RunSearch() {
            IsBuilding = false;
            FavoriteIds = GetDistinctFavoriteColumn(DefaultTimeout);
            if (!IsProgramRequested && FavoriteIds != null && FavoriteIds.Length > 0) {
                NewsOffset = 0;
                SelectedMenuLine = 100;
                ReminderIndex = PageIndex;
                StartLoadFavorites();
                return;
            }
            IsRefreshing = true;
            if (ReturnState != StateNone) {
                ChangeState(ReturnState);
            } else {
                buildChannelScreen();
                CurrentState = StateChannelLoad;
                buildMenuBuffer();
            }
            Repaint(true);
        }

        private void ReturnToListPage() {
            IsBuilding = false;
            NewsOffset = 0;
            SelectedMenuLine = 100;
            ReminderIndex = PageIndex;
            StartLoadList();
        }

        private void SaveAndExit() {

            if (TrayIcon != null) {
                TrayIcon.Remove();
            }
            IsLoadingPrograms = true;
            IsMenuVisible = true;
            GoBack();
            System.Windows.Forms.Application.DoEvents();
            Delay(100);
            SetProgress(7);
            UpdateProgress(ReminderText, 2);
            SaveRecord(1);
            UpdateProgress(ReminderText, 3);
            SaveRecord(4);
            UpdateProgress(ReminderText, 4);
            SaveRecord(2);
            UpdateProgress(ReminderText, 5);
            SaveRecord(6);
            UpdateProgress(ReminderText, 6);
            SaveRecord(3);
            UpdateProgress(ResourceLoader.LoadEmbeddedString(8818), 7);
            Delay(400);
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.Exit();
        }

        private void GoBack() {
            if (IsProgramRequested || IsLoadingChannel) {
                if (ReturnState == StateChannelDay) {
                    buildChannelScreen();
                    CurrentState = StateChannelLoad;
                    Repaint(true);
                    return;
                }
            }
            if (CurrentState == StateChannelList) {
                ButtonStates = null;
            }

            CurrentPage = LastKey;
            if (ReturnState != StateNone) {
                ChangeState(ReturnState);
            } else {
                buildChannelScreen();
                CurrentState = StateChannelLoad;
            }
            Repaint(true);
        }
    }
}

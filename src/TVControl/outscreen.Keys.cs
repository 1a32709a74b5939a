/*
 * Turns each key press on the form into screen and menu changes, driven by a state machine held in
 * CurrentState. Key first records navigation state. It then handles the two-key hot-key sequences
 * started by pound or star, gated by HotKeyMode, and only after that dispatches on CurrentState.
 * Each branch builds a screen or menu through shared helpers, sets CurrentState and repaints, with
 * ReturnState and PreviousReturnState marking where to go back to. The private helpers at the end
 * (GoBack, OpenFavorites, SaveAndExit and others) are shared by several branches and by the
 * hot-key actions, so a change to one of them affects every caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Djaz.Components;
using Microsoft.WindowsCE.Forms;
using App.Menus;

namespace TVControl
{
    public partial class  outscreen : System.Windows.Forms.Form {

        /// <summary>
        /// Entry point for a key code. The hot-key checks run before the state switch, so while a
        /// hot-key sequence is pending the per-state handlers never see the key.
        /// </summary>
        public void Key(int keyCode) {
            // Runs before any branch, so even keys that are swallowed later still pass through it.
            SaveNavigationState();
            // Pound starts hot-key mode 1, but only when no sequence is active, a screen exists,
            // no menu bit is set in CurrentState, and the focused component is not a text field.
            // Inside a text field the same key reaches the normal handlers.
            if (keyCode == KEY_POUND && HotKeyMode == 0 && CurrentScreen != null
                    && (CurrentState & MenuMask) == 0 && CurrentScreen.getTypeComponent() != Djaz.Components.Component.TEXT_FIELD) {
                HotKeyMode = 1;
                IsHotKeysPending = true;
                IsFontChanged = false;
                IsRestoringFocus = true;
                // Both prefixes pass the same 3000L value to the hold timer and then return, so
                // the prefix key itself does nothing else.
                StartHoldTimer(3000L);
                Repaint();
                return;
            }
            // Same gate as the pound branch, but it selects hot-key mode 2, whose second key is
            // routed to RunStarHotKey.
            if (keyCode == KEY_STAR && HotKeyMode == 0 && CurrentScreen != null
                    && (CurrentState & MenuMask) == 0
                    && CurrentScreen.getTypeComponent() != Djaz.Components.Component.TEXT_FIELD) {
                HotKeyMode = 2;
                IsHotKeysPending = true;
                IsFontChanged = false;
                IsRestoringFocus = true;
                StartHoldTimer(3000L);
                Repaint();
                return;
            }

            // The right soft key cancels either hot-key mode without running an action.
            if (HotKeyMode > 0 && keyCode == RIGHT_SOFT_KEY) {
                HotKeyMode = 0;
                IsHotKeysShown = IsHotKeysPending = false;
                IsJoyReleased = true;
                // Restores the state by plain assignment, whereas the completion branches below go
                // through ChangeState.
                CurrentState = PreviousReturnState;
                IsRestoringFocus = true;
                Repaint();
                return;
            }

            // Second key of a pound sequence. Only pound, star and the digits 0 to 9 complete it.
            // Any other key falls through and is swallowed by the HotKeyMode check further down.
            if (HotKeyMode == 1
                    && (keyCode == KEY_POUND
                    || keyCode == KEY_STAR || (keyCode >= KEY_NUM0 && keyCode <= KEY_NUM9))) {
                IsHotKeysShown = IsHotKeysPending = false;
                IsJoyReleased = true;
                if (keyCode == KEY_POUND) {
                    HotKeyText = ResourceLoader.LoadEmbeddedString(8646);
                } else if (keyCode == KEY_STAR) {
                    HotKeyText = ResourceLoader.LoadEmbeddedString(8652);
                } else {
                    // Digit keys take their label from DigitKeyText; only pound and star load a
                    // fixed embedded string.
                    HotKeyText = DigitKeyText(keyCode);
                }
                // The previous state is restored before the action runs, so the action starts from
                // the screen that was showing before the prefix key.
                ChangeState(PreviousReturnState);
                Repaint(true);
                HotKeyMode = 0;
                // HotKeyText is set only for the Repaint(true) call above and is cleared before
                // the action runs.
                HotKeyText = "";
                // The raw key code, not the label, selects the action.
                RunPoundHotKey(keyCode);
                return;
            }

            // Second key of a star sequence; it is handled like the pound case but labelled with
            // different strings and dispatched to RunStarHotKey.
            if (HotKeyMode == 2
                    && (keyCode == KEY_POUND
                    || keyCode == KEY_STAR || (keyCode >= KEY_NUM0 && keyCode <= KEY_NUM9))) {
                IsHotKeysShown = IsHotKeysPending = false;
                IsJoyReleased = true;
                if (keyCode == KEY_POUND) {
                    HotKeyText = ResourceLoader.LoadEmbeddedString(8658);
                } else if (keyCode == KEY_STAR) {
                    HotKeyText = ResourceLoader.LoadEmbeddedString(8664);
                } else {
                    HotKeyText = DigitKeyText(keyCode);
                }
                ChangeState(PreviousReturnState);
                Repaint(true);
                HotKeyMode = 0;
                HotKeyText = "";
                RunStarHotKey(keyCode);
                return;
            }

            // While the hot-key panel is shown, keys go only to AlertView, and a repaint follows
            // only when AlertView reports the key as used.
            if (IsHotKeysShown) {
                if (AlertView.Key(keyCode)) {
                    Repaint();
                }
                return;
            }

            // Swallows every remaining key while a prefix is pending, for example a directional
            // key after pound.
            if (HotKeyMode != 0) {
                return;
            }

            // Per-state handling. States that are not listed here ignore the key.
            switch (CurrentState) {

                // Channel menu. option[22] switches between two layouts, and that changes both
                // which keys select and which identifier is passed on.
                case MenuChannels:
                    // RIGHT_KEY counts as a select key only when option[22] is non-zero; otherwise
                    // the comparison uses a fixed constant in its place.
                    if (keyCode == RIGHT_SOFT_KEY || keyCode == JOY_KEY
                            || keyCode == (int.Parse(option[22]) != 0 ? RIGHT_KEY : -21329)
                            || keyCode == KEY_NUM5 || keyCode == KEY_NUM6) {
                        // With option[22] equal to 0 the menu's PID is passed, otherwise its ID.
                        HandleMenuSelection(int.Parse(option[22]) == 0 ? CurrentMenu.getPID() : CurrentMenu.getID());
                    } else {
                        // In the non-zero layout, left or 4 returns to the main menu only if it
                        // was opened from there. If main_menu_opened is false, LEFT_KEY falls to
                        // the next check and goes back instead.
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
                            IsRestoringFocus = true;
                            GoBack();
                            return;
                        }
                        // In the zero layout, only the left soft key goes back; LEFT_KEY and 4 are
                        // passed to the menu itself.
                        if (int.Parse(option[22]) == 0 && keyCode == LEFT_SOFT_KEY) {
                            IsRestoringFocus = true;
                            GoBack();
                        } else if (CurrentMenu.Key(keyCode)) {
                            Repaint();
                        }
                    }
                    break;

                // All option menus share one handler. Right-side keys, joystick and 5 close the
                // menu; left-side keys go up a level or back to the screen underneath.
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
                    // From a sub-menu opened from the main menu, left or 4 reopens the main menu.
                    // On MenuMain itself this is skipped, and 4 then reaches CurrentMenu.Key,
                    // because IsLeftKey does not include KEY_NUM4.
                    if ((keyCode == LEFT_KEY || keyCode == KEY_NUM4)
                            && CurrentState != MenuMain && main_menu_opened) {
                        ShowOptionMenu();
                        HasPendingUpdate = true;
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    // For menus shown over an ordinary screen, a left key returns through GoBack.
                    // The five states excluded here sit over screens that GoBack does not rebuild,
                    // so they are handled below.
                    if (IsLeftKey(keyCode)
                            && CurrentState != MenuSearchHistory
                            && CurrentState != MenuChannelList
                            && CurrentState != MenuService
                            && CurrentState != MenuSettingsSave
                            && CurrentState != MenuSearch) {
                        IsRestoringFocus = true;
                        GoBack();
                        return;
                    }
                    // Rebuilds the screen that opened the menu. For example, MenuSettingsSave goes
                    // back to a freshly built settings screen in StateSettings.
                    if (IsLeftKey(keyCode)) {
                        switch (CurrentState) {
                            case MenuChannelList:
                                BuildChannelListScreen();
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
                        IsRestoringFocus = true;
                        Repaint();
                        return;
                    }
                    // Any other key moves within the menu.
                    if (CurrentMenu.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                // Load screen: the left soft key opens the option menu and the right soft key
                // opens the channel menu.
                case StateChannelLoad:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        OpenChannelMenu();
                        return;
                    }
                    // Selection needs at least one selected channel.
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5)
                            && _Selected != null && _Selected.Length > 0) {
                        // The focused row picks the load mode, 3 for row 1 and 0 for row 2. If
                        // _Current_Channel still equals 100000, the first selected channel is used
                        // first. Any other row only repaints.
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
                    // Keys not handled above go to the screen component; a repaint happens only if
                    // it used the key.
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                // Day view of one channel, paged by SelectionIndex from 0 to PageIndex.
                case StateChannelDay:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    // The bound checks stop paging at the ends. For example, with SelectionIndex 0
                    // a left press falls through to the later checks.
                    if ((keyCode == LEFT_KEY || keyCode == KEY_NUM4) && SelectionIndex > 0) {
                        // When option[7] is 1 the page change is animated through scrooling in the
                        // slide direction. Otherwise the index changes at once and the screen is
                        // reset.
                        if (int.Parse(option[7]) == 1) {
                            SlideDirection = SlideLeft;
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
                            SlideDirection = SlideRight;
                            scrooling();
                            return;
                        }
                        SelectionIndex++;
                        ResetScreen();
                        Repaint();
                        return;
                    }
                    // The joystick or 5 opens the description if the entry has one and
                    // IsJoyReleased is set; otherwise it opens the program context menu.
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && !IsDescriptionClosed) {
                        bool hasIcon = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasDescription();
                        IsDescriptionClosed = false;
                        if (IsJoyReleased && hasIcon) {
                            // The description is taken from the focused entry before GoBack
                            // changes the state, then shown as alert text in StateDescription.
                            DescriptionBytes = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Description;
                            IsRestoringFocus = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    // After a description is closed with the joystick, the next joystick or 5
                    // press only clears the flag and does not reopen anything.
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && IsDescriptionClosed) {
                        IsJoyReleased = true;
                        IsDescriptionClosed = false;
                        return;
                    }
                    // Here the screen gets the key only after the joystick checks, so the joystick
                    // and 5 never reach it in this state.
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint(false);
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        OpenChannelMenu();
                        return;
                    }
                    // 0 toggles the favorite mark of the focused entry and stores it by the
                    // entry's Code.
                    if (keyCode == KEY_NUM0) {
                        ChannelEntry currTemp = (ChannelEntry)CurrentScreen.getFocusedComponents();
                        currTemp.isFavorite = !currTemp.isFavorite;
                        add2favorite(currTemp.Code, currTemp.isFavorite);
                        Repaint();
                    }
                    break;

                // Search text entry.
                case StateSearchEntry:
                    if (keyCode == LEFT_SOFT_KEY) {
                        main_menu_opened = false;
                        // The typed text is kept in SearchFieldText before the menu replaces the
                        // screen, so the entry screen can be rebuilt from it later.
                        SearchFieldText = TextField.getText();
                        ShowMenu(ResourceLoader.LoadEmbeddedString(8670), search_menuSTR);
                        CurrentState = MenuSearch;
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    // Search history opens only when the focused component is the text field,
                    // history exists, and the screen did not use the joystick or right key itself.
                    if (CurrentScreen.getTypeComponent() == Djaz.Components.Component.TEXT_FIELD && search_memory != null
                            && search_memory.Length > 0 && (keyCode == JOY_KEY || keyCode == RIGHT_KEY)) {
                        main_menu_opened = false;
                        SearchFieldText = TextField.getText();
                        ShowMenuItems(ResourceLoader.LoadEmbeddedString(8684),
                                search_memory);
                        CurrentState = MenuSearchHistory;
                        Repaint();
                    }
                    break;

                // Alert screen: AlertView gets the key first, and any key it uses goes no further.
                case StateAlert:
                    if (AlertView.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY
                            || keyCode == JOY_KEY) {
                        // Closing clears every alert flag at once, so the next alert starts from a
                        // clean set.
                        new_news = IsNothingFound = IsFavoritesMissing = IsFontChanged = IsErrorShown = IsDownloadInterrupted = IsFavoritesEmpty
                                = allert_no_prog = security_reminder = false;
                        // Returns to ReturnState when one is set. Otherwise the menu line resets
                        // to -1 and now-on-air loading starts.
                        if (ReturnState != StateNone) {
                            ChangeState(ReturnState);
                        } else {
                            SelectedMenuLine = menu_line = -1;
                            StartLoadNowOnAir();
                        }
                        Repaint();
                    }
                    break;

                // Description view. Only the right soft key or joystick closes it; other keys
                // scroll it through AlertView.
                case StateDescription:
                    if (keyCode == RIGHT_SOFT_KEY
                            || keyCode == JOY_KEY) {
                        IsRestoringFocus = true;
                        ChangeState(ReturnState);
                        // IsDescriptionClosed is set only when the joystick closed the view and
                        // the return state is a list. That list's closed-flag branch then consumes
                        // the next joystick press.
                        if (CurrentState == StateChannelDay
                                || CurrentState == StateNowOnAir
                                || CurrentState == StateSearchResults) {
                            if (keyCode != RIGHT_SOFT_KEY) {
                                IsDescriptionClosed = true;
                            }
                        }
                        Repaint();
                    } else {
                        if (AlertView.Key(keyCode)) {
                            Repaint();
                        }
                    }
                    break;

                // Search results: soft keys open menus, right jumps to the program's day, and the
                // joystick shows the description.
                case StateSearchResults:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        OpenChannelMenu();
                        return;
                    }
                    // Right opens the channel day for the focused result and sets IsGoToDate so
                    // the date and time in GoToDate and GoToTime are used.
                    if (keyCode == RIGHT_KEY) {
                        IsRestoringFocus = true;
                        IsGoToDate = true;
                        // In an entry's Code array, index 1 is the channel index, index 2 the time
                        // and index 0 the date.
                        int tmp_n = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Code[1];
                        GoToTime = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Code[2];
                        GoToDate = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Code[0];
                        SelectChannelIndex(tmp_n);
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    // Same description logic as the day view, but the screen has already been
                    // offered the key at this point.
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && !IsDescriptionClosed) {
                        bool tempBool = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasDescription();
                        IsDescriptionClosed = false;
                        if (IsJoyReleased && tempBool) {
                            DescriptionBytes = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Description;
                            IsRestoringFocus = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && IsDescriptionClosed) {
                        IsJoyReleased = true;
                        IsDescriptionClosed = false;
                    }
                    break;

                // Now-on-air list. It is handled like search results, except that right sets only
                // GoToTime, not a date.
                case StateNowOnAir:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        OpenChannelMenu();
                        return;
                    }
                    // IsGoToDate is not set here, unlike the search results branch.
                    if (keyCode == RIGHT_KEY) {
                        IsRestoringFocus = true;
                        int tmp_n = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Code[1];
                        GoToTime = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Code[2];
                        SelectChannelIndex(tmp_n);
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && !IsDescriptionClosed) {
                        bool tempBool = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasDescription();
                        IsDescriptionClosed = false;
                        if (IsJoyReleased && tempBool) {
                            DescriptionBytes = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Description;
                            IsRestoringFocus = true;
                            GoBack();
                            ShowAlertText();
                            CurrentState = StateDescription;
                            Repaint();
                            return;
                        }
                        OpenContextMenu();
                        return;
                    }
                    if ((keyCode == JOY_KEY || keyCode == KEY_NUM5) && IsDescriptionClosed) {
                        IsJoyReleased = true;
                        IsDescriptionClosed = false;
                    }
                    break;

                // Channel list with checkboxes.
                case StateChannelList:
                    // While IsReordered is set, every key in this state is ignored.
                    if (IsReordered) {
                        return;
                    }
                    if (keyCode == LEFT_SOFT_KEY) {
                        // The checkbox states are captured into ChannelChecks before the menu
                        // replaces the screen. GoBack clears them again when it leaves this state.
                        ChannelChecks = GetCheckboxStates();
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

                // Ordered list of selected channels. SavedFocus is the 1-based position of the
                // focused row.
                case StateSelectedChannels:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ReturnFromSettings();
                        return;
                    }
                    // Opens the editor for the focused channel.
                    if (keyCode == RIGHT_SOFT_KEY || keyCode == JOY_KEY
                            || keyCode == KEY_NUM5) {
                        IsRestoringFocus = true;
                        BuildChannelEditScreen();
                        CurrentState = StateChannelEdit;
                        Repaint();
                        return;
                    }
                    // Left or 4 moves the focused channel one place up. For example, with
                    // _Selected {4,7,9} and SavedFocus 2, the list becomes {7,4,9} and
                    // SavedFocusIndex becomes 1.
                    if (keyCode == LEFT_KEY || keyCode == KEY_NUM4) {
                        // Requires SavedFocus of at least 2, so the first row cannot move up.
                        if (SavedFocus - 1 > 0) {
                            int size = _Selected.Length;

                            Djaz.Components.Vector temp = new Djaz.Components.Vector(size);

                            for (int i = 0; i < size; ++i) {
                                temp.addElement(_Selected[i].ToString());
                            }

                            String temp_s = (String)temp.elementAt(SavedFocus - 1);
                            temp.removeElementAt(SavedFocus - 1);
                            temp.insertElementAt(temp_s, SavedFocus - 2);
                            for (int k = 0; k < size; ++k) {
                                _Selected[k] = int.Parse((String)temp.elementAt(k));
                                // Keeps _Selected_ID in step with the reordered _Selected through
                                // ChannelId.
                                _Selected_ID[k] = ChannelId[_Selected[k]];
                            }

                            IsReordered = true;
                            // The new focus follows the moved row.
                            SavedFocusIndex = SavedFocus - 1;

                            BuildSelectedScreen();
                            CurrentState = StateSelectedChannels;
                            Repaint();
                        }
                        return;
                    }
                    // Right or 6 moves the focused channel one place down. For example, {4,7,9}
                    // with SavedFocus 2 becomes {4,9,7} and SavedFocusIndex becomes 3.
                    if (keyCode == RIGHT_KEY || keyCode == KEY_NUM6) {
                        int size = _Selected.Length;
                        Djaz.Components.Vector temp = new Djaz.Components.Vector(size);

                        for (int i = 0; i < size; ++i) {
                            temp.addElement(_Selected[i].ToString());
                        }
                        // SavedFocus below size means the row is not last. The insert at
                        // SavedFocus after the removal places it one slot later, which may be the
                        // end of the vector.
                        if (SavedFocus < size) {
                            String temp_s = (String)temp.elementAt(SavedFocus - 1);
                            temp.removeElementAt(SavedFocus - 1);
                            temp.insertElementAt(temp_s, SavedFocus);
                            for (int k = 0; k < size; ++k) {
                                _Selected[k] = int.Parse((String)temp.elementAt(k));
                                _Selected_ID[k] = ChannelId[_Selected[k]];
                            }

                            IsReordered = true;
                            SavedFocusIndex = SavedFocus + 1;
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

                // Channel edit screen.
                case StateChannelEdit:
                    if (keyCode == LEFT_SOFT_KEY) {
                        // Leaving stores the edited name and time shift under the channel index at
                        // the focused position, then shows the rebuilt list.
                        _Name[_Selected[SavedFocus - 1]] = TextField.getText();
                        _TimeShift[_Selected[SavedFocus - 1]] = dateFormat.ToTimeShift(BuildChannelShiftText());
                        BuildSelectedScreen();
                        CurrentState = StateSelectedChannels;
                        Repaint();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                // Settings screen: the left soft key opens the settings save menu, which is not
                // linked to the main menu.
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

                // Favorites view. Paging and the favorite toggle work as in the day view, but
                // pages are rebuilt with ShowFavorites.
                case StateFavorites:
                    if (keyCode == LEFT_SOFT_KEY) {
                        ShowOptionMenu();
                        CurrentState = MenuMain;
                        Repaint();
                        return;
                    }
                    // Left or 4 pages back while SelectionIndex is above 0, animated when
                    // option[7] is 1.
                    if ((keyCode == LEFT_KEY || keyCode == KEY_NUM4) && SelectionIndex > 0) {
                        if (int.Parse(option[7]) == 1) {
                            SlideDirection = SlideLeft;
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
                            SlideDirection = SlideRight;
                            scrooling();
                            return;
                        }
                        SelectionIndex++;
                        ShowFavorites();
                        Repaint();
                        return;
                    }
                    if (keyCode == RIGHT_SOFT_KEY) {
                        OpenChannelMenu();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                        return;
                    }
                    // Here the joystick or 5 has no closed-flag check and always goes to the
                    // description or the context menu.
                    if (keyCode == JOY_KEY || keyCode == KEY_NUM5) {
                        bool tempBool = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).HasDescription();
                        IsDescriptionClosed = false;
                        if (IsJoyReleased && tempBool) {
                            DescriptionBytes = ((ChannelEntry)(CurrentScreen.getFocusedComponents())).Description;
                            IsRestoringFocus = true;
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
                        add2favorite(currTemp.Code, currTemp.isFavorite);
                        Repaint();
                    }
                    break;

                // Traffic screen: the left soft key shows the service menu, and the right soft key
                // returns through GoBack.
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

                // Text screens share handling: the left soft key opens the option menu, and the
                // right soft key, joystick or 5 opens the channel menu.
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
                        OpenChannelMenu();
                        return;
                    }
                    if (CurrentScreen.Key(keyCode)) {
                        Repaint();
                    }
                    break;

                // During a download only the right soft key is used; it sets the cancel flag.
                case StateDownload:
                    if (keyCode == RIGHT_SOFT_KEY) {
                        IsDownloadCancelled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// True for the left soft key or LEFT_KEY only; KEY_NUM4 is checked separately where it
        /// applies.
        /// </summary>
        private bool IsLeftKey(int k){
            if (k == LEFT_SOFT_KEY || k == LEFT_KEY) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the channel menu only when channels are selected. Otherwise it just repaints the
        /// current state.
        /// </summary>
        private void OpenChannelMenu() {
            if (_Selected != null && _Selected.Length > 0) {
                ShowChannelMenu(ResourceLoader.LoadEmbeddedString(8788));
                CurrentState = MenuChannels;
            }
            Repaint();
        }

        /// <summary>
        /// Opens the program context menu for the focused entry. It clears the spinner flags and
        /// main_menu_opened, so a left key in MenuProgram goes back through GoBack.
        /// </summary>
        private void OpenContextMenu() {

            context_menu_flag = true;
            IsSpinning = IsSpinFrameDue = false;
            main_menu_opened = false;

            ShowMenuItems(ResourceLoader.LoadEmbeddedString(8804), GetProgramMenuItems());
            CurrentState = MenuProgram;
            Repaint(true);
        }

        /// <summary>
        /// Runs the pound hot-key action for the raw second key code. Key codes not listed do
        /// nothing, and several listed ones only repaint.
        /// </summary>
        private void RunPoundHotKey(int keyCode) {

            switch (keyCode) {
                case 100:
                    Repaint();
                    break;
                // Same as selecting row 1 on the load screen, including the 100000 fallback to the
                // first selected channel.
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
                    // News is loaded first when news_text is null. Otherwise the news screen is
                    // built from it with SelectedMenuLine set to 100.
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
                // This code saves all records and exits the application.
                case 200:
                    SaveAndExit();
                    break;
                case 210:
                    Repaint();
                    break;
            }
        }

        /// <summary>
        /// Runs the star hot-key action for the raw second key code. Only four codes open
        /// something; the other listed codes only repaint.
        /// </summary>
        private void RunStarHotKey(int keyCode) {
            switch (keyCode) {
                case 100:
                    Repaint();
                    break;
                case 110:
                    OpenFavorites();
                    break;
                // Opens search entry with SavedFocus reset to 0, like the search menu.
                case 120:
                    SavedFocus = 0;
                    BuildTextEntryScreen();
                    CurrentState = StateSearchEntry;
                    Repaint();
                    break;
                case 130:
                    BuildChannelListScreen();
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
                    OpenNowOnAir();
                    break;
            }
        }

        /// <summary>
        /// Leaves the selected-channel screens. MainMenuIndex is restored, then either the channel
        /// day view is reopened or now-on-air loading starts.
        /// </summary>
        private void ReturnFromSettings() {
            MainMenuIndex = SavedMainMenuIndex;
            if (ReturnState == StateChannelDay) {
                CurrentState = StateNone;
                // The progress view is created once and re-initialized with the screen size on
                // each return.
                if (ProgressView == null) {
                    ProgressView = ProgressBar.getInstance(this);
                }
                ProgressView.initialize(ScreenHeight, ScreenWidth);
                // Reopens the channel at menu_line in _Selected, after CurrentState has been
                // cleared to StateNone.
                OpenChannel(_Selected[menu_line]);
                return;
            }
            // Resets the menu line to -1 and _Current_Channel to 100000. The load paths above then
            // fall back to _Selected[0] when they see that value.
            SelectedMenuLine = menu_line = -1;
            _Current_Channel = 100000;
            StartLoadNowOnAir();
        }

        /// <summary>
        /// Opens a channel by index with building cleared and focus reset to 0.
        /// </summary>
        private void SelectChannelIndex(int index) {
            IsBuilding = false;
            SavedFocus = 0;
            OpenChannel(index);
        }

        /// <summary>
        /// Loads the favorites view when favorite channels exist and no program request is running.
        /// Otherwise it sets IsFavoritesEmpty and returns to the previous state.
        /// </summary>
        private void OpenFavorites() {
            IsBuilding = false;
            // Favorites are read as distinct values of one column.
            FavoriteChannels = GetDistinctFavoriteColumn(FavoriteChannelColumn);
            if (!IsProgramRequested && FavoriteChannels != null && FavoriteChannels.Length > 0) {
                SavedFocus = 0;
                SelectedMenuLine = 100;
                SavedPageIndex = PageIndex;
                StartLoadFavorites();
                return;
            }
            // With no previous state, the load screen is rebuilt and the menu buffer prepared
            // before the repaint.
            IsFavoritesEmpty = true;
            if (ReturnState != StateNone) {
                ChangeState(ReturnState);
            } else {
                BuildLoadScreen();
                CurrentState = StateChannelLoad;
                buildMenuBuffer();
            }
            Repaint(true);
        }

        /// <summary>
        /// Starts now-on-air loading with focus reset, SelectedMenuLine 100, and the current
        /// PageIndex saved.
        /// </summary>
        private void OpenNowOnAir() {
            IsBuilding = false;
            SavedFocus = 0;
            SelectedMenuLine = 100;
            SavedPageIndex = PageIndex;
            StartLoadNowOnAir();
        }

        /// <summary>
        /// Saves state and closes the application. The tray icon is removed first, then the screen
        /// returns through GoBack.
        /// </summary>
        private void SaveAndExit() {

            if (TrayIcon != null) {
                TrayIcon.Remove();
            }
            IsLoadingPrograms = true;
            IsRestoringFocus = true;
            GoBack();
            // DoEvents lets pending window messages run, and the short delay comes before the
            // progress display.
            System.Windows.Forms.Application.DoEvents();
            Delay(100);
            SetProgress(7);
            UpdateProgress(SavingText, 2);
            // Records are saved in a fixed order, and the progress step moves from 2 to 6 before
            // each save.
            SaveRecord(1);
            UpdateProgress(SavingText, 3);
            SaveRecord(4);
            UpdateProgress(SavingText, 4);
            SaveRecord(2);
            UpdateProgress(SavingText, 5);
            SaveRecord(6);
            UpdateProgress(SavingText, 6);
            SaveRecord(3);
            UpdateProgress(ResourceLoader.LoadEmbeddedString(8818), 7);
            Delay(400);
            System.Windows.Forms.Application.DoEvents();
            // Exit runs after a final DoEvents, so the last progress step is processed first.
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Returns to ReturnState, or to the load screen when there is none, and always ends with a
        /// forced repaint.
        /// </summary>
        private void GoBack() {
            // If a program request or channel load is running and the return target is the day
            // view, the load screen is shown instead of that view.
            if (IsProgramRequested || IsLoadingChannel) {
                if (ReturnState == StateChannelDay) {
                    BuildLoadScreen();
                    CurrentState = StateChannelLoad;
                    Repaint(true);
                    return;
                }
            }
            // Leaving the channel list drops the captured checkbox states.
            if (CurrentState == StateChannelList) {
                ChannelChecks = null;
            }

            MainMenuIndex = SavedMainMenuIndex;
            // ChangeState is used when ReturnState is set. Otherwise the load screen is built and
            // its state set directly.
            if (ReturnState != StateNone) {
                ChangeState(ReturnState);
            } else {
                BuildLoadScreen();
                CurrentState = StateChannelLoad;
            }
            Repaint(true);
        }
    }
}

/*
 * Holds one screen's components as a vertical list and handles their layout, painting, keyboard
 * focus and scrolling. Components stack top to bottom in list order. paintBody gives each one a
 * screenY from the running height total minus bodyOffset, flags whether it is visible, and paints
 * only the visible ones. focusedIndex tracks focus; Key moves it through changeFocus/setFocus,
 * which set adjustFocus so the next paintBody first scrolls the focused component into view.
 * Scrolling happens in three ways: instant steps (scrollUp/scrollDown), smooth scrolls advanced by
 * repeated VerticalScrool calls while runing_scrool is set, and touch drags whose momentum is
 * applied by ApplyScrollMomentum. The expected order is construct, add components, reconfigure,
 * then paint each frame.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing;
using Microsoft.Drawing;
using System.Windows.Forms;
using Vector = Djaz.Components.Vector;

namespace TVControl
{
    public class ScreenCanvas
    {
        /// <summary>
        /// Bit flags, combined with OR in getScrollDirections.
        /// </summary>
        public static int SCROLL_UP = 1;
        public static int SCROLL_DOWN = 2;
        /// <summary>
        /// Static, so shared by every canvas; init overwrites it with outscreen.LineHeight.
        /// </summary>
        public static int CANVAS_SCROLL_STEP = 10;
        public static int SCREEN_CANVAS = 1;
        /// <summary>
        /// Menus wrap focus from end to end in Key and reserve one extra pixel at the bottom in
        /// paintBody.
        /// </summary>
        public static int MENU_CANVAS = 2;
        public static int ALERT_CANVAS = 3;

        public static int UP_SCROOL = 1;
        public static int DOWN_SCROOL = 2;
        /// <summary>
        /// Static, so it reflects whichever canvas last ran init or Dispose.
        /// </summary>
        public static bool disposed = false;

        public int currentCanvas;

        public Djaz.Components.Vector components;

        /// <summary>
        /// Pixels the content is scrolled upward. clampOffset keeps drag scrolling within 0 to
        /// ComponentsHeight - paintAreaHeight.
        /// </summary>
        public int bodyOffset = 0;
        /// <summary>
        /// Extra downward shift for all components, used for centring and the menu inset. paintBody
        /// and recalcAdjustment also shorten the visible area by twice this value.
        /// </summary>
        public int comonOffset = 0;
        private int maxScrollVelocity = 17;
        /// <summary>
        /// Set by setFocus and consumed once by recalcAdjustment on the next paintBody.
        /// </summary>
        protected bool adjustFocus;

        /// <summary>
        /// -1 means no component has focus.
        /// </summary>
        public int focusedIndex = -1;
        public int titleHeight;
        protected int statusBarHeight;
        public int paintAreaHeight;
        protected string Title = null;
        protected string Title2 = null;
        private int currentPage = 0;
        private int pageCount = 0;
        protected bool trans = false;
        private bool pointerDown = true;
        private int pointerStartY = -1;
        public bool CenterScreen = false;
        public int ComponentsHeight = 0;
        protected ScrollBar scrollBar = null;
        public System.Drawing.Font drawFont = outscreen.font.getFont();
        protected int BACKGROUND = 0;
        public bool main_menu = false;
        public int p_menu_focus = -1;
        public int ScreenHeight = 0;
        public int ScreenWidth = 0;
        private bool paintBackground = false;
        private bool smoothScroll = false;
        private bool scrollActivity;
        public bool show_status_bar = false;
        /// <summary>
        /// Focus mode stops a smooth scroll once the focused component is inside a margin of three
        /// lines. Page mode moves about one page.
        /// </summary>
        private int focusScrollMode = 1;
        private int pageScrollMode = 3;
        /// <summary>
        /// One text line plus font spacing; VerticalScrool uses three of these as its margin.
        /// </summary>
        private int lineSpacing = outscreen.font.getHeight() + outscreen.font.SpaceH();
        public System.Drawing.SolidBrush drawBrush;
        public System.Drawing.Pen myPen;
        public static int TopLine1Height;
        public static int TopLine2Height;
        public static int ScroolBarWidth;
        public static Image TopLine1Gradient;
        public static Image TopLine2Gradient;
        public Image back;
        public bool PaintFocus = true;
        public Djaz.Components.TouchKeyboard TouchKeyb;
        public static Image l_arr_blue;
        public static Image r_arr_blue;
        public static Image l_arr_oran;
        public static Image r_arr_oran;
        public static Image close;
        public Image icon;


        public ScreenCanvas()
        {
            init(null, null, 0, 0, true);
        }

        public ScreenCanvas(string title)
        {
            init(title, null, 0, 0, true);
        }

        public ScreenCanvas(string title, string title2, bool paintbackground)
        {
            init(title, title2, 0, 0, paintbackground);
        }

        public ScreenCanvas(string title, string title2, int page, int count, bool paintbackground)
        {
            init(title, title2, page, count, paintbackground);
        }

        void init(string title, string title2, int page, int count, bool paintbackground)
        {
            this.icon = null;
            currentCanvas = SCREEN_CANVAS;
            Title = title;
            Title2 = title2;
            currentPage = page;
            pageCount = count;
            statusBarHeight = outscreen.statusBarHeight;
            scrollBar = null;
            CenterScreen = false;
            paintBackground = paintbackground;
            // Reads option 7 from outscreen as an integer; smooth scrolling is on only when it
            // equals 1.
            smoothScroll = int.Parse(outscreen.getInstance().option[7]) == 1;
            ScreenHeight = outscreen.realVS;
            ScreenWidth = outscreen.realSH;
            // No title gives 0, Title alone gives TopLine1Height, and both titles stack both bars.
            titleHeight = Title != null ? (Title2 != null ? TopLine1Height + TopLine2Height : TopLine1Height) : 0;
            // Example: realVS 320, titles 30 + 20 and a status bar of 25 leave 320 - 50 - 25 = 245
            // rows.
            paintAreaHeight = ScreenHeight - titleHeight - statusBarHeight;
            CANVAS_SCROLL_STEP = outscreen.LineHeight;
            components = new Vector(25);
            Djaz.Components.Component.VS = ScreenHeight;
            Djaz.Components.Component.SH = ScreenWidth;
            Djaz.Components.Component.ScroolBarWidth = ScroolBarWidth;
            disposed = false;
        }

        public void reconfigure()
        {
            Djaz.Components.Component.VS = ScreenHeight;
            Djaz.Components.Component.SH = ScreenWidth;
            BACKGROUND = Djaz.Components.Style.BACKGROUND_COLOR;
            // Must run after components are added, since the scroll bar and centring depend on
            // their total height.
            ComponentsHeight = getComponentsHeight();
            if (ComponentsHeight > paintAreaHeight)
            {
                scrollBar = new ScrollBar(ScreenWidth - ScroolBarWidth, ScroolBarWidth, titleHeight, paintAreaHeight, ComponentsHeight);
            }
            if (CenterScreen && ComponentsHeight < paintAreaHeight)
            {
                // Centring example: paintAreaHeight 245 and ComponentsHeight 145 give comonOffset
                // 50, splitting the spare rows evenly above and below.
                comonOffset = (paintAreaHeight - ComponentsHeight) / 2;
            }
        }

        public void setNewSeting(int count, int page)
        {
            pageCount = count;
            currentPage = page;
        }

        public void setIcon(Image icon)
        {
            this.icon = icon;
        }

        public void paint(Graphics g)
        {
            // A background image, if present, replaces the plain clear.
            if (paintBackground && back == null)
            {
                g.Clear(Color.FromArgb(BACKGROUND));
            }
            else if (back != null)
            {
                g.DrawImage(back, 0, 0);
            }
            // The body is painted before the title bars so that components scrolled under the
            // title are covered.
            paintBody(g);
            if (Title != null)
            {
                paintTopLine1(g);
            }
            if (Title2 != null)
            {
                paintTopLine2(g);
            }
            // The touch keyboard appears only while a text field has focus.
            if (getTypeComponent() == Djaz.Components.Component.TEXT_FIELD)
            {
                TouchKeyb.paint(g);
            }
            // The scroll bar is drawn only while StatusBarShadow keeps show_status_bar set after
            // recent scrolling.
            if (show_status_bar && scrollBar != null)
            {
                scrollBar.paint(g, bodyOffset);
            }
        }

        private void paintTopLine1(Graphics e)
        {
            e.DrawImage(TopLine1Gradient, 0, 0);
            // Vertically centres the arrow images in the first title bar.
            int h = TopLine1Height / 2 - l_arr_blue.Height/2;
            
            // pageCount is treated as the last page index. Example: pageCount 3 and page 0 give a
            // blue left arrow and an orange right arrow. Page 3 gives orange on the left and blue
            // on the right. With pageCount 0, no arrows are drawn.
            if (currentPage == 0 && pageCount > 0)
            {
                e.DrawImageTransparent(l_arr_blue, 5, h);
            }
            else if (currentPage > 0 && pageCount > 0)
            {
                e.DrawImageTransparent(l_arr_oran, 5, h);
            }
            if (currentPage == pageCount && pageCount > 0)
            {
                e.DrawImageTransparent(r_arr_blue, ScreenWidth - r_arr_oran.Width - 5, h);
            }
            else if (currentPage < pageCount && pageCount > 0)
            {
                e.DrawImageTransparent(r_arr_oran, ScreenWidth - r_arr_oran.Width - 5, h);
            }

            drawBrush = new SolidBrush(Color.FromArgb(Djaz.Components.Style.TOPLINE_NAME_COLOR));
            e.DrawString(Title, drawFont, drawBrush, ScreenWidth / 2 - outscreen.getStringWidth(Title) / 2, TopLine1Height / 2 - outscreen.font.getHeight() / 2);
            drawBrush.Dispose();
        }

        private void paintTopLine2(Graphics e)
        {
            e.DrawImage(TopLine2Gradient, 0, TopLine1Height);
            int h = 0;
            int m = 0;
            int n = ScreenWidth / 2 - outscreen.getStringWidth(Title2) / 2;
            // With an icon, the icon and text are centred as one group whose width is the text
            // width plus the icon width plus 2, and the text starts one pixel after that gap.
            if (this.icon != null)
            {
                m = this.icon.Width + 2;
                n = ScreenWidth / 2 - (outscreen.getStringWidth(Title2) + m) / 2;
                h = TopLine1Height + TopLine2Height/2 - this.icon.Height / 2;
                e.DrawImage(this.icon, n, h);
                n += m + 1;
            }
            drawBrush = new SolidBrush(Color.FromArgb(Djaz.Components.Style.TOPLINE_2_NAME_COLOR));
            e.DrawString(Title2, drawFont, drawBrush, n, TopLine1Height + ((TopLine2Height - 1) / 2 - outscreen.font.getHeight() / 2) + 1);
            drawBrush.Dispose();
        }

        /// <summary>
        /// Returns -1 when nothing has focus, otherwise the focused component's type code.
        /// </summary>
        public int getTypeComponent()
        {
            int e = -1;
            if (focusedIndex >= 0)
            {
                e = ((Djaz.Components.Component)components.elementAt(focusedIndex)).getType();
            }
            return e;
        }

        /// <summary>
        /// Expects the focused component to be a TextField; the cast fails otherwise.
        /// </summary>
        public bool isPaintText()
        {
            return ((Djaz.Components.TextField)components.elementAt(focusedIndex)).getText().Length > 0;
        }

        public bool isState()
        {
            bool e = false;
            if (getTypeComponent() == Djaz.Components.Component.CHECKBOX)
            {
                e = ((Djaz.Components.Checkbox)components.elementAt(focusedIndex)).state;
            }
            return e;
        }

        public bool Key(int keyCode)
        {
            bool e = false;
            // The focused component gets the key first; if it consumes the key, the canvas does
            // nothing more.
            if (focusedIndex >= 0 && focusedIndex < components.size() && ((Djaz.Components.Component)components.elementAt(focusedIndex)).keyPressed(keyCode))
            {
                return true;
            }
            // Keys are ignored while a smooth scroll is running.
            if (runing_scrool)
            {
                return false;
            }
            int h = -1;
            if (keyCode == outscreen.UP_KEY)
            {
                scrollActivity = true;
                // If the focused component has been scrolled out of view, for example by a drag,
                // focus jumps to a component near the visible area instead of stepping.
                if (focusedIndex != -1 && !getFocusedComponents().isVisible)
                {
                    changeFocus(getPreviousVisibleFocusable());
                }
                else if ((h = getPreviousFocusable()) != -1)
                {
                    // When the component above the target is hidden and smooth scrolling is on, a
                    // smooth scroll starts and focus stays where it is. isNeVisibleUp sets the
                    // direction and mode that scrooling needs.
                    if (currentCanvas == SCREEN_CANVAS && isNeVisibleUp(h) && smoothScroll)
                    {
                        scrooling();
                    }
                    else
                    {
                        changeFocus(h);
                    }
                }
                else if (!scrollUp(false) && currentCanvas == MENU_CANVAS)
                {
                    changeFocus(getLastFocusable());
                }
                // Returns false when a smooth scroll has just started.
                e = !runing_scrool;
            }
            else if (keyCode == outscreen.DOWN_KEY)
            {
                scrollActivity = true;
                if (focusedIndex != -1 && !getFocusedComponents().isVisible)
                {
                    changeFocus(getNextVisibleFocusable());
                }
                else if ((h = getNextFocusable()) != -1)
                {
                    if (currentCanvas == SCREEN_CANVAS && isNeVisibleDown(h) && smoothScroll)
                    {
                        scrooling();
                    }
                    else
                    {
                        changeFocus(h);
                    }
                }
                else if (!scrollDown(false) && currentCanvas == MENU_CANVAS)
                {
                    changeFocus(getFirstFocusable());
                }
                e = !runing_scrool;
            }
            return e;
        }

        public int pointerPressed(int x, int y)
        {
            int e = -1;
            // The first component in list order that reports a hit takes focus, and its result is
            // returned.
            for (int h = 0; h < components.size(); h++)
            {
                int m = ((Djaz.Components.Component)components.elementAt(h)).pointerPressed(x, y);
                if (m > -1)
                {
                    changeFocus(h);
                    e = m;
                    break;
                }
            }
            return e;
        }

        public int pointerReleased(int x, int y)
        {
            int e = -1;
            for (int h = 0; h < components.size(); h++)
            {
                int m = ((Djaz.Components.Component)components.elementAt(h)).pointerReleased(x, y);
                if (m > -1)
                {
                    changeFocus(h);
                    e = m;
                    break;
                }
            }
            return e;
        }

        private int lastPointerX = 0;
        private int lastPointerY = 0;

        public void StartPointerDown(int x, int y)
        {
            pointerDown = true;
            lastPointerX = x;
            lastPointerY = y;
            pointerStartY = y;
        }

        private int scrollVelocity = 0;
        private int momentumTick = 0;
        private bool momentumActive = false;
        private int statusBarTimer = 0;
        private bool statusBarShown = false;
        public bool runing_scrool = false;
        private int scrollStartOffset = 0;
        private int scrollStep = 0;
        private int scrollDirection = 0;
        private int scrollMode = 0;

        /// <summary>
        /// Handles one drag move. Example: the finger moves up 40 pixels, so bodyOffset grows by 40
        /// and velocity becomes 20, clamped to 17. Velocities between -2 and 2 become 0, so slow
        /// releases do not coast.
        /// </summary>
        public void StartPointer(int x, int y)
        {
            scrollActivity = true;
            int e = lastPointerY - y;
            scrollVelocity = e / 2;
            clampVelocity(ref scrollVelocity);
            if (scrollVelocity > -3 && scrollVelocity < 3)
            {
                scrollVelocity = 0;
            }
            bodyOffset += e;
            clampOffset();
            lastPointerX = x;
            lastPointerY = y;
            outscreen.getInstance().ServiseRepaint();
        }

        public void StartPointerUp(int x, int y)
        {
            // Starts momentum with the last drag velocity; ApplyScrollMomentum then advances it on
            // each call.
            momentumActive = true;
            pointerStartY = -1;
            pointerDown = false;
            outscreen.getInstance().ServiseRepaint();
        }

        private void clampVelocity(ref int e)
        {
            e = Math.Min(e, maxScrollVelocity);
            e = Math.Max(e, -maxScrollVelocity);
        }

        private void clampOffset()
        {
            // Hitting either end zeroes the velocity, which ends momentum. When content is shorter
            // than the area, the maximum is 0.
            if (bodyOffset <= 0)
            {
                bodyOffset = 0;
                scrollVelocity = 0;
            }
            else if (bodyOffset > ComponentsHeight - paintAreaHeight)
            {
                bodyOffset = Math.Max(0, ComponentsHeight - paintAreaHeight);
                scrollVelocity = 0;
            }
        }

        /// <summary>
        /// Each call moves by the velocity and eases it one step toward 0 every fourth call.
        /// momentumTick is not reset, so the first ease comes after 1 to 4 calls. Example: velocity
        /// 5 coasts for about 20 calls and moves about 60 pixels in total.
        /// </summary>
        public void ApplyScrollMomentum()
        {
            if (momentumActive && !pointerDown && scrollVelocity != 0)
            {
                bodyOffset += scrollVelocity;
                clampOffset();
                if ((momentumTick = momentumTick + 1) % 4 == 0)
                {
                    if (scrollVelocity < 0)
                    {
                        scrollVelocity++;
                    }
                    else if (scrollVelocity > 0)
                    {
                        scrollVelocity--;
                    }
                }
                if (scrollVelocity == 0)
                {
                    momentumActive = false;
                    outscreen.getInstance().dragged = false;
                }
                outscreen.getInstance().ServiseRepaint();
            }
        }

        /// <summary>
        /// Meant to be called on a timer. Any scroll activity shows the scroll bar and resets the
        /// countdown to 50. The countdown pauses during momentum. Once it goes below 0, the bar is
        /// hidden and a single repaint is requested.
        /// </summary>
        public void StatusBarShadow()
        {
            if (scrollActivity)
            {
                scrollActivity = false;
                show_status_bar = true;
                statusBarShown = true;
                statusBarTimer = 50;
            }
            else if (statusBarTimer < 0)
            {
                show_status_bar = false;
                if (statusBarShown)
                {
                    outscreen.getInstance().Repaint();
                }
                statusBarShown = false;
            }
            if (!momentumActive)
            {
                statusBarTimer--;
            }
        }

        /// <summary>
        /// Also sets the scroll direction and focus mode as a side effect, ready for scrooling.
        /// Index 0 has nothing above it.
        /// </summary>
        public bool isNeVisibleUp(int n)
        {
            if (n == 0)
            {
                return false;
            }
            if (!((Djaz.Components.Component)components.elementAt(n - 1)).isVisible)
            {
                scrollDirection = UP_SCROOL;
                scrollMode = focusScrollMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The last component has nothing below it, so it returns false.
        /// </summary>
        public bool isNeVisibleDown(int n)
        {
            if (n + 1 == components.size())
            {
                return false;
            }
            if (!((Djaz.Components.Component)components.elementAt(n + 1)).isVisible)
            {
                scrollDirection = DOWN_SCROOL;
                scrollMode = focusScrollMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each VerticalScrool call moves a tenth of the paint area, e.g. 24 pixels for 245 rows.
        /// scrollDirection and scrollMode must be set before this is called.
        /// </summary>
        public void scrooling()
        {
            scrollStep = paintAreaHeight / 10;
            runing_scrool = true;
            scrollStartOffset = bodyOffset;
        }

        public void VerticalScrool()
        {
            if (runing_scrool)
            {
                // In page mode, the focused component loses focus while the page moves.
                if (focusedIndex != -1 && scrollMode == pageScrollMode)
                {
                    getFocusedComponents().releaseFocus();
                }
                if (scrollDirection == UP_SCROOL)
                {
                    // Scrolling up stops at the top, stops in focus mode once the focused
                    // component's bottom passes three lines above the status bar, or stops in page
                    // mode after one page minus one step, snapped to that exact offset.
                    bodyOffset -= scrollStep;
                    if (bodyOffset < 0)
                    {
                        bodyOffset = 0;
                        runing_scrool = false;
                    }
                    else if (scrollMode == focusScrollMode && getFocusedComponents().screenY + getFocusedComponents().height > ScreenHeight - statusBarHeight - lineSpacing * 3)
                    {
                        runing_scrool = false;
                    }
                    else if (scrollMode == pageScrollMode && bodyOffset < scrollStartOffset - paintAreaHeight + CANVAS_SCROLL_STEP)
                    {
                        bodyOffset = scrollStartOffset - paintAreaHeight + CANVAS_SCROLL_STEP;
                        runing_scrool = false;
                    }
                }
                else if (scrollDirection == DOWN_SCROOL)
                {
                    // Scrolling down stops at the end, stops in focus mode once the focused
                    // component's top is within three lines of the title, or stops in page mode
                    // after one page minus one step.
                    bodyOffset += scrollStep;
                    if (bodyOffset > ComponentsHeight - paintAreaHeight)
                    {
                        bodyOffset = ComponentsHeight - paintAreaHeight;
                        runing_scrool = false;
                    }
                    else if (scrollMode == focusScrollMode && getFocusedComponents().screenY < titleHeight + lineSpacing * 3)
                    {
                        runing_scrool = false;
                    }
                    else if (scrollMode == pageScrollMode && bodyOffset > scrollStartOffset + paintAreaHeight - CANVAS_SCROLL_STEP)
                    {
                        bodyOffset = scrollStartOffset + paintAreaHeight - CANVAS_SCROLL_STEP;
                        runing_scrool = false;
                    }
                }
                if (runing_scrool)
                {
                    outscreen.getInstance().Repaint();
                }
                else
                {
                    // The last step calls the Repaint overload that takes true.
                    outscreen.getInstance().Repaint(true);
                }
            }
        }

        public int getEnd()
        {
            return ComponentsHeight - paintAreaHeight;
        }

        /// <summary>
        /// Example: bodyOffset 0, area 245 and content 400 give SCROLL_DOWN only; bodyOffset 155
        /// gives SCROLL_UP only.
        /// </summary>
        protected int getScrollDirections()
        {
            int e = 0;
            if (bodyOffset > 0)
            {
                e |= SCROLL_UP;
            }
            if (bodyOffset + paintAreaHeight < ComponentsHeight)
            {
                e |= SCROLL_DOWN;
            }
            return e;
        }

        public void add(Djaz.Components.Component component)
        {
            components.addElement(component);
            // The first focusable component added gets focus automatically.
            if (component.focusable && focusedIndex == -1)
            {
                component.requestFocus();
                focusedIndex = components.size() - 1;
            }
        }

        public void add(Djaz.Components.Component component, int index)
        {
            if (index == -1)
            {
                add(component);
                return;
            }
            components.insertElementAt(component, index);
            if (focusedIndex == -1)
            {
                if (component.focusable)
                {
                    component.requestFocus();
                    focusedIndex = index;
                    return;
                }
            }
            else if (focusedIndex >= index)
            {
                focusedIndex++;
            }
        }

        public void remove(int index)
        {
            // Removing at or before the focused index shifts focusedIndex back by one, including
            // when the focused component itself is removed; removing index 0 while it is focused
            // leaves -1.
            if (focusedIndex >= index)
            {
                focusedIndex--;
            }
            components.removeElementAt(index);
        }

        public void paintBody(Graphics g)
        {
            Djaz.Components.Component e = null;
            int h = 0;
            int m = 0;
            int n = 0;
            recalcAdjustment();
            int o = components.size();
            // s is the lowest screenY a component may start at and still be drawn; menus allow one
            // row less.
            int s = (currentCanvas == MENU_CANVAS ? ScreenHeight - statusBarHeight - 2 : ScreenHeight - statusBarHeight - 1) - comonOffset * 2;
            for (int w = 0; w < o; w++)
            {
                e = (Djaz.Components.Component)components.elementAt(w);
                m = e.getHeight();
                // Example: titleHeight 30, bodyOffset 100, no comonOffset, and a component
                // starting 120 pixels into the content give screenY 50.
                n = (e.screenY = h - bodyOffset + titleHeight + comonOffset);
                // Visible means its bottom reaches the title line and its top is no lower than s.
                // Hidden components free their buffers.
                e.isVisible = (n + m >= titleHeight && !(n > s));
                if (e.isVisible)
                {
                    if (e.isFocusOwner() && !PaintFocus)
                    {
                        e.releasePaintFocus();
                    }
                    else if (e.isFocusOwner() && PaintFocus)
                    {
                        e.requestPaintFocus();
                    }
                    e.paint(g);
                }
                else
                {
                    e.BufferDispose();
                }
                h += m;
            }
        }

        protected void recalcAdjustment()
        {
            if (adjustFocus)
            {
                // Finds the focused component's top h and bottom o on screen. If it does not lie
                // fully between the title and the lower limit, bodyOffset moves by the shortfall.
                // Example: a top at 10 under a 30-pixel title scrolls up by 20. Otherwise the
                // bottom is aligned to the limit.
                int e = ScreenHeight - statusBarHeight - 1 - comonOffset * 2;
                if (focusedIndex >= 0 && focusedIndex < components.size())
                {
                    int h = -bodyOffset + titleHeight;
                    int m;
                    for (m = 0; m < focusedIndex; m++)
                    {
                        h += ((Djaz.Components.Component)components.elementAt(m)).getHeight();
                    }
                    int n = ((Djaz.Components.Component)components.elementAt(focusedIndex)).getHeight();
                    int o = h + n;
                    Boolean s = o > titleHeight && h < e && o <= e && !(h < titleHeight);

                    if (!s)
                    {
                        if (h < titleHeight)
                        {
                            bodyOffset -= (titleHeight - h);
                        }
                        else
                        {
                            bodyOffset += (o - e);
                        }
                    }
                }
                adjustFocus = false;
            }
        }

        protected int getComponentsHeight()
        {
            int e = 0;
            for (int h = 0; h < components.size(); h++)
            {
                e += ((Djaz.Components.Component)components.elementAt(h)).getHeight();
            }
            return e;
        }

        protected bool scrollUp(bool list)
        {
            if ((getScrollDirections() & SCROLL_UP) > 0)
            {
                if ((currentCanvas == SCREEN_CANVAS) || (currentCanvas == ALERT_CANVAS))
                {
                    if (smoothScroll && list)
                    {
                        scrollDirection = UP_SCROOL;
                        scrollMode = pageScrollMode;
                        scrooling();
                        return true;
                    }
                }
                // Pages by paintAreaHeight - CANVAS_SCROLL_STEP, or moves one step when list is
                // false, and never goes below 0. Returns false at the top, which Key uses for menu
                // wrapping.
                int e = list ? paintAreaHeight - CANVAS_SCROLL_STEP : CANVAS_SCROLL_STEP;
                bodyOffset -= (bodyOffset > e ? e : bodyOffset);
                return true;
            }
            return false;
        }

        protected bool scrollDown(bool list)
        {
            if ((getScrollDirections() & SCROLL_DOWN) > 0)
            {
                // Rows left to scroll. Example: 15 left with a step of 24 adds 15, so the view
                // stops exactly at the end.
                int e = ComponentsHeight - paintAreaHeight - bodyOffset;
                if ((currentCanvas == SCREEN_CANVAS) || (currentCanvas == ALERT_CANVAS))
                {
                    if (smoothScroll && list)
                    {
                        scrollDirection = DOWN_SCROOL;
                        scrollMode = pageScrollMode;
                        scrooling();
                        return true;
                    }
                }
                int h = list ? paintAreaHeight - CANVAS_SCROLL_STEP : CANVAS_SCROLL_STEP;
                bodyOffset += (h - (e >= h ? 0 : (h - e)));
                return true;
            }
            return false;
        }

        protected int getPreviousVisibleFocusable()
        {
            int e = -1;
            // Wraps to the last focusable when the first is focused or the view is at the end.
            // Otherwise it finds the lowest visible focusable component and returns the index just
            // before it, without checking that this index is focusable.
            if (focusedIndex == 0 || bodyOffset == ComponentsHeight - paintAreaHeight)
            {
                return getLastFocusable();
            }
            for (int h = components.size() - 1; h >= 0; h--)
            {
                if (((Djaz.Components.Component)components.elementAt(h)).isVisible && ((Djaz.Components.Component)components.elementAt(h)).focusable)
                {
                    e = h;
                    break;
                }
            }
            return e - 1;
        }

        public int getNextVisibleFocusable()
        {
            int e = -1;
            // Wraps to the first focusable when the last is focused or the view is at the top.
            // Otherwise it returns the index just after the first visible focusable component.
            if (focusedIndex == components.size() - 1 || bodyOffset == 0)
            {
                return getFirstFocusable();
            }
            for (int h = 0; h < components.size(); h++)
            {
                if (((Djaz.Components.Component)components.elementAt(h)).isVisible && ((Djaz.Components.Component)components.elementAt(h)).focusable)
                {
                    e = h;
                    break;
                }
            }
            return e + 1;
        }

        protected int getPreviousFocusable()
        {
            int e = -1;
            // Returns -1 when nothing focusable lies before the focused component.
            if (focusedIndex == 0)
            {
                return e;
            }
            for (int h = focusedIndex - 1; h >= 0; h--)
            {
                if (((Djaz.Components.Component)components.elementAt(h)).focusable)
                {
                    e = h;
                    break;
                }
            }
            return e;
        }

        public int getNextFocusable()
        {
            int e = -1;
            if (focusedIndex == components.size())
            {
                return e;
            }
            // With focusedIndex -1, the scan starts at index 0.
            for (int h = focusedIndex + 1; h < components.size(); h++)
            {
                if (((Djaz.Components.Component)components.elementAt(h)).focusable)
                {
                    e = h;
                    break;
                }
            }
            return e;
        }

        public int getFirstFocusable()
        {
            int e = -1;
            for (int h = 0; h < components.size(); h++)
            {
                if (((Djaz.Components.Component)components.elementAt(h)).focusable)
                {
                    e = h;
                    break;
                }
            }
            return e;
        }

        public int getLastFocusable()
        {
            int e = -1;
            for (int h = components.size() - 1; h >= 0; h--)
            {
                if (((Djaz.Components.Component)components.elementAt(h)).focusable)
                {
                    e = h;
                    break;
                }
            }
            return e;
        }

        public void changeFocus(int newIndex)
        {
            // Asking for the already focused index does nothing, so that component's focus state
            // is not reset.
            if (newIndex != focusedIndex)
            {
                setFocus(newIndex);
            }
        }

        public void releaseFocus()
        {
            if (focusedIndex >= 0 && (focusedIndex < components.size()))
            {
                Djaz.Components.Component e = (Djaz.Components.Component)components.elementAt(focusedIndex);
                if (e.getType() == Djaz.Components.Component.P_MENU)
                {
                    // Remembers the sub-focus inside a P_MENU component so that setFocus can
                    // restore it later.
                    p_menu_focus = ((Djaz.Components.PMenus)e).getFocus();
                }
                e.releaseFocus();
                focusedIndex = -1;
            }
        }

        private void setFocus(int e)
        {
            releaseFocus();
            focusedIndex = e;
            // Clamps out-of-range requests. Example: with 5 components, 7 becomes 4 and -1 becomes
            // 0.
            if (focusedIndex >= components.size())
            {
                focusedIndex = components.size() - 1;
            }
            else if (focusedIndex < 0)
            {
                focusedIndex = 0;
            }
            Djaz.Components.Component h = (Djaz.Components.Component)components.elementAt(focusedIndex);
            if (h.getType() == Djaz.Components.Component.P_MENU)
            {
                ((Djaz.Components.PMenus)h).setFocus(p_menu_focus);
            }
            h.requestFocus();
            // Makes the next paintBody scroll the newly focused component into view.
            adjustFocus = true;
        }

        /// <summary>
        /// Expects the focused component to be PMenus; getID below expects Menus. Either cast fails
        /// for other types.
        /// </summary>
        public int getPID()
        {
            return ((Djaz.Components.PMenus)components.elementAt(focusedIndex)).getID();
        }

        public int getID()
        {
            return ((Djaz.Components.Menus)components.elementAt(focusedIndex)).getID();
        }

        public Djaz.Components.Vector getComponents()
        {
            return components;
        }

        public Djaz.Components.Component getFocusedComponents()
        {
            return (Djaz.Components.Component)components.elementAt(focusedIndex);
        }

        public void Dispose()
        {
            disposed = true;
            if (buff != null)
            {
                buff.Dispose();
                buff = null;
            }
            if (CanvasGraphics != null)
            {
                CanvasGraphics.Dispose();
                CanvasGraphics = null;
            }
            if (back != null)
            {
                back.Dispose();
                back = null;
            }
            if (drawBrush != null)
            {
                drawBrush.Dispose();
                drawBrush = null;
            }
            if (myPen != null)
            {
                myPen.Dispose();
                myPen = null;
            }
            // The list is emptied and set to null, so any later call that touches components
            // fails.
            if (components != null)
            {
                components.removeAllElements();
                components = null;
            }
        }
        public Bitmap buff;
        public Graphics CanvasGraphics;
    }
}

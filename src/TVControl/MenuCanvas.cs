/*
 * Draws a pop-up menu at (posX, posY) over the current screen, with a drop shadow, and reuses
 * ScreenCanvas for the component list, focus and scrolling. The constructors set menu layout: no
 * status bar, and a title height taken from the static MenuTopLineHeight. reconfigure must run
 * after components are added and before the first paint, because it sizes the scroll bar and
 * creates both the off-screen bitmap buff and the shadow bitmap. paint renders the body and frame
 * into buff, copies buff into the shadow bitmap 5 pixels in from each edge, then draws that bitmap
 * onto the target. Pointer press and release arrive in screen coordinates and are shifted by
 * posX/posY before the base class sees them.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Drawing;

namespace TVControl
{
    public class MenuCanvas : ScreenCanvas
    {
        public int posX;
        public int posY;
        /// <summary>
        /// Must be set before a menu is constructed, because initMenu copies it into titleHeight at
        /// that point.
        /// </summary>
        public static int MenuTopLineHeight;
        /// <summary>
        /// Ten pixels wider and taller than the menu: a 5-pixel border of captured background with
        /// a shadow drawn on it, with the menu image placed inside.
        /// </summary>
        public Bitmap shadow;
        Graphics shadow_g;
        /// <summary>
        /// Inset in pixels above and below the body. Below 1, the body is white with a gradient.
        /// Otherwise it is dark gray, and the inset is taken from the paint area on both sides.
        /// </summary>
        public int menuP_Offset = 0;
        /// <summary>
        /// When true, paintFrame draws a blue highlight box behind the close image.
        /// </summary>
        public bool isAktive = false;
        /// <summary>
        /// Set when a press lands on a component. A release is forwarded only while this is set,
        /// and a release that hits a component clears it.
        /// </summary>
        public bool pressed = false;


        public MenuCanvas(string title)
        {
            initMenu(title, 0, 0);
        }


        public MenuCanvas(string title, int posX, int posY)
        {
            initMenu(title, posX, posY);
        }

        /// <summary>
        /// Shared by both constructors. A menu has no status bar, so statusBarHeight is forced to
        /// 0, and it gets an empty component list with capacity 25.
        /// </summary>
        void initMenu(string e, int h, int m)
        {
            currentCanvas = MENU_CANVAS;
            Title = e;
            posX = h;
            posY = m;
            titleHeight = MenuTopLineHeight;
            trans = true;
            statusBarHeight = 0;
            components = new Djaz.Components.Vector(25);
        }

        public void reconfigure()
        {
            Djaz.Components.Component.VS = ScreenHeight;
            Djaz.Components.Component.SH = ScreenWidth;
            int n = outscreen.statusBarHeight;

            BACKGROUND = Djaz.Components.Style.MENU_BACKGROUND_COLOR;
            // Example: ScreenHeight 200, titleHeight 20 and menuP_Offset 4 give 200 - 20 - 8 = 172
            // rows for components.
            paintAreaHeight = ScreenHeight - titleHeight - menuP_Offset*2;
            ComponentsHeight = getComponentsHeight();
            if (ComponentsHeight > paintAreaHeight)
            {
                // A scroll bar is built only when the content is taller than the paint area. It
                // spans the inset as well, so its height adds 2 * menuP_Offset back.
                scrollBar = new ScrollBar(ScreenWidth - ScroolBarWidth, ScroolBarWidth, titleHeight, paintAreaHeight - 1 + menuP_Offset*2, ComponentsHeight);
            }
            comonOffset = menuP_Offset;
            // One pixel wider than the menu, because paintFrame's rectangle of width ScreenWidth
            // reaches column ScreenWidth.
            buff = new Bitmap(ScreenWidth + 1, ScreenHeight);
            CanvasGraphics = Graphics.FromImage(buff);

            outscreen.getInstance().Set_Anons_Pos(posX, posY, ScreenWidth, ScreenHeight);

            // With no title, the title strip is not shown. The shadow bitmap becomes titleHeight -
            // 1 rows shorter, and the captured background starts that much lower.
            int T = 0;
            if(Title == null)
                T = titleHeight - 1;
            
            shadow = new Bitmap(ScreenWidth + 1 + 10, ScreenHeight + 1 + 10 - T,System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            shadow_g = Graphics.FromImage(shadow);
            // Captures the screen behind the menu, plus 5 pixels on each side, once at this point.
            // Later paints reuse this captured background instead of reading the screen again.
            outscreen.sg_menu_buffer_screen.CopyGraphicsRegion(shadow_g, posX - 5, posY - 5 + T, ScreenWidth + 1 + 10, ScreenHeight + 1 + 10);
            shadow_g.DrawShadow(0, 0, shadow.Width, shadow.Height);
        }

        public void paint(Graphics gr)
        {
            // The body colour depends on the inset: white when menuP_Offset is below 1, dark gray
            // otherwise.
            drawBrush = new SolidBrush(menuP_Offset < 1 ? Color.White : Color.FromArgb(unchecked((int)0xFF434343)));
            CanvasGraphics.FillRectangle(drawBrush, 0, titleHeight, ScreenWidth, ScreenHeight - titleHeight);
            drawBrush.Dispose();

            if (menuP_Offset < 1)
            {
                // The gradient covers three menu lines below the title, capped at ScreenHeight - 1
                // for short menus.
                CanvasGraphics.FillGradientRectangle(0, titleHeight, ScreenWidth, outscreen.MenuLineHeight * 3 > ScreenHeight ? ScreenHeight - 1 : outscreen.MenuLineHeight * 3, 0xDADADA, 0xFFFFFF, FillDirection.Vertical);
            }
            // Clips component drawing to the body below the title, inside the top and bottom
            // inset, so scrolled components cannot draw over the title or the frame.
            using (Region clip = new Region(new Rectangle(0, titleHeight + menuP_Offset, ScreenWidth + 1, ScreenHeight - titleHeight - menuP_Offset * 2)))
                CanvasGraphics.Clip = clip;
            paintBody(CanvasGraphics);
            CanvasGraphics.ResetClip();
            if (show_status_bar && scrollBar != null)
            {
                scrollBar.paint(CanvasGraphics, bodyOffset);
            }
            
            paintFrame(CanvasGraphics);

            // With no title, buff is drawn T rows higher so its title strip falls above the clip
            // at y = 5. The final draw then moves down by T to keep the body at the same screen
            // position.
            int T = 0;
            if(Title == null)
            {
                T = titleHeight - 1;
                using (Region clip = new Region(new Rectangle(5, 5, ScreenWidth + 1, ScreenHeight + 1)))
                    shadow_g.Clip = clip;
            }

            // Offset by 5 so the captured background and shadow stay visible around the menu.
            shadow_g.DrawImage(buff, 5, 5 - T);
            shadow_g.ResetClip();
            gr.DrawImage(shadow, posX - 5, posY + T - 5);
        }

        void paintFrame(Graphics e)
        {
            myPen = new Pen(Color.FromArgb(Djaz.Components.Style.MENU_FRAME_COLOR));
            e.DrawRectangle(myPen, 0, titleHeight - 1, ScreenWidth, ScreenHeight - titleHeight);
            if (Title != null)
            {
                e.DrawRectangle(myPen, 0, 0, ScreenWidth, titleHeight);
                e.FillGradientRectangle(1, 1, ScreenWidth-1, titleHeight, 0xFDE68A, 0xFFA045, FillDirection.Vertical);

                // Centres the close image vertically in the title bar. The same distance h is
                // reused as its margin from the right edge.
                int h = titleHeight / 2 - close.Height / 2 + 1;
                int m = ScreenWidth - close.Width - h;
                if (isAktive)
                {
                    drawBrush = new SolidBrush(Color.FromArgb(unchecked((int)0xFF507CE0)));
                    e.FillRectangle(drawBrush, m - 1, h - 1, close.Width + 1, close.Height + 1);
                    drawBrush.Dispose();
                    e.DrawRectangle(myPen, m - 1, h - 1, close.Width + 1, close.Height + 1);
                }
                e.DrawImageTransparent(close, m, h);

                drawBrush = new SolidBrush(Color.FromArgb(Djaz.Components.Style.MENU_NAME_COLOR));
                // The title is centred horizontally using outscreen's string width, and vertically
                // using the font height.
                e.DrawString(Title, drawFont, drawBrush, ScreenWidth / 2 - outscreen.getStringWidth(Title) / 2, titleHeight / 2 - outscreen.font.getHeight() / 2 + 1);
                drawBrush.Dispose();
            }
            myPen.Dispose();
        }

        public int pointerPressed(int x, int y)
        {
            int result = -1;
            // Converts screen coordinates to menu-relative ones before hit-testing components.
            if ((result = base.pointerPressed(x - posX, y - posY)) > -1)
            {
                pressed = true;
            }
            return result;
        }

        public int pointerReleased(int x, int y)
        {
            int result = -1;
            // A release with no matching press returns -1 without asking the components.
            if (pressed)
            {
                if ((result = base.pointerReleased(x - posX, y - posY)) > -1)
                {
                    pressed = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike press and release, these drag calls pass coordinates through unchanged.
        /// </summary>
        public void StartPointerUp(int x, int y)
        {
            base.StartPointerUp(x, y);
        }

        public void StartPointerDown(int x, int y)
        {
            base.StartPointerDown(x, y);
        }

        public bool Key(int keyCode)
        {
            return base.Key(keyCode);
        }

        public int getPID()
        {
            return base.getPID();
        }

        public int getID()
        {
            return base.getID();
        }

    }
}

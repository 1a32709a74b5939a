/*
 * Provides the base for on-screen list items: shared geometry statics, type and alignment codes,
 * focus state, and drawing helpers for subclasses. Line heights and text size come from
 * TVControl.outscreen.font, which must exist before any component is built. Each focus change
 * disposes the cached bitmap grd.
 */
using System.Drawing;

namespace Djaz.Components
{
    public class Component
    {
        /// <summary>
        /// The code here uses SH as the usable width: hit tests x against it and Headline fills
        /// that width.
        /// </summary>
        public static int VS;
        public static int SH;
        public static int ScroolBarWidth;

        public const int LINE = 1;
        public const int TEXT_FIELD = 2;
        public const int CHECKBOX = 3;
        public const int P_MENU = 4;
        public const int LABEL = 5;
        public const int SEPARATOR = 6;
        public const int BUTTON = 7;
        public const int SWITCHER = 8;
        public const int MENU = 9;
        public const int HEADLINE = 10;
        public const int CHANEL_LINE = 11;

        public const int CENTER = 1;
        public const int LLEFT = 2;
        public const int VCENTER = 3;
        public const int MENU_H = 4;

        /// <summary>
        /// Holds one of the item-kind constants above, set by each subclass constructor.
        /// </summary>
        public int type;
        public bool focusable;
        public bool isVisible;
        /// <summary>
        /// Top edge of the item in screen coordinates, used by hit tests and painting.
        /// </summary>
        public int screenY;
        public int height;
        public Bitmap grd;
        public SolidBrush drawBrush;
        public bool PaintFocus = true;
        public int CharHeight;
        protected bool focus;

        public Component()
        {
            // Font height is read once at construction; textY centres text with it.
            CharHeight = TVControl.outscreen.font.getHeight();
        }

        protected static int getLineHeight()
        {
            // One text line plus the font's inter-line gap; setLineHeight and the half-line
            // Separator build on this.
            return TVControl.outscreen.font.getHeight() + TVControl.outscreen.font.SpaceH();
        }

        public static int getLargeHeight()
        {
            return TVControl.outscreen.MenuLineHeight;
        }

        public int getType() { return type; }

        public int getHeight() { return height; }

        public void setLineHeight(int lines)
        {
            height = lines * getLineHeight();
        }

        public void requestFocus()
        {
            // The cached bitmap is dropped only when the focus state actually changes.
            if (!focus) { focus = true; BufferDispose(); }
        }

        public void releaseFocus()
        {
            if (focus) { focus = false; BufferDispose(); }
        }

        public bool isFocusOwner() { return focus; }

        public void requestPaintFocus()
        {
            // Unlike releasePaintFocus, this disposes the buffer even when PaintFocus was already
            // true.
            PaintFocus = true;
            BufferDispose();
        }

        public void releasePaintFocus()
        {
            if (PaintFocus) { PaintFocus = false; BufferDispose(); }
        }

        public void BufferDispose()
        {
            if (grd != null) { grd.Dispose(); grd = null; }
        }

        public virtual void paint(Graphics g) { }

        public virtual bool keyPressed(int keyCode) { return false; }

        /// <summary>
        /// The base pointer handlers return -1, which subclasses keep for a tap they do not take.
        /// </summary>
        public virtual int pointerPressed(int x, int y) { return -1; }

        public virtual int pointerReleased(int x, int y) { return -1; }

        // shared drawing helpers
        protected bool hit(int x, int y)
        {
            // The bounds are strict, so a tap exactly on an edge row or at x = 0 misses.
            return isVisible && x > 0 && x < SH && y > screenY && y < screenY + height;
        }

        /// <summary>
        /// A focused item draws its focus bar only while PaintFocus is also set.
        /// </summary>
        protected bool showFocus() { return focus && PaintFocus; }

        protected void paintFocusBar(Graphics g, int x, int y, int w, int h)
        {
            Microsoft.Drawing.GraphicsExtension.FillGradientRectangle(g, x, y, w, h, 0xCEDFFE, 0x92AEE1, Microsoft.Drawing.FillDirection.Vertical);
        }

        protected void drawText(Graphics g, string text, int color, int x, int y)
        {
            // Reuses the brush while the colour stays the same and makes a new one only when a
            // different ARGB value is asked for.
            if (drawBrush == null || drawBrush.Color.ToArgb() != color)
            {
                drawBrush = new SolidBrush(Color.FromArgb(color));
            }
            g.DrawString(text, TVControl.outscreen.font.getFont(), drawBrush, x, y);
        }

        protected int textY(int top, int h)
        {
            // Centres one text line vertically: top 100, h 20, CharHeight 14 gives 103.
            return top + (h - CharHeight) / 2;
        }
    }
}

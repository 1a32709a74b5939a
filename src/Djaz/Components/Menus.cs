/*
 * A menu entry row with a large height. It draws a gradient when it shows focus and a light
 * separator line otherwise. An optional dot marks the entry, and a submenu entry gets an arrow on
 * the right: arr_a when focused, arr_p otherwise. A release on the row returns the entry's id.
 */
using System.Drawing;
using Microsoft.Drawing;

namespace Djaz.Components
{
    public class Menus : Component
    {
        public static Image arr_a;
        public static Image arr_p;
        private string text;
        private int id;
        private bool submenu;
        private bool marked;

        /// <summary>
        /// This short form gives id 0 and no mark.
        /// </summary>
        public Menus(string text, bool submenu) : this(text, 0, submenu, false) { }

        public Menus(string text, int id, bool submenu, bool marked)
        {
            type = MENU;
            focusable = true;
            this.text = text;
            this.id = id;
            this.submenu = submenu;
            this.marked = marked;
            height = getLargeHeight();
        }

        public int getID()
        {
            return id;
        }

        public override void paint(Graphics g)
        {
            int w = SH - ScroolBarWidth;
            if (showFocus())
            {
                GraphicsExtension.FillGradientRectangle(g, 1, screenY, w - 1, height, 0xFDE68A, 0xFFA045, FillDirection.Vertical);
            }
            else
            {
                using (Pen line = new Pen(Color.FromArgb(unchecked((int)0xFFE6E6E6))))
                    g.DrawLine(line, 4, screenY + height - 1, w - 4, screenY + height - 1);
            }
            int x = 8;
            if (marked)
            {
                // The dot's diameter is a third of CharHeight, and the text moves right by it:
                // CharHeight 18 gives d 6 and text at x 16.
                int d = CharHeight / 3;
                using (SolidBrush dot = new SolidBrush(Color.FromArgb(Style.MAIN_DIG_TEXT_COLOR)))
                    g.FillEllipse(dot, 6, screenY + (height - d) / 2, d, d);
                x += d + 2;
            }
            drawText(g, text, Style.MAIN_TEXT_COLOR, x, textY(screenY, height));
            if (submenu)
            {
                Image a = showFocus() ? arr_a : arr_p;
                if (a != null)
                {
                    // The arrow is right-aligned 6 px inside the usable width and centred
                    // vertically.
                    GraphicsExtension.DrawImageTransparent(g, a, w - a.Width - 6, screenY + (height - a.Height) / 2);
                }
            }
        }

        public override int pointerPressed(int x, int y)
        {
            return hit(x, y) ? 0 : -1;
        }

        public override int pointerReleased(int x, int y)
        {
            // Negative ids are reported as 0, so -1 only ever means a miss.
            return hit(x, y) ? (id < 0 ? 0 : id) : -1;
        }
    }
}

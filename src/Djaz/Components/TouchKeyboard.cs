/*
 * An on-screen keyboard of 4 rows by 11 square keys, with the key side set to a whole eleventh of
 * the screen width. The caller passes it paint and pointer events, since it does not derive from
 * Component. A press records the key index r * 11 + c and paints that key orange. A release inside
 * the grid types the key that was pressed, not the key under the release point, into outscreen's
 * TextField. That typing honours maxLength and the backspace key.
 */
using System.Drawing;
using Microsoft.Drawing;
using TVControl;

namespace Djaz.Components
{
    public class TouchKeyboard
    {
        private const char BACKSPACE = '\b';
        /// <summary>
        /// Each row holds exactly 11 characters: row 2 ends with backspace, and row 3 begins with a
        /// space.
        /// </summary>
        private static readonly string[] ROWS = {
            "йцукенгшщзх",
            "фывапролджэ",
            "ячсмитьбюъ\b",
            " 1234567890"
        };
        private int x;
        private int y;
        private int kw;
        private int pressed = -1;
        private Font font;

        public TouchKeyboard(int x, int y)
        {
            this.x = x;
            this.y = y;
            // A 240 px screen gives keys 21 px wide and a grid 231 px wide.
            kw = outscreen.ScreenWidth / 11;
            font = outscreen.font.getFont();
        }

        private static string label(char c)
        {
            // Backspace is labelled "<" and space "_", so neither key looks blank.
            return c == BACKSPACE ? "<" : (c == ' ' ? "_" : c.ToString());
        }

        public void paint(Graphics g)
        {
            using (SolidBrush back = new SolidBrush(Color.FromArgb(unchecked((int)0xFF9C9C9C))))
                g.FillRectangle(back, x, y, kw * 11, kw * 4);
            Pen frame = new Pen(Color.FromArgb(Style.MENU_FRAME_COLOR));
            SolidBrush brush = new SolidBrush(Color.FromArgb(Style.MAIN_TEXT_COLOR));
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 11; c++)
                {
                    int kx = x + c * kw;
                    int ky = y + r * kw;
                    if (pressed == r * 11 + c)
                        GraphicsExtension.FillGradientRectangle(g, kx + 1, ky + 1, kw - 2, kw - 2, 0xFDE68A, 0xFFA045, FillDirection.Vertical);
                    else
                        GraphicsExtension.FillGradientRectangle(g, kx + 1, ky + 1, kw - 2, kw - 2, 0xFFFFFF, 0xDADADA, FillDirection.Vertical);
                    g.DrawRectangle(frame, kx + 1, ky + 1, kw - 2, kw - 2);
                    string s = label(ROWS[r][c]);
                    g.DrawString(s, font, brush, kx + (kw - outscreen.getStringWidth(s)) / 2, ky + (kw - outscreen.font.getHeight()) / 2);
                }
            }
            frame.Dispose();
            brush.Dispose();
        }

        private int keyAt(int px, int py)
        {
            if (px < x || py < y || px >= x + kw * 11 || py >= y + kw * 4) return -1;
            // With kw 21, a point 50 px down and 100 px across falls on row 2, column 4, which
            // gives key 26.
            return (py - y) / kw * 11 + (px - x) / kw;
        }

        public int pointerPressed(int px, int py)
        {
            pressed = keyAt(px, py);
            return pressed;
        }

        // types the pressed key into the screen's TextField
        public int pointerReleased(int px, int py)
        {
            int k = pressed;
            pressed = -1;
            // pressed is cleared first, so a release with no press inside the grid returns -1.
            if (k < 0 || keyAt(px, py) < 0) return -1;
            TextField tf = outscreen.getInstance().TextField;
            string t = tf.getText();
            char ch = ROWS[k / 11][k % 11];
            if (ch == BACKSPACE)
            {
                if (t.Length > 0) tf.setText(t.Substring(0, t.Length - 1));
            }
            else if (t.Length < tf.maxLength)
            {
                tf.setText(t + ch);
            }
            return k;
        }
    }
}

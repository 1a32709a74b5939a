/*
 * A focusable list row that shows one channel name. When it shows focus, it paints the focus bar
 * with the static arr_up image at the left end and arr_down at the right end. Otherwise it draws a
 * grey separator under the text. Press and release both return 0 on a hit and -1 on a miss.
 */
using System.Drawing;
using Microsoft.Drawing;
using TVControl;

namespace Djaz.Components
{
    public class ChanelLine : Component
    {
        public static Image arr_up;
        public static Image arr_down;
        private string text;

        public ChanelLine(string text)
        {
            type = CHANEL_LINE;
            focusable = true;
            this.text = text;
            setLineHeight(1);
            // The row grows so arr_up fits with 2 px of padding above and below.
            if (arr_up != null && arr_up.Height + 4 > height)
            {
                height = arr_up.Height + 4;
            }
        }

        private int arrowSize()
        {
            // Falls back to CharHeight - 2 when outscreen.iconH is not positive.
            return outscreen.iconH > 0 ? outscreen.iconH : CharHeight - 2;
        }

        // focused: move-up arrow on the left, move-down arrow on the right (LEFT/RIGHT keys reorder)
        public override void paint(Graphics g)
        {
            int w = SH - ScroolBarWidth;
            int a = arrowSize();
            // The text starts past the left arrow's slot, which is the arrow width plus 4 px of
            // margin on each side.
            int x = a + 8;
            if (showFocus())
            {
                paintFocusBar(g, 1, screenY, w - 2, height);
                int ay = screenY + (height - a) / 2;
                if (arr_up != null) GraphicsExtension.DrawImageTransparent(g, arr_up, 4, ay);
                // Mirrors the left arrow: a 4 px margin from the right edge of the usable width.
                if (arr_down != null) GraphicsExtension.DrawImageTransparent(g, arr_down, w - a - 4, ay);
            }
            else
            {
                using (Pen line = new Pen(Color.FromArgb(unchecked((int)0xFFDADADA))))
                    g.DrawLine(line, 1, screenY + height - 1, w - 2, screenY + height - 1);
            }
            drawText(g, text, Style.MAIN_TEXT_COLOR, x, textY(screenY, height));
        }

        public override int pointerPressed(int x, int y)
        {
            return hit(x, y) ? 0 : -1;
        }

        public override int pointerReleased(int x, int y)
        {
            return hit(x, y) ? 0 : -1;
        }
    }
}

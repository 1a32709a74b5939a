/*
 * A left/right selector over a list of strings, with selected as a 1-based index. kind 0 and kind
 * 2 each take half of the usable width, left and right; any other kind takes the whole width. The
 * arrows use the active images only when a step in that direction is possible. LEFT and RIGHT
 * keys, or a tap on the outer thirds, move the selection, which stops at both ends.
 */
using System.Drawing;
using Microsoft.Drawing;
using TVControl;

namespace Djaz.Components
{
    public class Switcher : Component
    {
        public static Image l_arr_a;
        public static Image l_arr_p;
        public static Image r_arr_a;
        public static Image r_arr_p;
        private string[] items;
        private int selected;
        private int kind;
        private int lineH;

        public Switcher(string[] items, int selected) : this(items, selected, 1) { }

        // kind 0: left half of a line shared with the next switcher (kind 2: right half); else the whole line
        public Switcher(string[] items, int selected, int kind)
        {
            type = SWITCHER;
            focusable = true;
            this.items = items;
            // The index is clamped into 1..items.Length: 0 becomes 1, and 9 with five items
            // becomes 5.
            this.selected = selected < 1 ? 1 : (selected > items.Length ? items.Length : selected);
            this.kind = kind;
            lineH = getLineHeight();
            // The line grows so the arrow image fits with 2 px of padding above and below.
            if (l_arr_a != null && l_arr_a.Height + 4 > lineH)
            {
                lineH = l_arr_a.Height + 4;
            }
            // kind 0 reports height 0 but still paints and takes taps over lineH, which is kept
            // separately for that reason.
            height = kind == 0 ? 0 : lineH;
        }

        public int getSelect()
        {
            return selected;
        }

        private int left()
        {
            // With SH - ScroolBarWidth = 230, kind 2 starts at 115 and both halves are 115 wide.
            return kind == 2 ? (SH - ScroolBarWidth) / 2 : 0;
        }

        private int width()
        {
            return kind == 0 || kind == 2 ? (SH - ScroolBarWidth) / 2 : SH - ScroolBarWidth;
        }

        public override void paint(Graphics g)
        {
            int x = left() + 2;
            int w = width() - 4;
            if (showFocus())
            {
                paintFocusBar(g, x, screenY + 1, w, lineH - 2);
            }
            using (Pen frame = new Pen(Color.FromArgb(Style.MENU_FRAME_COLOR)))
                g.DrawRectangle(frame, x, screenY + 1, w, lineH - 2);
            int a = outscreen.iconH > 0 ? outscreen.iconH : CharHeight - 2;
            int ay = screenY + (lineH - a) / 2;
            // The passive image is shown at an end, where no step in that direction is possible.
            Image l = selected > 1 ? l_arr_a : l_arr_p;
            Image r = selected < items.Length ? r_arr_a : r_arr_p;
            if (l != null) GraphicsExtension.DrawImageTransparent(g, l, x + 2, ay);
            if (r != null) GraphicsExtension.DrawImageTransparent(g, r, x + w - a - 2, ay);
            // Converts the 1-based selection to an array index.
            string s = items[selected - 1];
            drawText(g, s, Style.MAIN_TEXT_COLOR, x + (w - outscreen.getStringWidth(s)) / 2, textY(screenY, lineH));
        }

        private bool move(int d)
        {
            int n = selected + d;
            if (n >= 1 && n <= items.Length)
            {
                selected = n;
            }
            // It returns true even when the step is blocked, so LEFT and RIGHT are always
            // consumed.
            return true;
        }

        public override bool keyPressed(int keyCode)
        {
            if (keyCode == outscreen.LEFT_KEY) return move(-1);
            if (keyCode == outscreen.RIGHT_KEY) return move(1);
            return false;
        }

        private bool onSwitcher(int x, int y)
        {
            // The test uses lineH rather than height, so a kind 0 switcher, with height 0, still
            // takes taps.
            return isVisible && y > screenY && y < screenY + lineH && x >= left() && x < left() + width();
        }

        public override int pointerPressed(int x, int y)
        {
            return onSwitcher(x, y) ? 0 : -1;
        }

        // a tap on the left third steps back, on the right third forward
        public override int pointerReleased(int x, int y)
        {
            if (!onSwitcher(x, y)) return -1;
            // With width 115, third is 38. A tap below left + 38 steps back, and one at left + 77
            // or beyond steps forward. A middle tap moves nothing but still returns 0.
            int third = width() / 3;
            if (x < left() + third) move(-1);
            else if (x >= left() + width() - third) move(1);
            return 0;
        }
    }
}

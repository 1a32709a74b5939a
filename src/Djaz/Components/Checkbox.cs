/*
 * A focusable check row: a square box, an optional icon and a text. When state is true, the box
 * shows the static check image, or a filled square if that image is not set. state is public, so
 * callers read the result from it directly. The JOY key or the right soft key flips it. A pointer
 * release flips it only on a hit while the row owns focus; a press only reports whether it hit.
 */
using System.Drawing;
using Microsoft.Drawing;

namespace Djaz.Components
{
    public class Checkbox : Component
    {
        public static Image check;
        public bool state;
        private string text;
        private Image icon;
        private int iconWidth;
        private bool line;

        public Checkbox(string text, bool state, bool line)
        {
            init(text, state, null, 0, line);
        }

        public Checkbox(string text, bool state, Image icon, int iconWidth, bool line)
        {
            init(text, state, icon, iconWidth, line);
        }

        private void init(string text, bool state, Image icon, int iconWidth, bool line)
        {
            type = CHECKBOX;
            focusable = true;
            this.text = text;
            this.state = state;
            this.icon = icon;
            // The reserved icon slot is never narrower than the icon: a 24 px icon given iconWidth
            // 16 gets 24. With no icon, the value is kept as passed, so the text still shifts by
            // it.
            this.iconWidth = icon != null && iconWidth < icon.Width ? icon.Width : iconWidth;
            this.line = line;
            setLineHeight(1);
            // The row grows to fit the icon with 2 px of padding above and below.
            if (icon != null && icon.Height + 4 > height)
            {
                height = icon.Height + 4;
            }
        }

        public override void paint(Graphics g)
        {
            int w = SH - ScroolBarWidth;
            if (showFocus())
            {
                paintFocusBar(g, 1, screenY, w - 2, height);
            }
            if (line)
            {
                using (Pen separator = new Pen(Color.FromArgb(unchecked((int)0xFFDADADA))))
                    g.DrawLine(separator, 1, screenY + height - 1, w - 2, screenY + height - 1);
            }
            // The box side matches the arrow size used by the other rows: outscreen.iconH, or
            // CharHeight - 2 when that is not positive.
            int s = TVControl.outscreen.iconH > 0 ? TVControl.outscreen.iconH : CharHeight - 2;
            int x = 4;
            int y = screenY + (height - s) / 2;
            // The box is filled white before the frame, so the focus bar does not show through it.
            g.FillRectangle(Brushes.White, x, y, s, s);
            using (Pen frame = new Pen(Color.FromArgb(Style.MAIN_TEXT_COLOR)))
                g.DrawRectangle(frame, x, y, s, s);
            if (state)
            {
                if (check != null)
                {
                    GraphicsExtension.DrawImageTransparent(g, check, x + 1, y + 1);
                }
                else
                {
                    // The fallback mark is inset 3 px, which leaves a white margin inside the
                    // frame.
                    using (SolidBrush mark = new SolidBrush(Color.FromArgb(Style.MAIN_DIG_TEXT_COLOR)))
                        g.FillRectangle(mark, x + 3, y + 3, s - 5, s - 5);
                }
            }
            x += s + 4;
            if (icon != null)
            {
                g.DrawImage(icon, x, screenY + (height - icon.Height) / 2, icon.Width, icon.Height);
            }
            // The text skips the icon slot plus a 4 px gap; with no icon and iconWidth 0, it
            // follows the box directly.
            if (iconWidth > 0)
            {
                x += iconWidth + 4;
            }
            drawText(g, text, Style.MAIN_TEXT_COLOR, x, textY(screenY, height));
        }

        public override bool keyPressed(int keyCode)
        {
            // It returns true only when the key was used to flip state; every other key returns
            // false.
            if (keyCode == TVControl.outscreen.JOY_KEY || keyCode == TVControl.outscreen.RIGHT_SOFT_KEY)
            {
                state = !state;
                return true;
            }
            return false;
        }

        public override int pointerPressed(int x, int y)
        {
            return hit(x, y) ? 0 : -1;
        }

        public override int pointerReleased(int x, int y)
        {
            // A release that misses or lands on an unfocused row leaves state unchanged and
            // returns -1.
            if (hit(x, y) && isFocusOwner())
            {
                state = !state;
                return 0;
            }
            return -1;
        }
    }
}

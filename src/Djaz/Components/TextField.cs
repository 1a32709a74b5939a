/*
 * A one-line text entry. Digit keys type by multi-tap through CHAR_OPTIONS, and CLEAR or the right
 * soft key deletes the last character. paint shows only the end of the text that fits, with a
 * cursor after it when the field shows focus. Each typed character is also handed to outscreen's
 * char screen together with its options. Pointer press and release only report whether they hit.
 */
using System;
using System.Drawing;
using TVControl;

namespace Djaz.Components
{
    public class TextField : TextComponent
    {
        public int maxLength;
        /// <summary>
        /// text is never null: setText maps null to "".
        /// </summary>
        private string text = "";
        private int lastKey = -1;
        private int lastTime;
        private int option;

        public TextField(int maxLength, int mode)
        {
            type = TEXT_FIELD;
            focusable = true;
            this.maxLength = maxLength;
            height = getLineHeight() + 8;
        }

        public string getText()
        {
            return text;
        }

        public void setText(string s)
        {
            text = s == null ? "" : s;
            // This forgets the last key, so the next digit starts a new character instead of
            // cycling the last one.
            lastKey = -1;
        }

        public override void paint(Graphics g)
        {
            int x = 4;
            int w = SH - ScroolBarWidth - 8;
            int y = screenY + 2;
            int h = height - 4;
            g.FillRectangle(Brushes.White, x, y, w, h);
            using (Pen frame = new Pen(Color.FromArgb(showFocus() ? unchecked((int)0xFFFFA045) : Style.MENU_FRAME_COLOR), showFocus() ? 2 : 1))
                g.DrawRectangle(frame, x, y, w, h);
            string s = text;
            // Leading characters are dropped until the rest fits, so the end where typing happens
            // stays visible.
            while (s.Length > 0 && outscreen.getStringWidth(s) > w - 8)
            {
                s = s.Substring(1);
            }
            int tw = outscreen.getStringWidth(s);
            drawText(g, s, Style.TEXT_COLOR, x + 3, textY(y, h));
            if (showFocus())
            {
                using (Pen cursor = new Pen(Color.FromArgb(Style.TEXT_COLOR)))
                    g.DrawLine(cursor, x + 4 + tw, y + 3, x + 4 + tw, y + h - 3);
            }
        }

        // digits: multi-tap through CHAR_OPTIONS (same key within 1 s replaces the last char); CLEAR deletes
        public override bool keyPressed(int keyCode)
        {
            if (keyCode == outscreen.CLEAR_KEY || keyCode == outscreen.RIGHT_SOFT_KEY)
            {
                if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                lastKey = -1;
                return true;
            }
            if (keyCode < outscreen.KEY_NUM0 || keyCode > outscreen.KEY_NUM9 || CHAR_OPTIONS == null)
            {
                return false;
            }
            // The option table comes from (keyCode - KEY_NUM0) / 10, so keyCode KEY_NUM0 + 30 uses
            // CHAR_OPTIONS[3].
            char[] opts = CHAR_OPTIONS[(keyCode - outscreen.KEY_NUM0) / 10];
            // A key with no options is consumed without typing.
            if (opts.Length == 0) return true;
            int now = Environment.TickCount;
            // The same key again within 1000 ms replaces the last character with the next option,
            // wrapping: with three options, 0, 1, 2, 0.
            if (keyCode == lastKey && now - lastTime < 1000 && text.Length > 0)
            {
                option = (option + 1) % opts.Length;
                text = text.Substring(0, text.Length - 1) + opts[option];
            }
            else if (text.Length < maxLength)
            {
                option = 0;
                text += opts[0];
            }
            else
            {
                return true;
            }
            lastKey = keyCode;
            lastTime = now;
            char ch = opts[option];
            // The char screen is positioned at the field's bottom edge.
            outscreen.getInstance().setCharScreen(ch, opts, outscreen.getCharWidth(ch), screenY + height);
            return true;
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

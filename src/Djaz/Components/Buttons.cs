/*
 * A push button component: the constructor sets a large row height, and paint draws a gradient box
 * with a frame and centred text. The gradient runs from yellow to orange when the button shows
 * focus, and from white to grey otherwise. A press anywhere on the drawn box returns 0. A release
 * returns 0 only if the button also owns focus; any miss returns -1.
 */
using System.Drawing;
using Microsoft.Drawing;

namespace Djaz.Components
{
    public class Buttons : Component
    {
        private string text;
        private int align;
        private int width;

        public Buttons(string text, int align, int width)
        {
            type = BUTTON;
            focusable = true;
            this.text = text;
            this.align = align;
            this.width = width;
            height = getLargeHeight();
        }

        private int left()
        {
            // CENTER centres the box in SH, so with SH 240 and width 100 it starts at 70; any
            // other align starts 4 px from the left.
            return align == CENTER ? (SH - width) / 2 : 4;
        }

        public override void paint(Graphics g)
        {
            int x = left();
            int y = screenY + 2;
            int h = height - 4;
            if (showFocus())
            {
                GraphicsExtension.FillGradientRectangle(g, x, y, width, h, 0xFDE68A, 0xFFA045, FillDirection.Vertical);
            }
            else
            {
                GraphicsExtension.FillGradientRectangle(g, x, y, width, h, 0xFFFFFF, 0xDADADA, FillDirection.Vertical);
            }
            using (Pen frame = new Pen(Color.FromArgb(Style.MENU_FRAME_COLOR)))
                g.DrawRectangle(frame, x, y, width, h);
            // The text is centred in the box: with width 100 and a text 60 px wide, it starts 20
            // px in from x.
            drawText(g, text, Style.MAIN_TEXT_COLOR, x + (width - TVControl.outscreen.getStringWidth(text)) / 2, textY(y, h));
        }

        private bool onButton(int x, int y)
        {
            // hit() is narrowed to the drawn box, so a point that hit() accepts but that lies left
            // or right of the button is rejected.
            return hit(x, y) && x >= left() && x <= left() + width;
        }

        public override int pointerPressed(int x, int y)
        {
            return onButton(x, y) ? 0 : -1;
        }

        // the welcome screen acts on the release through JOY and focusedIndex
        public override int pointerReleased(int x, int y)
        {
            // A release on an unfocused button returns -1.
            return onButton(x, y) && isFocusOwner() ? 0 : -1;
        }
    }
}

/*
 * Shows text word-wrapped by outscreen.Split to the screen width less margins and scroll bar, one
 * item tall enough for all its lines.
 */
using System.Drawing;

namespace Djaz.Components
{
    public class Labels : Component
    {
        private string[] lines;

        public Labels(string text)
        {
            type = LABEL;
            // 8 pixels of margin and the scroll bar width come off SH before wrapping.
            lines = TVControl.outscreen.Split(text, SH - 8 - ScroolBarWidth);
            setLineHeight(lines.Length);
        }

        public override void paint(Graphics g)
        {
            int lh = getLineHeight();
            for (int i = 0; i < lines.Length; i++)
            {
                // Each line is centred in its own line-height slot, 4 pixels from the left.
                drawText(g, lines[i], Style.MAIN_TEXT_COLOR, 4, textY(screenY + i * lh, lh));
            }
        }
    }
}

/*
 * Draws a key-help line: the first word in the digit colour, the rest right after it in the main
 * text colour.
 */
using System.Drawing;

namespace Djaz.Components
{
    public class SpecLabel : Component
    {
        private string key;
        private string text;

        public SpecLabel(string text)
        {
            type = LABEL;
            int sp = text.IndexOf(' ');
            // With no space, or a space first, the key is empty and the whole text is shown
            // plainly.
            key = sp > 0 ? text.Substring(0, sp) : "";
            // The rest keeps its leading space: "5 Next" gives key "5" and text " Next".
            this.text = sp > 0 ? text.Substring(sp) : text;
            height = getLargeHeight();
        }

        // key help line: the key in blue, its meaning after it
        public override void paint(Graphics g)
        {
            int y = textY(screenY, height);
            drawText(g, key, Style.MAIN_DIG_TEXT_COLOR, 6, y);
            // The second part starts where the measured key ends, 6 pixels from the left.
            drawText(g, text, Style.MAIN_TEXT_COLOR, 6 + TVControl.outscreen.getStringWidth(key), y);
        }
    }
}

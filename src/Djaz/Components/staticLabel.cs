/*
 * Draws a single line of text, centred or 4 pixels from the left, in an item that is either
 * menu-line height or the standard line height.
 */
using System.Drawing;

namespace Djaz.Components
{
    public class staticLabel : Component
    {
        private string text;
        private int align;

        /// <summary>
        /// Defaults to ordinary line height and left alignment.
        /// </summary>
        public staticLabel(string text) : this(text, VCENTER, LLEFT) { }

        public staticLabel(string text, int heightKind, int align)
        {
            type = LABEL;
            this.text = text;
            this.align = align;
            // Only MENU_H gives the large height; any other value uses outscreen.LineHeight.
            if (heightKind == MENU_H)
            {
                height = getLargeHeight();
            }
            else
            {
                height = TVControl.outscreen.LineHeight;
            }
        }

        public override void paint(Graphics g)
        {
            // Only CENTER centres by measured width; any other align value draws at x = 4.
            int x = align == CENTER ? (SH - TVControl.outscreen.getStringWidth(text)) / 2 : 4;
            drawText(g, text, Style.MAIN_TEXT_COLOR, x, textY(screenY, height));
        }
    }
}

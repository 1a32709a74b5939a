/*
 * Draws a heading bar, with an optional icon before its text, over a vertical gradient as wide as
 * the screen. A heading built with a channel index reports taps as that index shifted by three; a
 * heading built without one ignores taps.
 */
using System.Drawing;

namespace Djaz.Components
{
    public class Headline : Component
    {
        private string text;
        private int channelIndex;
        private Image icon;

        public Headline(string text, int channelIndex, Image icon)
        {
            init(text, channelIndex, icon);
        }

        public Headline(string text, Image icon)
        {
            // -1 marks a heading with no channel, so pointerPressed never reports it.
            init(text, -1, icon);
        }

        private void init(string text, int channelIndex, Image icon)
        {
            type = HEADLINE;
            this.text = text;
            this.channelIndex = channelIndex;
            this.icon = icon;
            setLineHeight(1);
            if (icon != null && icon.Height + 2 > height)
            {
                height = icon.Height + 2;
            }
        }

        public override void paint(Graphics g)
        {
            Microsoft.Drawing.GraphicsExtension.FillGradientRectangle(g, 0, screenY, SH, height, Style.TOPLINE_2_GR1_COLOR, Style.TOPLINE_2_GR2_COLOR, Microsoft.Drawing.FillDirection.Vertical);
            int x = 4;
            if (icon != null)
            {
                // The icon is centred vertically and the text starts 4 pixels to its right.
                g.DrawImage(icon, x, screenY + (height - icon.Height) / 2, icon.Width, icon.Height);
                x += icon.Width + 4;
            }
            drawText(g, text, Style.TOPLINE_2_NAME_COLOR, x, textY(screenY, height));
        }

        // a tap on a result list heading opens that channel (outscreen: Row - 3)
        public override int pointerPressed(int x, int y)
        {
            return channelIndex >= 0 && hit(x, y) ? channelIndex + 3 : -1;
        }
    }
}

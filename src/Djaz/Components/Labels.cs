using System.Collections;
using System.Drawing;

namespace Djaz.Components
{
    public class Labels : Component
    {
        private string[] lines;

        public Labels(string text)
        {
            type = LABEL;
            lines = wrap(text, SH - 8 - ScroolBarWidth);
            setLineHeight(lines.Length);
        }

        private static string[] wrap(string text, int width)
        {
            ArrayList result = new ArrayList();
            foreach (string para in text.Split('\n'))
            {
                string line = "";
                foreach (string word in para.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && TVControl.outscreen.getStringWidth(next) > width)
                    {
                        result.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = next;
                    }
                }
                result.Add(line);
            }
            return (string[])result.ToArray(typeof(string));
        }

        public override void paint(Graphics g)
        {
            int lh = getLineHeight();
            for (int i = 0; i < lines.Length; i++)
            {
                drawText(g, lines[i], Style.MAIN_TEXT_COLOR, 4, textY(screenY + i * lh, lh));
            }
        }
    }
}

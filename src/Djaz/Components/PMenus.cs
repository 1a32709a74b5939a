/*
 * A horizontal row of channel icons, one cell for each name up to the first null. col is the
 * focused column. Cells whose id equals currentId get an outline, and cells flagged in marked get
 * a dot. tapped holds the column under the pointer from press until release, so a setFocus call in
 * between cannot move focus away from it. Press and release return the cell's id; LEFT and RIGHT
 * move col inside the row.
 */
using System.Drawing;
using Microsoft.Drawing;

namespace Djaz.Components
{
    public class PMenus : Component
    {
        public static Image Ch_Icon_Select;
        private string[] names;
        private int[] ids;
        private Bitmap[] icons;
        private bool[] marked;
        private int icon_p;
        private int icon_size;
        private int currentId;
        private int count;
        private int col = 0;
        private int tapped = -1;

        public PMenus(string[] names, int[] ids, Bitmap[] icons, bool[] marked, int icon_p, int icon_size, int currentId)
        {
            type = P_MENU;
            focusable = true;
            this.names = names;
            this.ids = ids;
            this.icons = icons;
            this.marked = marked;
            this.icon_p = icon_p;
            this.icon_size = icon_size;
            this.currentId = currentId;
            while (count < names.Length && names[count] != null) count++;
            // The row is one icon tall plus one padding, half of it above and half below.
            height = icon_size + icon_p;
            setFocus(-1);
        }

        public int getFocus()
        {
            return col;
        }

        // -1: the current channel's column if it is in this row
        public void setFocus(int f)
        {
            // While a tap is in progress, the requested column is ignored.
            if (tapped >= 0)
            {
                f = tapped;
            }
            else if (f < 0)
            {
                f = 0;
                // With -1, the last column whose id matches currentId wins; if none matches, the
                // focus falls to column 0.
                for (int i = 0; i < count; i++) if (ids[i] == currentId) f = i;
            }
            // Columns past the end are clamped to the last one: count 5 and f 7 give col 4.
            col = f >= count ? count - 1 : f;
        }

        public int getID()
        {
            return ids[col];
        }

        private int cellX(int i)
        {
            // Cells repeat every icon_size + icon_p: with icon_p 4 and icon_size 32, cell 2 starts
            // at 4 + 2 * 36 = 76.
            return icon_p + i * (icon_size + icon_p);
        }

        public override void paint(Graphics g)
        {
            // Half the padding sits above the icons.
            int y = screenY + icon_p / 2;
            for (int i = 0; i < count; i++)
            {
                int x = cellX(i);
                if (showFocus() && i == col)
                {
                    using (SolidBrush focus = new SolidBrush(Color.FromArgb(unchecked((int)0xFFFFA045))))
                        g.FillRectangle(focus, x - icon_p / 2, y - icon_p / 2, icon_size + icon_p, icon_size + icon_p);
                    if (Ch_Icon_Select != null)
                    {
                        GraphicsExtension.DrawImageTransparent(g, Ch_Icon_Select, x + (icon_size - Ch_Icon_Select.Width) / 2, y + (icon_size - Ch_Icon_Select.Height) / 2);
                    }
                }
                if (icons[i] != null)
                {
                    g.DrawImage(icons[i], x, y, icon_size, icon_size);
                }
                else
                {
                    // Without an icon, the name is drawn on white and wrapped inside the icon
                    // square.
                    g.FillRectangle(Brushes.White, x, y, icon_size, icon_size);
                    using (SolidBrush name = new SolidBrush(Color.FromArgb(Style.MAIN_TEXT_COLOR)))
                        g.DrawString(names[i], TVControl.outscreen.font.getFont(), name, new RectangleF(x, y, icon_size, icon_size));
                }
                // The current channel gets a 2 px outline just outside its icon.
                if (ids[i] == currentId)
                {
                    using (Pen current = new Pen(Color.FromArgb(Style.MAIN_DIG_TEXT_COLOR), 2))
                        g.DrawRectangle(current, x - 1, y - 1, icon_size + 1, icon_size + 1);
                }
                if (marked[i])
                {
                    // The marked dot is a fifth of the icon size, drawn in the top-right corner.
                    int d = icon_size / 5;
                    using (SolidBrush dot = new SolidBrush(Color.FromArgb(Style.MAIN_DIG_TEXT_COLOR)))
                        g.FillEllipse(dot, x + icon_size - d - 1, y + 1, d, d);
                }
            }
        }

        public override bool keyPressed(int keyCode)
        {
            // Focus does not wrap: at either end the key returns false and is left to the caller.
            if (keyCode == TVControl.outscreen.LEFT_KEY && col > 0)
            {
                col--;
                return true;
            }
            if (keyCode == TVControl.outscreen.RIGHT_KEY && col < count - 1)
            {
                col++;
                return true;
            }
            return false;
        }

        private int cellAt(int x, int y)
        {
            if (!isVisible || y < screenY || y >= screenY + height) return -1;
            // Cells are measured from half the padding: with icon_p 4 and size 32, x 40 gives (40
            // - 2) / 36 = 1. The x >= icon_p / 2 check is needed because integer division
            // truncates toward zero, so x 0 or 1 would also give 0.
            int i = (x - icon_p / 2) / (icon_size + icon_p);
            return x >= icon_p / 2 && i < count ? i : -1;
        }

        public override int pointerPressed(int x, int y)
        {
            int i = cellAt(x, y);
            if (i < 0) return -1;
            // tapped pins this column until release, so setFocus keeps it.
            col = tapped = i;
            return ids[i];
        }

        public override int pointerReleased(int x, int y)
        {
            int i = cellAt(x, y);
            // tapped is cleared even when the release misses, so a later setFocus works normally.
            tapped = -1;
            if (i < 0) return -1;
            col = i;
            return ids[i];
        }
    }
}

// Stand-in for Microsoft.Drawing (GraphicsExtension, FillDirection): the Windows Mobile SDK samples' drawing helpers.
// Written from the callers in src/. System.Drawing cannot read back a Graphics, so CopyGraphicsRegion copies from the
// bitmap behind outscreen.sg_menu_buffer_screen (outscreen.menu_buffer_screen) and fills white for any other source.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

namespace Microsoft.Drawing
{
    public enum FillDirection
    {
        LeftToRight,
        Vertical,
        UpDown
    }

    public static class GraphicsExtension
    {
        private static readonly ConditionalWeakTable<Image, ImageAttributes> keyCache =
            new ConditionalWeakTable<Image, ImageAttributes>();

        private static Color Opaque(int rgb)
        {
            return Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        // fromRGB and toRGB are 0xRRGGBB (always opaque). Vertical and UpDown run top to bottom, LeftToRight left to right.
        public static void FillGradientRectangle(this Graphics g, int x, int y, int w, int h, int fromRGB, int toRGB, FillDirection direction)
        {
            if (g == null || w <= 0 || h <= 0)
                return;
            bool across = direction == FillDirection.LeftToRight;
            int length = across ? w : h;
            if (length == 1)
            {
                using (SolidBrush solid = new SolidBrush(Opaque(fromRGB)))
                    g.FillRectangle(solid, x, y, w, h);
                return;
            }
            // From the centre of the first pixel row/column to the centre of the last, so both ends get their exact
            // colours; TileFlipXY keeps the half pixel beyond each centre from wrapping round to the other colour.
            PointF start = across ? new PointF(x + 0.5f, y) : new PointF(x, y + 0.5f);
            PointF end = across ? new PointF(x + w - 0.5f, y) : new PointF(x, y + h - 0.5f);
            using (LinearGradientBrush brush = new LinearGradientBrush(start, end, Opaque(fromRGB), Opaque(toRGB)))
            {
                brush.WrapMode = WrapMode.TileFlipXY;
                g.FillRectangle(brush, x, y, w, h);
            }
        }

        // Draws the image with its transparent colour (the colour of its top-left pixel) keyed out.
        public static void DrawImageTransparent(this Graphics g, Image image, int x, int y)
        {
            if (g == null || image == null)
                return;
            ImageAttributes attr = keyCache.GetValue(image, MakeKeyAttributes);
            g.DrawImage(image, new Rectangle(x, y, image.Width, image.Height), 0, 0, image.Width, image.Height,
                GraphicsUnit.Pixel, attr);
        }

        private static ImageAttributes MakeKeyAttributes(Image image)
        {
            Color key;
            Bitmap bmp = image as Bitmap;
            if (bmp != null)
            {
                key = bmp.GetPixel(0, 0);
            }
            else
            {
                using (Bitmap copy = new Bitmap(image))
                    key = copy.GetPixel(0, 0);
            }
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(key, key);
            return attr;
        }

        private const int ShadowDepth = 5;

        // Darkens a soft border, ShadowDepth pixels wide, inside the rectangle: light at the outer edge,
        // darker towards the inside (where the menu or alert is drawn over it).
        public static void DrawShadow(this Graphics g, int x, int y, int w, int h)
        {
            if (g == null || w <= 0 || h <= 0)
                return;
            for (int i = 0; i < ShadowDepth; i++)
            {
                int rw = w - 1 - 2 * i;
                int rh = h - 1 - 2 * i;
                if (rw < 0 || rh < 0)
                    break;
                using (Pen pen = new Pen(Color.FromArgb(16 + i * 16, 0, 0, 0)))
                    g.DrawRectangle(pen, x + i, y + i, rw, rh);
            }
        }

        // Copies the region (x, y, w, h) of "from" into "to" at (0, 0). A System.Drawing Graphics cannot be read back,
        // so this works only for the one source the callers pass, outscreen.sg_menu_buffer_screen, whose pixels are
        // in the static bitmap outscreen.menu_buffer_screen; any other source (or none) gives a white background.
        public static void CopyGraphicsRegion(this Graphics from, Graphics to, int x, int y, int w, int h)
        {
            if (to == null || w <= 0 || h <= 0)
                return;
            to.FillRectangle(Brushes.White, 0, 0, w, h);
            Bitmap source = TVControl.outscreen.menu_buffer_screen;
            if (from == null || source == null || !ReferenceEquals(from, TVControl.outscreen.sg_menu_buffer_screen))
                return;
            to.DrawImage(source, new Rectangle(0, 0, w, h), new Rectangle(x, y, w, h), GraphicsUnit.Pixel);
        }
    }
}

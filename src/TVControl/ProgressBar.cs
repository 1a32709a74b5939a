/*
 * Draws a splash image with a percentage bar along the bottom edge, using one shared instance.
 * getInstance creates the instance from a form, which is used only to measure the text height.
 * initialize sets the bar geometry and the off-screen buffer, and DrProgressBar renders a frame
 * into that buffer and then draws it to the given Graphics. Dispose frees the resources and drops
 * the instance, so the next getInstance builds a new one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Menus;

namespace TVControl
{
    public class ProgressBar
    {
        #region var

        private int screenHeight;

        private int screenWidth;

        public Image splash = null;

        private Font font;
                
        private SolidBrush brush;

        private int barLeft;

        private int barTop;

        private int barRight;

        private int dn;

	    private int barHeight;

        private static ProgressBar instance;

	    private int textHeight;

        public Image buff;

        public Graphics graphics;
#endregion
        
        public static bool disposed = false;

        /// <summary>
        /// Creates the instance only on first use; disposed is cleared on every call, even when the
        /// instance already exists.
        /// </summary>
        public static ProgressBar getInstance(Form tmpf)
        {
            if (instance == null)
            {
                instance = new ProgressBar(tmpf);
            }
            disposed = false;
            return instance;
        }

        private ProgressBar(Form tmpf)
        {
            brush = new SolidBrush(System.Drawing.Color.White);
            font = new Font(ResourceLoader.LoadEmbeddedString(12614), 8, System.Drawing.FontStyle.Regular);
            Graphics gr = tmpf.CreateGraphics();
            textHeight = (int)gr.MeasureString(ResourceLoader.LoadEmbeddedString(12630), font).Height;
            gr.Dispose();
            // The bar is two pixels taller than one line of text.
            barHeight = textHeight + 2;
        }
	
        public void initialize(int vs, int sh)
        {
            screenHeight = vs;
            screenWidth = sh;
            barLeft = 0;
            // The bar spans the full width and covers the last barHeight rows, from barTop down to
            // dn.
            barTop = screenHeight - barHeight;
            barRight = screenWidth;
            dn = screenHeight;
            // Calling initialize again releases the previous buffer and its Graphics before new
            // ones of the given size replace them.
            if (graphics != null)
            {
                graphics.Dispose();
                buff.Dispose();
            }
            buff = new Bitmap(screenWidth, screenHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            graphics = Graphics.FromImage(buff);
        }

        public void DrProgressBar(System.Drawing.Graphics gr, int cur, int max)
        {
            DrProgressBar(gr, cur, null, max);
        }

        public void DrProgressBar(System.Drawing.Graphics gr, int cur, string mess, int max)
        {
            graphics.Clear(System.Drawing.Color.White);

            if (splash == null)
            {
                splash = FileStore.getInstance().ReadImg(ResourceLoader.LoadEmbeddedString(12636));
            }
            graphics.DrawImage(splash, screenWidth / 2 - splash.Width / 2, screenHeight / 2 - splash.Height / 2 - 5);

            // The bar and percentage appear only when max is positive and no message is passed;
            // with a message only the splash is drawn. For width 240, cur 7 and max 21, fillWidth
            // is 80 and the number shown is 700 / 21 = 33.
            if (max > 0 && mess == null)
            {
                int fillWidth = screenWidth * cur / max;
                outscreen.drawGradient(graphics, fillWidth, barTop, barRight, dn, 2960685, 10263708, 2);
                outscreen.drawGradient(graphics, barLeft, barTop, fillWidth, dn, 14568781, 7079429, 2);
                // The y offset centres the text in the bar: with barHeight 14 and textHeight 12
                // the text starts 7 - 6 = 1 pixel below barTop.
                graphics.DrawString(((int)(((float)100 * cur) / max)).ToString() + ResourceLoader.LoadEmbeddedString(12660), font, brush, barLeft + 15, (screenHeight - barHeight) + (barHeight / 2 - textHeight / 2));
            }
            gr.DrawImage(buff, 0, 0);
        }
	
        public void Dispose()
        {
            disposed = true;
            graphics.Dispose(); graphics = null;
            buff.Dispose(); buff = null;
            if (splash != null)
            {
                splash.Dispose();
            }
            splash = null;
            brush.Dispose(); brush = null;
            font.Dispose(); font = null;
            instance = null;
            GC.Collect();
        }
    }
}

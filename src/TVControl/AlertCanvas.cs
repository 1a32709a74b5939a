/*
 * Draws a popup canvas at (posX, posY) over the menu screen, with a framed title bar, a close icon
 * and a drop shadow. reconfigure has to run before paint, since it allocates the body buffer, the
 * shadow bitmap and its Graphics, and takes a snapshot of the menu buffer under the popup. paint
 * renders the body, scroll bar and frame into buff, copies buff into the shadow bitmap and draws
 * that bitmap to the caller's Graphics. Press and release positions are shifted from screen space
 * into canvas space before the base class handles them.
 */
using System.Drawing;
using System.Windows.Forms;
using Djaz.Components;
using Microsoft.Drawing;
using System.Drawing.Imaging;
namespace TVControl
{
    public class AlertCanvas : ScreenCanvas
    {
        public int posX = 0;
        public int posY = 0;
        public bool isAktive;      
        /// <summary>
        /// init copies this into titleHeight, so it must be set before an AlertCanvas is
        /// constructed.
        /// </summary>
        public static int MenuTopLineHeight;
        public Bitmap shadow = null;
        private Graphics shg = null;

        public AlertCanvas(string title)
        {
            init(title, 0, 0);
        }
        
        public AlertCanvas(string title, int posX, int posY)
        {
            init(title, posX, posY);
        }

        private void init(string title, int posX, int posY)
        {
            this.Title = title;
            this.posX = posX;
            this.posY = posY;
            currentCanvas = ScreenCanvas.ALERT_CANVAS;
            CANVAS_SCROLL_STEP = 10;
            titleHeight = MenuTopLineHeight;
            trans = true;
            statusBarHeight = 0;
            
            components = new Vector(25);
        }

        public void reconfigure(){
            Component.VS = ScreenHeight;
            Component.SH = ScreenWidth;

            paintAreaHeight = ScreenHeight - titleHeight;
            ComponentsHeight = getComponentsHeight();

            // A scroll bar is created only when the components are taller than the space under the
            // title.
            if (ComponentsHeight > paintAreaHeight)
            {
                scrollBar = new ScrollBar(ScreenWidth - ScreenCanvas.ScroolBarWidth,
                                        ScreenCanvas.ScroolBarWidth, titleHeight, paintAreaHeight - 1,
                                        ComponentsHeight);
            }
            buff = new Bitmap((ScreenWidth + 1), ScreenHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            CanvasGraphics = Graphics.FromImage(buff);
     
            outscreen.getInstance().Set_Anons_Pos(posX, posY, ScreenWidth, ScreenHeight);
            // The shadow bitmap extends 5 pixels past the popup on each side. With posX 20, posY
            // 30 and a 200x100 canvas, it is 211x111 and is filled from the menu buffer starting
            // at (15, 25) before DrawShadow darkens it.
            shadow = new Bitmap((ScreenWidth + 1) + 10, ScreenHeight + 1 + 10, PixelFormat.Format32bppRgb);
            shg = Graphics.FromImage(shadow);
            GraphicsExtension.CopyGraphicsRegion(outscreen.sg_menu_buffer_screen, shg, posX - 5, posY - 5, (ScreenWidth + 1) + 10, ScreenHeight + 1 + 10);
            GraphicsExtension.DrawShadow(shg, 0, 0, shadow.Width, shadow.Height);
        }

        public void paint(Graphics gr)
        {
            drawBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            CanvasGraphics.FillRectangle(drawBrush, 0, titleHeight, ScreenWidth, ScreenHeight - titleHeight);
            drawBrush.Dispose();
            // The band is three menu lines tall but capped by the canvas height: MenuLineHeight 30
            // and ScreenHeight 80 give 90, which exceeds 80, so 79 is used.
            GraphicsExtension.FillGradientRectangle(CanvasGraphics, 0, titleHeight, ScreenWidth, (outscreen.MenuLineHeight * 3 > ScreenHeight ? ScreenHeight - 1 : outscreen.MenuLineHeight * 3), 14342874, 16777215, FillDirection.Vertical);
            
            // Leaves 3 pixels below the title and 3 above the bottom edge, so body components
            // cannot paint over the frame lines.
            using (Region clip = new Region(new Rectangle(0, titleHeight + 3, ScreenWidth + 1, ScreenHeight - titleHeight - 6)))
                CanvasGraphics.Clip = clip;
            
            //|||||||||||||||||||||||### Body ###|||||||||||||||||||||||||
            paintBody(CanvasGraphics);
            //|||||||||||||||||||||||### Body ###|||||||||||||||||||||||||
            CanvasGraphics.ResetClip();
            if (show_status_bar && scrollBar != null)
            {
                scrollBar.paint(CanvasGraphics, bodyOffset);
            }
            drawFrame(CanvasGraphics);
            shg.DrawImage(buff,5,5);
            // buff sits at (5, 5) inside the shadow bitmap, so drawing the shadow at posX - 5,
            // posY - 5 places buff exactly at (posX, posY) on screen.
            gr.DrawImage(shadow, posX - 5, posY - 5);
        }

        private void drawFrame(Graphics gr)
        {

            myPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(Djaz.Components.Style.MENU_FRAME_COLOR));
            gr.DrawRectangle(myPen, 0, titleHeight - 1, ScreenWidth, ScreenHeight - titleHeight);

            if (Title != null)
            {
                gr.DrawRectangle(myPen, 0, 0, ScreenWidth, titleHeight);
                GraphicsExtension.FillGradientRectangle(gr, 1, 1, ScreenWidth - 1, titleHeight, 16639626,16752709, FillDirection.Vertical);
               
               // Centres the close icon vertically and keeps the same gap from the right edge;
               // titleHeight 24 and a 12 pixel icon give 12 - 6 + 1 = 7. This posX is canvas-local
               // and hides the field.
               int margin= titleHeight / 2 - ScreenCanvas.close.Height /2 + 1;
               int posX =  ScreenWidth - ScreenCanvas.close.Width - margin;
                if (isAktive)
                {
                    drawBrush = new SolidBrush(System.Drawing.Color.FromArgb(unchecked((int)0xFF507CE0)));
                    gr.FillRectangle(drawBrush, posX - 1, margin - 1, (ScreenCanvas.close.Width + 1), (ScreenCanvas.close.Height + 1));
                    drawBrush.Dispose();
                    gr.DrawRectangle(myPen, posX - 1, margin - 1, (ScreenCanvas.close.Width + 1), (ScreenCanvas.close.Height + 1));
       
                }
                GraphicsExtension.DrawImageTransparent(gr, ScreenCanvas.close, posX, margin);

                drawBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(Djaz.Components.Style.MENU_NAME_COLOR));
                gr.DrawString(Title, drawFont, drawBrush, (ScreenWidth / 2 - outscreen.getStringWidth(Title) / 2), titleHeight / 2 - outscreen.font.getHeight() / 2 + 1);
                drawBrush.Dispose();
            }
            myPen.Dispose();
        }

        /// <summary>
        /// Screen coordinates are made relative to the popup before the base class hit-tests them;
        /// StartPointerUp and StartPointerDown pass their coordinates on unshifted.
        /// </summary>
        public new int pointerPressed(int x, int y)
        {
            return base.pointerPressed(x - posX, y - posY);
        }


        public new int pointerReleased(int x, int y)
        {
            return base.pointerReleased(x - posX, y - posY);
        }

        public new void StartPointerUp(int x, int y)
        {
            base.StartPointerUp(x, y);
        }

        public new void StartPointerDown(int x, int y)
        {
            base.StartPointerDown(x, y);
        }
    }
}

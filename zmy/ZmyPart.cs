/*
 * One piece of a zoomable picture: its rectangle in full-size source pixels, its decoded image,
 * and fractions of the whole picture, set by Zmy, that place it in any destination rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace zmy
{
    class ZmyPart : IDisposable
    {
        public string file;
        public Image im;
        public Rectangle re;

        public double posX;
        public double posY;
        public double posW;
        public double posH;

        public double zoom;

        public ZmyPart(int x, int y, int width, int height, string fileName)
        {
            file = fileName;
            re = new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Each scaled fraction is rounded to the nearest pixel; destRect (10,20,800,600) with posX
        /// 0.25 and posW 0.5 gives X 210 and width 400.
        /// </summary>
        public Rectangle CalcRect(Rectangle destRect)
        {
            return new Rectangle(
                    destRect.X + (int)((destRect.Width * posX) + 0.5),
                    destRect.Y + (int)((destRect.Height * posY) + 0.5),
                    (int)((destRect.Width * posW) + 0.5),
                    (int)((destRect.Height * posH) + 0.5));
        }

        public void Dispose()
        {
            if (im != null)
            {
                im.Dispose();
            }
        }
    }
}

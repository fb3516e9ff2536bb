// Stand-in for OpenNETCF.Drawing's BitmapEx, BitmapData and GraphicsEx over System.Drawing:
// a 24-bit picture kept bottom-up (the first row in memory is the bottom row), which the
// program writes through LockBits and GraphicsEx paints on a control right side up.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
    public class BitmapData
    {
        public IntPtr Scan0;
        public int Stride;
        public int Width;
        public int Height;
        internal GCHandle Pin;
    }

    public class BitmapEx
    {
        private readonly int width;
        private readonly int height;
        private readonly int stride;
        private readonly byte[] pixels;

        public BitmapEx(int width, int height)
        {
            this.width = width;
            this.height = height;
            stride = (width * 3 + 3) & ~3;
            pixels = new byte[stride * height];
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// Hands out the whole bottom-up buffer, pinned until UnlockBits; only the 24-bit format
        /// is kept.
        /// </summary>
        public BitmapData LockBits(Rectangle rect, int flags, PixelFormat format)
        {
            BitmapData bd = new BitmapData();
            bd.Pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            bd.Scan0 = bd.Pin.AddrOfPinnedObject();
            bd.Stride = stride;
            bd.Width = width;
            bd.Height = height;
            return bd;
        }

        public void UnlockBits(BitmapData bd)
        {
            bd.Pin.Free();
        }

        /// <summary>
        /// A top-down copy of the picture for GDI+.
        /// </summary>
        internal Bitmap ToBitmap()
        {
            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(pixels, (height - 1 - y) * stride, data.Scan0 + y * data.Stride, width * 3);
            bmp.UnlockBits(data);
            return bmp;
        }
    }

    /// <summary>
    /// Drawing on a control's surface, held from FromControl until Dispose.
    /// </summary>
    public class GraphicsEx : IDisposable
    {
        private readonly Graphics graphics;

        private GraphicsEx(Control control)
        {
            graphics = control.CreateGraphics();
        }

        public static GraphicsEx FromControl(Control control)
        {
            return new GraphicsEx(control);
        }

        public void DrawImage(BitmapEx image, int x, int y)
        {
            using (Bitmap bmp = image.ToBitmap())
                graphics.DrawImage(bmp, x, y);
        }

        public void Dispose()
        {
            graphics.Dispose();
        }
    }
}

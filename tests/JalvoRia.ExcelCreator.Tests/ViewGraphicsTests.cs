/*
 * Checks ViewGraphics in its two GDI+ modes. Graphics mode paints onto the bitmap. Calc mode
 * paints nothing and only grows Bounds to cover what would have been drawn, after the current
 * transform and clip are applied. A further test feeds a BMP through ResizeEmfToBmpBinary and
 * checks that the result is a PNG stretched to exactly the width and height asked for.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using JalvoRia.ExcelCreator.Xlsx;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
    public class ViewGraphicsTests
    {
        [Fact]
        public void GraphicsModeFillReachesTheBitmap()
        {
            using (Bitmap bitmap = new Bitmap(40, 40))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                new ViewGraphics(g, GraphicsMode.Graphics).FillRectangle(Brushes.Blue, 5, 5, 10, 10);
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
                // A new Bitmap is transparent, so alpha 0 at (20, 20) shows the fill stayed within
                // 5 to 15.
                Assert.Equal(0, bitmap.GetPixel(20, 20).A);
            }
        }

        [Fact]
        public void CalcModeBoundsAreTheMovedClippedAreaAndNothingIsPainted()
        {
            using (Bitmap bitmap = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                ViewGraphics view = new ViewGraphics(g, GraphicsMode.Calc);
                view.TranslateTransform(20, 30);
                // The clip is given in the translated space. The 50x50 fill is cut to 25x50 and
                // then moved by (20, 30), giving the bounds (20, 30, 25, 50).
                view.SetClip(new Rectangle(0, 0, 25, 100));
                view.FillRectangle(Brushes.Blue, 0, 0, 50, 50);
                Assert.Equal(new RectangleF(20, 30, 25, 50), view.Bounds);
                // The point (30, 40) lies inside those bounds, so its zero alpha shows that Calc
                // mode only measured.
                Assert.Equal(0, bitmap.GetPixel(30, 40).A);
            }
        }

        [Fact]
        public void CalcModeBoundsKeepALineDrawnFirstAndRightAlignedTextInItsRectangle()
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12))
            using (StringFormat right = new StringFormat { Alignment = StringAlignment.Far })
            {
                ViewGraphics lines = new ViewGraphics(g, GraphicsMode.Calc);
                lines.DrawLine(Pens.Black, 10, 20, 100, 20);
                lines.FillRectangle(Brushes.Blue, 50, 50, 10, 10);
                // The zero-height line still counts. Its x span of 10 to 100 at y 20 joins the
                // square's 50 to 60, so the union runs from (10, 20) to (100, 60) rather than
                // covering only the square.
                Assert.Equal(RectangleF.FromLTRB(10, 20, 100, 60), lines.Bounds);

                ViewGraphics text = new ViewGraphics(g, GraphicsMode.Calc);
                text.DrawString("right", font, Brushes.Black, new RectangleF(100, 100, 200, 30), right);
                // With Far alignment the text ends at the rectangle's right edge, 300. The left
                // edge, checked between 200 and 295, shows that Bounds holds the measured text,
                // not the whole 100 to 300 rectangle.
                Assert.Equal(300, text.Bounds.Right, 3);
                Assert.InRange(text.Bounds.Left, 200, 295);
            }
        }

        [Fact]
        public void ResizeEmfToBmpBinaryGivesPngOfTheAskedSize()
        {
            byte[] source;
            using (Bitmap bitmap = new Bitmap(10, 20))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                source = stream.ToArray();
            }
            byte[] png = ViewGraphics.ResizeEmfToBmpBinary(source, 33, 17);
            using (Bitmap resized = new Bitmap(new MemoryStream(png)))
            {
                Assert.Equal(ImageFormat.Png, resized.RawFormat);
                // A 33x17 result from a 10x20 source shows that the aspect ratio is not kept.
                Assert.Equal(new Size(33, 17), resized.Size);
            }
        }
    }
}

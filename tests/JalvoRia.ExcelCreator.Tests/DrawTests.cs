using System;
using System.Drawing;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.ExcelCreator.Xlsx.Core;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
    /// <summary>
    /// Draw.TextOut through a ViewGraphics in Graphics mode, as a caller joins them.
    /// Rectangles are given as the callers give them: left, top, right, bottom.
    /// </summary>
    public class DrawTests
    {
        private static readonly Rectangle Cell = new Rectangle(10, 10, 210, 70);

        /// <summary>
        /// Draws the runs into Cell (clipped to clip) on a white 240x120 bitmap.
        /// </summary>
        internal static Bitmap Paint(TextInfo[] runs, int alcO97, int alcK, int alcH, Rectangle clip)
        {
            Bitmap bitmap = new Bitmap(240, 120);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                Draw draw = new Draw(new ViewGraphics(g, GraphicsMode.Graphics), new Document(), 96, 96, 100);
                draw.TextOut(runs, runs.Length, Cell, Cell, alcO97, 0, alcK, alcH, 0, 0, clip, 0, false, false);
            }
            return bitmap;
        }

        internal static Bitmap Paint(string text, int alcO97, int alcK, int alcH)
        {
            return Paint(new[] { new TextInfo { text = text } }, alcO97, alcK, alcH, Cell);
        }

        /// <summary>
        /// The bounding box of the pixels that match (by default: any ink).
        /// </summary>
        internal static Rectangle Ink(Bitmap bitmap, Func<Color, bool> match = null)
        {
            match = match ?? (c => c.R < 160 || c.G < 160 || c.B < 160);
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    if (match(bitmap.GetPixel(x, y)))
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }
            return (right < 0) ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        [Fact]
        public void RightAlignedTextPaintsOnlyInTheRightPartOfTheCell()
        {
            using (Bitmap bitmap = Paint("right", 0, 0, 3))
            {
                Rectangle ink = Ink(bitmap);
                Assert.False(ink.IsEmpty);
                Assert.True(ink.Left > 150, "ink starts at " + ink.Left);
                Assert.True(ink.Right <= 212, "ink ends at " + ink.Right);
            }
        }

        [Fact]
        public void WrappedTextGivesTwoBandsOfInk()
        {
            using (Bitmap bitmap = Paint("wrapping words in a narrow cell that will wrap", 0, 1, 1))
            {
                int bands = 0;
                bool inBand = false;
                for (int y = 0; y < bitmap.Height; y++)
                {
                    bool ink = false;
                    for (int x = 0; x < bitmap.Width && !ink; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        ink = c.R < 160 || c.G < 160 || c.B < 160;
                    }
                    if (ink && !inBand)
                    {
                        bands++;
                    }
                    inBand = ink;
                }
                Assert.Equal(2, bands);
                Assert.True(Ink(bitmap).Right <= 212);
            }
        }

        [Fact]
        public void ClipRectangleKeepsAllInkInsideIt()
        {
            Rectangle clip = new Rectangle(10, 10, 40, 70);
            using (Bitmap bitmap = Paint(new[] { new TextInfo { text = "clipped text runs past" } }, 0, 0, 1, clip))
            {
                Rectangle ink = Ink(bitmap);
                Assert.False(ink.IsEmpty);
                Assert.True(ink.Right <= 41, "ink ends at " + ink.Right);
            }
        }

        [Fact]
        public void UnderlinePaintsALineUnderTheText()
        {
            using (Bitmap plain = Paint("aeoumn", 0, 0, 1))
            using (Bitmap underlined = Paint(new[] { new TextInfo { text = "aeoumn", fontULine = 1 } }, 0, 0, 1, Cell))
            {
                Rectangle text = Ink(plain);
                Rectangle ink = Ink(underlined);
                Assert.True(ink.Bottom > text.Bottom, "no ink below the text");
                int run = 0;
                for (int x = ink.Left; x < ink.Right; x++)
                {
                    run += (underlined.GetPixel(x, ink.Bottom - 1).R < 160) ? 1 : 0;
                }
                Assert.True(run >= text.Width * 9 / 10, "underline covers " + run + " of " + text.Width);
            }
        }

        [Fact]
        public void RichTextRunPaintsInItsTextColor()
        {
            TextInfo[] runs =
            {
                new TextInfo { text = "black " },
                new TextInfo { text = "red", textColor = Color.FromArgb(255, 0, 0) },
            };
            using (Bitmap bitmap = Paint(runs, 0, 0, 1, Cell))
            {
                Rectangle red = Ink(bitmap, c => c.R > 200 && c.G < 80 && c.B < 80);
                Rectangle black = Ink(bitmap, c => c.R < 80 && c.G < 80 && c.B < 80);
                Assert.False(red.IsEmpty);
                Assert.True(red.Left >= black.Right - 2, "red at " + red + ", black at " + black);
            }
        }

        [Fact]
        public void ShapeTextOfOneLineLongerThan1024CharactersIsDrawn()
        {
            using (Bitmap bitmap = new Bitmap(240, 120))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                Draw draw = new Draw(new ViewGraphics(g, GraphicsMode.Graphics), new Document(), 96, 96, 100);
                draw.TextOut(new[] { new TextInfo { text = new string('x', 1100) } }, 1, Cell, Cell, 0, 0, 0, 1, 0, 0, Cell, 0, true, false);
                Assert.False(Ink(bitmap).IsEmpty);
            }
        }

        [Fact]
        public void RotatedTextIsTallerThanWide()
        {
            using (Bitmap bitmap = Paint("rotated", 90, 0, 0))
            {
                Rectangle ink = Ink(bitmap);
                Assert.True(ink.Height > ink.Width * 2, "ink " + ink);
            }
        }

        [Fact]
        public void VerticalTextStandsInOneColumn()
        {
            using (Bitmap bitmap = Paint("縦書き", 255, 0, 0))
            {
                Rectangle ink = Ink(bitmap);
                Assert.True(ink.Height > ink.Width * 2, "ink " + ink);
            }
        }
    }
}

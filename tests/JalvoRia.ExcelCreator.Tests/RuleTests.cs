/*
 * Pins the rounding helpers, the palette lookup and Draw's per-character angle and offset lookups
 * to exact expected values.
 */
using System.Drawing;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.ExcelCreator.Xlsx.Core;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
    /// <summary>
    /// The rules that the drawing rests on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Each row divides a by b. 2.49 gives 2 under both rules. 2.50 gives 3 under Round5 but
        /// still 2 under Round9, and 2.90 reaches 3 under both. -2.50 mirrors 2.50 with the sign,
        /// so both helpers round the magnitude and then restore the sign.
        /// </summary>
        [Theory]
        [InlineData(249, 100, 2, 2)]
        [InlineData(250, 100, 3, 2)]
        [InlineData(289, 100, 3, 2)]
        [InlineData(290, 100, 3, 3)]
        [InlineData(-250, 100, -3, -2)]
        public void Round5RoundsHalfUpAndRound9RoundsNineTenthsUp(double a, double b, int round5, int round9)
        {
            Assert.Equal(round5, Tools.Round5(a, b));
            Assert.Equal(round9, Tools.Round9(a, b));
        }

        [Fact]
        public void GetPaletteGivesPaletteAndAutomaticColors()
        {
            Document document = new Document();
            // Indexes up to 63 come from the palette itself; the later asserts fix 64 to black, 65
            // to white and 0x7FFF to black.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), document.GetPalette(2).ToArgb());
            Assert.Equal(Color.FromArgb(0x33, 0x33, 0x33).ToArgb(), document.GetPalette(63).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), document.GetPalette(64).ToArgb());
            Assert.Equal(Color.White.ToArgb(), document.GetPalette(65).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), document.GetPalette(0x7FFF).ToArgb());
        }

        [Theory]
        [InlineData("ー", 90)]
        [InlineData("あ", 0)]
        public void GetAngleLaysDashesAndBracketsOnTheirSide(string text, int angle)
        {
            // Draw is built with a null view and a null document, so GetAngle and GetOffset must
            // work from the text alone.
            Assert.Equal(angle, new Draw(null, null, 96, 96, 100).GetAngle(text));
        }

        [Theory]
        [InlineData("。", 8, -8)]
        [InlineData("っ", 2, -2)]
        [InlineData("あ", 0, 0)]
        public void GetOffsetMovesPunctuationAndSmallKanaUpAndRight(string text, int width, int height)
        {
            // Offsets scale with the 16x16 size passed in. "。" moves by half of it, 8 right and 8
            // up, and "っ" moves by an eighth, 2 right and 2 up.
            Assert.Equal(new Size(width, height), new Draw(null, null, 96, 96, 100).GetOffset(text, new Size(16, 16)));
        }
    }
}

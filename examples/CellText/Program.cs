/*
 * Draws one text string as a horizontal cell and a vertical cell into a 320x280 PNG, then on a
 * 320x280 PDF page, and adds a small picture to the PDF. Each output wraps its target in a
 * ViewGraphics and a Draw that carries the shared palette Document, the resolution and a 100%
 * zoom. DrawCells and DrawCell turn the string into TextOut calls. After the PNG is saved, a
 * Calc-mode ViewGraphics runs the horizontal cell again and its Bounds are printed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.ExcelCreator.Xlsx.Core;

namespace CellText
{
    /// <summary>
    /// セルの文字列をPNGとPDFに描く例
    /// 使い方: CellText.exe [文字列] [出力フォルダ]
    /// </summary>
    public static class Program
    {
        // セルの矩形（左, 上, 右, 下）
        private static readonly Rectangle Horizontal = new Rectangle(20, 20, 220, 100);
        private static readonly Rectangle Vertical = new Rectangle(240, 20, 290, 260);

        public static void Main(string[] args)
        {
            // The first argument is the text and the second is the output folder; each falls back
            // to a default when it is missing.
            string text = (args.Length > 0) ? args[0] : "セルの文字列 Cell text";
            string folder = (args.Length > 1) ? args[1] : ".";
            // Makes sure the folder exists before the PNG and PDF are written into it.
            Directory.CreateDirectory(folder);
            Document book = new Document();

            string png = Path.Combine(folder, "cell.png");
            using (Bitmap bitmap = new Bitmap(320, 280))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // The bitmap output uses 96 DPI on both axes.
                DrawCells(new Draw(new ViewGraphics(g, GraphicsMode.Graphics), book, 96, 96, 100), text);
                bitmap.Save(png, ImageFormat.Png);

                // This reuses the same Graphics after the PNG has been saved, so this pass cannot
                // change the file already written.
                ViewGraphics calc = new ViewGraphics(g, GraphicsMode.Calc);
                DrawCell(new Draw(calc, book, 96, 96, 100), text, Horizontal, 0);
                Console.WriteLine("Calc Bounds: " + calc.Bounds);
            }

            string pdf = Path.Combine(folder, "cell.pdf");
            JalvoRia.PDF.Document pdfDocument = new JalvoRia.PDF.Document();
            using (Bitmap measure = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(measure))
            {
                // The 1x1 bitmap only supplies a Graphics, while the drawing goes to a PDF page of
                // the same 320x280 size as the PNG.
                ViewGraphics view = new ViewGraphics(g, pdfDocument.AddPage(320, 280), pdfDocument, GraphicsMode.Pdf);
                // The PDF output uses 72 DPI instead of 96.
                DrawCells(new Draw(view, book, 72, 72, 100), text);
                // The 60x60 rectangle matches the size that Picture produces.
                view.DrawImage(Picture(), typeof(Bitmap), new Rectangle(20, 200, 60, 60));
            }
            pdfDocument.Save(pdf);
            Console.WriteLine(png);
            Console.WriteLine(pdf);
        }

        /// <summary>
        /// 横書き（中央揃え、折り返し、下線）と縦書きのセル
        /// </summary>
        private static void DrawCells(Draw draw, string text)
        {
            DrawCell(draw, text, Horizontal, 0);
            // The horizontal cell passes 0 and the vertical cell passes 255 as alcO97.
            DrawCell(draw, text, Vertical, 255);
        }

        private static void DrawCell(Draw draw, string text, Rectangle cell, int alcO97)
        {
            TextInfo[] textInfo = { new TextInfo { text = text, fontULine = 1, fontColor = 12 } };
            draw.TextOut(textInfo, 1, cell, cell, alcO97, 1, 1, 2, 0, 0, cell, 0, false, false);
        }

        /// <summary>
        /// 描いたBitmapをResizeEmfToBmpBinaryで60x60のPNGにする
        /// </summary>
        private static byte[] Picture()
        {
            using (Bitmap bitmap = new Bitmap(30, 30))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                // With a 29x29 extent the ellipse stays inside the 30x30 bitmap's pixels 0 to 29.
                g.FillEllipse(Brushes.OrangeRed, 0, 0, 29, 29);
                bitmap.Save(stream, ImageFormat.Png);
                // Doubles the 30x30 PNG to 60x60, for example one source pixel becomes roughly a
                // 2x2 block.
                return ViewGraphics.ResizeEmfToBmpBinary(stream.ToArray(), 60, 60);
            }
        }
    }
}

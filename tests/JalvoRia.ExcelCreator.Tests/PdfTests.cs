/*
 * Draws a filled rectangle, a horizontal text run, a 90-degree text run and a partly transparent
 * PNG through ViewGraphics in Pdf mode, saves the page, then reopens the file with PdfSharp to
 * check it. The test replays the page's content stream operator by operator and keeps its own
 * current transformation matrix, so it can check each text position in page space against the 300
 * by 200 page. Number reads the numeric operands for that replay. TransparentPng supplies the
 * image whose alpha must come out as a soft mask on an image XObject.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.ExcelCreator.Xlsx.Core;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
    /// <summary>
    /// ViewGraphics in Pdf mode, through the stand-in of stubs/JalvoRia.PDF.
    /// </summary>
    public class PdfTests
    {
        [Fact]
        public void PdfModeWritesShapesTextRotatedTextAndATransparentImage()
        {
            string path = Path.Combine(Path.GetTempPath(), "JalvoRia.ExcelCreator.Tests.pdf");
            JalvoRia.PDF.Document pdf = new JalvoRia.PDF.Document();
            // Nothing is checked on this bitmap; every assertion reads the saved PDF.
            using (Bitmap measure = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(measure))
            {
                ViewGraphics view = new ViewGraphics(g, pdf.AddPage(300, 200), pdf, GraphicsMode.Pdf);
                Draw draw = new Draw(view, new Document(), 72, 72, 100);
                view.FillRectangle(Brushes.Blue, 10, 10, 30, 30);
                Rectangle cell = new Rectangle(50, 10, 250, 40);
                draw.TextOut(new[] { new TextInfo { text = "Hello" } }, 1, cell, cell, 0, 0, 0, 1, 0, 0, cell, 0, false, false);
                Rectangle tall = new Rectangle(10, 60, 50, 190);
                // This call passes 90 where the first call passes 0, and the Tj checks below
                // expect its characters under a rotating transform with x between 10 and 50.
                draw.TextOut(new[] { new TextInfo { text = "Up" } }, 1, tall, tall, 90, 0, 0, 0, 0, 0, tall, 0, false, false);
                view.DrawImage(TransparentPng(), typeof(Bitmap), new Rectangle(100, 100, 40, 40));
            }
            pdf.Save(path);

            PdfDocument read = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            Assert.Equal(1, read.PageCount);
            PdfPage page = read.Pages[0];
            StringBuilder text = new StringBuilder();
            bool rotated = false;
            bool filled = false;
            // ctm follows the PDF graphics state: q pushes a copy, Q restores it and cm composes
            // into it, so a Q after a rotated block undoes the rotation.
            Matrix ctm = new Matrix();
            var saved = new System.Collections.Generic.Stack<Matrix>();
            PointF origin = PointF.Empty;
            foreach (CObject item in ContentReader.ReadContent(page))
            {
                COperator op = item as COperator;
                switch (op == null ? "" : op.OpCode.Name)
                {
                    case "q":
                        saved.Push(ctm.Clone());
                        break;
                    case "Q":
                        ctm = saved.Pop();
                        break;
                    case "cm":
                        // Append places the existing ctm after the new matrix, giving cm × ctm as
                        // PDF concatenation requires: with a ctm that shifts by (10, 0) and a cm
                        // that rotates 90 degrees, a point is rotated first and then shifted.
                        Matrix cm = new Matrix(Number(op, 0), Number(op, 1), Number(op, 2), Number(op, 3), Number(op, 4), Number(op, 5));
                        cm.Multiply(ctm, MatrixOrder.Append);
                        ctm = cm;
                        break;
                    case "f":
                        filled = true;
                        break;
                    case "BT":
                        // Only Td moves the text position, and it starts from zero at each BT; no
                        // Tm case is read.
                        origin = PointF.Empty;
                        break;
                    case "Td":
                        origin = new PointF(origin.X + Number(op, 0), origin.Y + Number(op, 1));
                        break;
                    case "Tj":
                        // Each Tj string is appended in order, so the Contains check still finds
                        // "Hello" when the word is split over several Tj operators.
                        string s = ((CString)op.Operands[0]).Value;
                        text.Append(s);
                        PointF[] at = { origin };
                        ctm.TransformPoints(at);
                        Assert.InRange(at[0].X, 0, 300);
                        Assert.InRange(at[0].Y, 0, 200);
                        // The rotated run is matched by single characters, so this expects "Up" to
                        // be shown one glyph per Tj; a nonzero Elements[1], the b entry, means the
                        // matrix rotates or skews.
                        if (s == "U" || s == "p")
                        {
                            rotated |= ctm.Elements[1] != 0;
                            Assert.InRange(at[0].X, 10, 50);
                        }
                        break;
                }
            }
            Assert.True(filled, "no filled shape");
            Assert.Contains("Hello", text.ToString());
            Assert.True(rotated, "the rotated text went through no rotating transform");

            // The soft-mask check reads the page's image resources rather than the content stream.
            PdfDictionary xObjects = page.Resources.Elements.GetDictionary("/XObject");
            bool maskedImage = false;
            foreach (PdfItem item in xObjects.Elements.Values)
            {
                PdfDictionary image = (PdfDictionary)((PdfReference)item).Value;
                // An item counts only if its /Subtype is /Image and it carries /SMask, the PDF
                // entry for a per-pixel alpha mask.
                maskedImage |= image.Elements.GetName("/Subtype") == "/Image" && image.Elements.ContainsKey("/SMask");
            }
            Assert.True(maskedImage, "no image with a soft mask");
        }

        private static float Number(COperator op, int index)
        {
            CObject operand = op.Operands[index];
            // An operand that is neither an integer nor a real makes the cast throw, which fails
            // the test.
            return (operand is CInteger) ? ((CInteger)operand).Value : (float)((CReal)operand).Value;
        }

        private static byte[] TransparentPng()
        {
            // A new 8x8 Bitmap starts fully transparent, so after one red pixel the PNG still has
            // 63 transparent pixels and must keep an alpha channel.
            using (Bitmap bitmap = new Bitmap(8, 8))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.SetPixel(2, 2, Color.Red);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}

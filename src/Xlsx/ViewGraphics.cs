/*
 * Sends System.Drawing-style drawing calls to one of three targets, chosen by the current
 * GraphicsMode: a System.Drawing Graphics, a JalvoRia.PDF Graphics backed by a PDF Document, or a
 * measuring pass that draws nothing. In the Calc mode each shape, string or image is reduced to
 * corner points. Those points are mapped through the System.Drawing Graphics' current transform,
 * trimmed to its clip bounds and unioned into Bounds, so one set of drawing calls can either
 * render or only measure. Transform and clip calls made in Calc mode go to that System.Drawing
 * Graphics, because the measuring pass reads its state, so it must be present even when nothing is
 * drawn. The mode, both targets and the image embedding type can be changed between calls through
 * the properties.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace JalvoRia.ExcelCreator.Xlsx
{
	/// <summary>
	/// 外部用Graphicsクラス
	/// </summary>
	public class ViewGraphics
	{
		/// <summary>
		/// グラフィックモード
		/// </summary>
		private GraphicsMode graphicsMode;

		/// <summary>
		/// System.Drawingによるグラフィックス描画用変数
		/// </summary>
		private Graphics viewGraphics;

		/// <summary>
		/// JalvoRia.PDFのGraphicsによるグラフィックス描画用変数
		/// </summary>
		private JalvoRia.PDF.Drawing.Graphics pdfGraphics;

		/// <summary>
		/// JalvoRia.PDFのDocumentオブジェクト
		/// </summary>
		private JalvoRia.PDF.Document document;

		/// <summary>
		/// JalvoRia.PDFのImageObject追加時のイメージタイプを指定
		/// </summary>
		private JalvoRia.PDF.Objects.ImageObject.ImageType imageType;

		/// <summary>
		/// マスク処理で透過色を指定しない場合に使う
		/// </summary>
		private bool disableTransparent;

		/// <summary>
		/// 描画範囲
		/// </summary>
		private RectangleF rcBounds = new RectangleF(0, 0, 0, 0);

		/// <summary>
		/// デフォルトのコンストラタ
		/// </summary>
		public ViewGraphics()
		{
			// Starts in Graphics mode with both targets null. The Graphics property must be set
			// before any drawing, transform or Calc call, because every branch dereferences its
			// target without a null check.
			this.graphicsMode = GraphicsMode.Graphics;
			this.viewGraphics = null;
			this.pdfGraphics = null;
			// DEFLATE becomes the EmbedFormat of every image drawn in Pdf mode until the ImageType
			// property replaces it.
			this.imageType = PDF.Objects.ImageObject.ImageType.DEFLATE;
		}

		/// <summary>
		/// コンストラタ
		/// </summary>
		/// <param name="g">Viewから渡されるImageが描かれているImageが保存されているGraphics</param>
		/// <param name="graphicsMode">グラフィックモードを指定</param>
		public ViewGraphics(Graphics g, GraphicsMode graphicsMode)
		{
			// pdfGraphics and document stay null, so this instance suits only the Graphics and
			// Calc modes. Pdf calls need PDFGraphics set first, and the document has no setter, so
			// Pdf-mode DrawImage needs the four-argument constructor.
			this.graphicsMode = graphicsMode;
			this.viewGraphics = g;
			this.pdfGraphics = null;
			this.imageType = PDF.Objects.ImageObject.ImageType.DEFLATE;
		}

		/// <summary>
		/// コンストラタ
		/// </summary>
		/// <param name="g">Viewから渡されるImageが描かれているImageが保存されているGraphics</param>
		/// <param name="pg">PDF.Drawing.Graphics</param>
		/// <param name="doc">PDF.Document</param>
		/// <param name="graphicsMode">グラフィックモードを指定</param>
		public ViewGraphics(Graphics g, JalvoRia.PDF.Drawing.Graphics pg, JalvoRia.PDF.Document doc, GraphicsMode graphicsMode)
		{
			// Sets all three targets. g is still needed in Pdf mode for any later switch to Calc,
			// because text measuring and bounds mapping always use the System.Drawing Graphics.
			this.graphicsMode = graphicsMode;
			this.viewGraphics = g;
			this.pdfGraphics = pg;
			this.document = doc;
			this.imageType = PDF.Objects.ImageObject.ImageType.DEFLATE;
		}
	
		/// <summary>
		/// グラフィックモード
		/// </summary>
		public GraphicsMode GraphicsMode
		{
			get{return this.graphicsMode;}
			set{this.graphicsMode = value;}
		}
	
		/// <summary>
		/// System.Drawingによるグラフィックス描画用変数
		/// </summary>
		public System.Drawing.Graphics Graphics
		{
			get{return this.viewGraphics;}
			set{this.viewGraphics = value;}
		}

		/// <summary>
		/// JalvoRia.PDFのGraphicsによるグラフィックス描画用変数
		/// </summary>
		public JalvoRia.PDF.Drawing.Graphics PDFGraphics
		{
			get{return this.pdfGraphics;}
			set{this.pdfGraphics = value;}
		}

		/// <summary>
		/// JalvoRia.PDFのImageObject追加時のイメージタイプを指定
		/// </summary>
		public JalvoRia.PDF.Objects.ImageObject.ImageType ImageType
		{
			// Write-only; the value is read only by the Pdf branches of DrawImage, where it
			// becomes the image object's EmbedFormat.
			set { imageType = value; }
		}

		/// <summary>
		/// 座標変換行列(Matrix)
		/// </summary>
		public Matrix Transform
		{
			get
			{
				// Calc shares the System.Drawing matrix, so the transform that bounds are computed
				// with is the one the caller sees. Pdf returns the PDF transform's
				// TransformMatrix, and an unknown mode falls back to the System.Drawing Graphics.
				switch (this.graphicsMode)
				{
					case GraphicsMode.Graphics:
					case GraphicsMode.Calc:
						return this.viewGraphics.Transform;
					case GraphicsMode.Pdf:
						return this.pdfGraphics.Transform.TransformMatrix;
					default:
						return this.viewGraphics.Transform;
				}
			}

			// Pdf wraps the System.Drawing matrix in a PDF Matrix. An unknown mode ignores the
			// assignment, unlike the getter, which still reads the System.Drawing Graphics.
			set
			{
				switch (this.graphicsMode)
				{
					default:
						break;
					case GraphicsMode.Graphics:
					case GraphicsMode.Calc:
						this.viewGraphics.Transform = value;
						break;
					case GraphicsMode.Pdf:
						this.pdfGraphics.Transform = new JalvoRia.PDF.Drawing.Matrix(value);
						break;
				}
			}
		}

		/// <summary>
		/// 描画範囲
		/// </summary>
		public System.Drawing.RectangleF Bounds
		{
			// Union, in page coordinates, of every Calc-mode drawing area that overlapped the
			// clip. It stays (0,0,0,0) until the first such area, and no member shrinks or resets
			// it, so each measurement starts from a new instance.
			get { return this.rcBounds; }
		}


		/// <summary>
		/// Graphics.FillRectangle
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="rect">Rectangle</param>
		public void FillRectangle(Brush brush, System.Drawing.Rectangle rect)
		{
			// Every drawing method uses this switch. Graphics draws, Calc only grows Bounds from
			// corner points, Pdf forwards the same arguments, and any other mode does nothing.
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillRectangle(brush, rect);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillRectangle(brush, rect);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillRectangle
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="rect">Rectangle</param>
		public void FillRectangle(Brush brush, RectangleF rect)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillRectangle(brush, rect);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillRectangle(brush, rect);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillRectangle
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		public void FillRectangle(Brush brush, int x, int y, int width, int height)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillRectangle(brush, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					// Corners come from x,y and x+width,y+height. For example, (10,20,30,40) gives
					// (10,20),(40,20),(40,60),(10,60), and the bounds pass later reduces these to
					// one box.
					this.CalculateDrawArea(this.GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillRectangle(brush, x, y, width, height);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillRectangle
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		public void FillRectangle(Brush brush, float x, float y, float width, float height)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillRectangle(brush, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					// Same corner build as the int overload. A negative width or height still
					// works, because GetDrawArea orders the corners by min and max.
					this.CalculateDrawArea(this.GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillRectangle(brush, x, y, width, height);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillPolygon
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="pt">Point[]</param>
		public void FillPolygon(Brush brush, System.Drawing.Point[] pt)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillPolygon(brush, pt);
					break;
				case GraphicsMode.Calc:
					// The polygon's own vertices go straight to the bounds pass, so the area is
					// their bounding box after transformation.
					this.CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillPolygon(brush, pt);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillPolygon
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="pt">PointF[]</param>
		public void FillPolygon(Brush brush, PointF[] pt)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillPolygon(brush, pt);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillPolygon(brush, pt);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillPolygon(Brush, Point[], FillMode)
		/// </summary>
		/// <param name="brush">Brushクラス</param>
		/// <param name="pt">Point[]</param>
		/// <param name="fillMode">FillMode</param>
		public void FillPolygon(Brush brush, System.Drawing.Point[] pt, System.Drawing.Drawing2D.FillMode fillMode)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillPolygon(brush, pt, fillMode);
					break;
				case GraphicsMode.Calc:
					// The fill mode changes which pixels are filled but not the vertex bounding
					// box, so Calc ignores it.
					this.CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillPolygon(brush, pt, fillMode);
					break;
			}
		}

		/// <summary>
		/// Graphics.FillPolygon(Brush, PointF[], FillMode)
		/// </summary>
		/// <param name="brush">Brush</param>
		/// <param name="pt">PointF[]</param>
		/// <param name="fillMode">FillMode</param>
		public void FillPolygon(Brush brush, PointF[] pt, System.Drawing.Drawing2D.FillMode fillMode)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.FillPolygon(brush, pt, fillMode);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.FillPolygon(brush, pt, fillMode);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawLine(Pen, Point, Point)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="pt1">Point</param>
		/// <param name="pt2">Point</param>
		public void DrawLine(Pen pen, System.Drawing.Point pt1, System.Drawing.Point pt2)
		{
			// A zero-length line is drawn as a 1x1 filled square in the pen colour. Routing it
			// through FillRectangle gives all three modes the same treatment; for example,
			// endpoints (5,5),(5,5) become Rectangle(5,5,1,1). Pen width and dash style play no
			// part here.
			if ((pt1.X == pt2.X) && (pt1.Y == pt2.Y))
			{
				// The temporary brush is disposed as soon as the fill call returns, after every
				// target has used it.
				using (SolidBrush brush = new SolidBrush(pen.Color))
				{
					this.FillRectangle(brush, new Rectangle(pt1.X, pt1.Y, 1, 1));
				}
				return;
			}

			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawLine(pen, pt1, pt2);
					break;
				case GraphicsMode.Calc:
					// Only the endpoints span the area, so a horizontal line gives a zero-height
					// box. Pen width adds nothing to Bounds.
					this.CalculateDrawArea(this.GetRectPoints(pt1.X, pt1.Y, pt2.X, pt2.Y));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawLine(pen, pt1, pt2);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawLine(Pen, PointF, PointF)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="pt1">PointF</param>
		/// <param name="pt2">PointF</param>
		public void DrawLine(Pen pen, PointF pt1, PointF pt2)
		{
			if ((pt1.X == pt2.X) && (pt1.Y == pt2.Y))
			{
				using (SolidBrush brush = new SolidBrush(pen.Color))
				{
					this.FillRectangle(brush, new RectangleF(pt1.X, pt1.Y, 1, 1));
				}
				return;
			}

			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawLine(pen, pt1, pt2);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(pt1.X, pt1.Y, pt2.X, pt2.Y));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawLine(pen, pt1, pt2);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawLine(Pen, Int32, Int32, Int32, Int32)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="x1">始点X</param>
		/// <param name="y1">始点Y</param>
		/// <param name="x2">終点X</param>
		/// <param name="y2">終点Y</param>
		public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
		{
			// These int and float overloads have no zero-length check, so equal endpoints reach
			// the targets unchanged and give Calc a zero-size area.
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawLine(pen, x1, y1, x2, y2);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(x1, y1, x2, y2));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawLine(pen, x1, y1, x2, y2);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawLine(Pen, Single, Single, Single, Single)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="x1">始点X</param>
		/// <param name="y1">始点Y</param>
		/// <param name="x2">終点X</param>
		/// <param name="y2">終点Y</param>
		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawLine(pen, x1, y1, x2, y2);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(x1, y1, x2, y2));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawLine(pen, x1, y1, x2, y2);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawRectangle(Pen, Rectangle)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="rect">Rectangle</param>
		public void DrawRectangle(Pen pen, Rectangle rect)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawRectangle(pen, rect);
					break;
				case GraphicsMode.Calc:
					// Uses Right and Bottom, so Rectangle(0,0,10,5) spans corners (0,0) to (10,5),
					// without the extra pixel that a pen stroke may cover.
					this.CalculateDrawArea(this.GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawRectangle(pen, rect);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawRectangle(Pen, Int32, Int32, Int32, Int32)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		public void DrawRectangle(Pen pen, int x, int y, int width, int height)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawRectangle(pen, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawRectangle(pen, x, y, width, height);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawRectangle(Pen, Float, Float, Float, Float)
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		public void DrawRectangle(Pen pen, float x, float y, float width, float height)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawRectangle(pen, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawRectangle(pen, x, y, width, height);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawPolygon(Pen, Point[])
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="pt">Point[]</param>
		public void DrawPolygon(Pen pen, System.Drawing.Point[] pt)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawPolygon(pen, pt);
					break;
				case GraphicsMode.Calc:
					// As in FillPolygon, the outline's bounds are the bounding box of its
					// vertices.
					this.CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawPolygon(pen, pt);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawPolygon(Pen, PointF[])
		/// </summary>
		/// <param name="pen">Pen</param>
		/// <param name="pt">PointF[]</param>
		public void DrawPolygon(Pen pen, PointF[] pt)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawPolygon(pen, pt);
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawPolygon(pen, pt);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawString(String, Font, Brush, PointF)
		/// </summary>
		/// <param name="s">String</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="pt">PointF</param>
		public void DrawString(string s, Font font, Brush brush, PointF pt)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawString(s, font, brush, pt);
					break;
				case GraphicsMode.Calc:
					// GetTextArea measures at the origin, so shifting by the point places the box.
					// With no format the default StringFormat is used, its alignment is not Far,
					// and the width stays positive.
					RectangleF rcdraw = this.GetTextArea(s, font, null);
					rcdraw.X += pt.X;
					rcdraw.Y += pt.Y;
					this.CalculateDrawArea(this.GetRectPoints(rcdraw));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawString(s, font, brush, pt);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawString(String, Font, Brush, RectangleF)
		/// </summary>
		/// <param name="s">String</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="rect">RectangleF</param>
		public void DrawString(string s, Font font, Brush brush, RectangleF rect)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawString(s, font, brush, rect);
					break;
				case GraphicsMode.Calc:
					// The text is measured without wrapping to the rectangle and then moved to its
					// top-left. For example, 80x15 text in Rectangle(0,0,50,20) is trimmed to
					// (0,0,50,15), so only the part inside the layout rectangle counts.
					RectangleF rcdraw = this.GetTextArea(s, font, null);
					rcdraw.X += rect.X;
					rcdraw.Y += rect.Y;

					// Text that lies wholly outside the layout rectangle adds nothing; Intersect
					// would otherwise leave an empty rectangle to union in.
					if (!rcdraw.IntersectsWith(rect))
					{
						break;
					}
					
					rcdraw.Intersect(rect);

					this.CalculateDrawArea(this.GetRectPoints(rcdraw));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawString(s, font, brush, rect);
					break;
			}
		}


		/// <summary>
		/// Graphics.DrawString(String, Font, Brush, PointF, StringFormat)
		/// </summary>
		/// <param name="s">String</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="pt">PointF</param>
		/// <param name="format">StringFormat</param>
		public void DrawString(string s, Font font, Brush brush, PointF pt, StringFormat format)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawString(s, font, brush, pt, format);
					break;
				case GraphicsMode.Calc:
					// A Far format gives a negative width, so GetRectPoints builds Right left of
					// X. GetDrawArea then orders the corners, and the box ends at the point: x=50
					// with 30 wide text covers 20 to 50.
					RectangleF rcdraw = this.GetTextArea(s, font, format);
					rcdraw.X += pt.X;
					rcdraw.Y += pt.Y;

					this.CalculateDrawArea(this.GetRectPoints(rcdraw));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawString(s, font, brush, pt, format);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawString(String, Font, Brush, RectangleF, StringFormat)
		/// </summary>
		/// <param name="s">String</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="rect">RectangleF</param>
		/// <param name="format">StringFormat</param>
		public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawString(s, font, brush, rect, format);
					break;
				case GraphicsMode.Calc:
					RectangleF rcdraw = this.GetTextArea(s, font, format);
					// 右寄せ(幅が負)の場合は、矩形の右端から左へ
					rcdraw.X += (rcdraw.Width < 0) ? rect.Right + rcdraw.Width : rect.X;
					rcdraw.Width = Math.Abs(rcdraw.Width);
					// Line alignment is not considered; the box always starts at the rectangle's
					// top.
					rcdraw.Y += rect.Y;

					if (!rcdraw.IntersectsWith(rect))
					{
						break;
					}

					rcdraw.Intersect(rect);

					this.CalculateDrawArea(this.GetRectPoints(rcdraw));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawString(s, font, brush, rect, format);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawString(String, Font, Brush, Single, Single)
		/// </summary>
		/// <param name="s">String</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		public void DrawString(string s, Font font, Brush brush, float x, float y)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawString(s, font, brush, x, y);
					break;
				case GraphicsMode.Calc:
					RectangleF rcdraw = this.GetTextArea(s, font, null);
					rcdraw.X += x;
					rcdraw.Y += y;

					this.CalculateDrawArea(this.GetRectPoints(rcdraw));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawString(s, font, brush, x, y);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawString(String, Font, Brush, Single, Single, StringFormat)
		/// </summary>
		/// <param name="s">String</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="format">StringFormat</param>
		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
		{
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					this.viewGraphics.DrawString(s, font, brush, x, y, format);
					break;
				case GraphicsMode.Calc:
					RectangleF rcdraw = this.GetTextArea(s, font, format);
					rcdraw.X += x;
					rcdraw.Y += y;

					this.CalculateDrawArea(this.GetRectPoints(rcdraw));
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.DrawString(s, font, brush, x, y, format);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawImage(Image, Int32, Int32)
		/// </summary>
		/// <param name="imageData">画像のバイナリデータ。Bitmap,Jpeg,OK</param>
		/// <param name="iType">ImageIndex，GetType()で指定する</param>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		public void DrawImage(byte[] imageData, System.Type iType, int x, int y)
		{
			// Goes through the Point overload, so in Calc mode the image is decoded to learn its
			// natural size.
			this.DrawImage(imageData, iType, new Point(x, y));
		}

		/// <summary>
		/// Graphics.DrawImage(Image, Rectangle)
		/// </summary>
		/// <param name="imageData">画像のバイナリデータ。Bitmap,Jpeg,OK</param>
		/// <param name="iType">ImageIndex，GetType()で指定する</param>
		/// <param name="rectangle">Rectangle</param>
		public void DrawImage(byte[] imageData, System.Type iType, Rectangle rectangle)
		{
			// bin is created only by the branches that need the pixels. Calc with a rectangle
			// knows the area without decoding.
			JalvoRia.PDF.ImageBinary bin = null;
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					bin = new JalvoRia.PDF.ImageBinary(imageData, iType);
					// The decoded image is scaled into the rectangle, and CloseImage is called
					// only after the draw call has used it.
					this.viewGraphics.DrawImage(bin.ReadImage(), rectangle);
					bin.CloseImage();
					break;
				case GraphicsMode.Calc:
					this.CalculateDrawArea(this.GetRectPoints(rectangle));
					break;
				case GraphicsMode.Pdf:
					bin = new JalvoRia.PDF.ImageBinary(imageData, iType);
					// The document's resources give the image object for this binary, and its
					// embed format comes from ImageType. An object that reports TransparentImage
					// is passed to AddImageResource, whose result replaces img. The PDF graphics
					// then draws from bin.
					JalvoRia.PDF.Objects.ImageObject img = this.document.Resources.GetImageObject(bin, this.disableTransparent);
					img.EmbedFormat = this.imageType;
					if (img.TransparentImage)
					{
						img = this.document.Resources.AddImageResource(bin, img);
					}
					this.pdfGraphics.DrawImage(bin, rectangle);
					break;
			}
		}

		/// <summary>
		/// Graphics.DrawImage(Image, Point)
		/// </summary>
		/// <param name="imageData">画像のバイナリデータ。Bitmap,Jpeg,OK</param>
		/// <param name="iType">ImageIndex，GetType()で指定する</param>
		/// <param name="point">Point</param>
		public void DrawImage(byte[] imageData, System.Type iType, Point point)
		{
			JalvoRia.PDF.ImageBinary bin = null;
			switch (this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
					bin = new JalvoRia.PDF.ImageBinary(imageData, iType);
					this.viewGraphics.DrawImage(bin.ReadImage(), point);
					bin.CloseImage();
					break;
				case GraphicsMode.Calc:
					// The image is decoded only to read its pixel size. For example, a 100x50
					// image at (10,20) covers (10,20) to (110,70).
					bin = new JalvoRia.PDF.ImageBinary(imageData, iType);
					Image image = bin.ReadImage();
					this.CalculateDrawArea(this.GetRectPoints(point.X, point.Y, point.X + image.Width, point.Y + image.Height));
					image = null;
					bin.CloseImage();
					break;
				case GraphicsMode.Pdf:
					bin = new JalvoRia.PDF.ImageBinary(imageData, iType);
					JalvoRia.PDF.Objects.ImageObject img = this.document.Resources.GetImageObject(bin, this.disableTransparent);
					img.EmbedFormat = this.imageType;
					if (img.TransparentImage)
					{
						img = this.document.Resources.AddImageResource(bin, img);
					}
					this.pdfGraphics.DrawImage(bin, point);
					break;
			}
		}

		/// <summary>
		/// emfを指定した画像のバイナリ（PNG固定）で変換する
		/// PDF出力用
		/// </summary>
		/// <param name="imageBinary">EMFのバイナリ</param>
		/// <param name="width">サイズ</param>
		/// <param name="height">サイズ</param>
		/// <returns></returns>
		public static byte[] ResizeEmfToBmpBinary(byte[] imageBinary, int width, int height)
		{
			// Decodes any image the Bitmap stream constructor accepts, scales it to exactly width
			// by height whatever its aspect ratio, and returns PNG bytes. A zero or negative size
			// makes the Bitmap constructor throw.
			MemoryStream ins = new MemoryStream(imageBinary);

			Bitmap bmp = new Bitmap(ins);
			Bitmap nbmp = new Bitmap(bmp, width, height);

			MemoryStream outs = new MemoryStream();
			nbmp.Save(outs, System.Drawing.Imaging.ImageFormat.Png);
			byte[] newImageData = outs.ToArray();

			// The input stream is closed only after both bitmaps are disposed, because a Bitmap
			// built from a stream needs that stream for its whole lifetime.
			outs.Close();
			outs.Dispose();
			nbmp.Dispose();
			bmp.Dispose();
			ins.Close();
			ins.Dispose();

			return newImageData;
		}


		/// <summary>
		/// フォントに対するテキストの幅を測定
		/// </summary>
		/// <param name="text"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		public float GetTextSize(string text, Font font)
		{
			// Only Pdf mode measures text here. Graphics, Calc and any other mode return 0, so
			// callers must not rely on this value outside Pdf mode.
			switch (this.graphicsMode)
			{
				case GraphicsMode.Graphics:
					return 0;
				case GraphicsMode.Pdf:
					return this.pdfGraphics.GetTextSize(text, font);
				default:
					return 0;
			}

		}

		/// <summary>
		/// Graphics.SetClip(GraphicsPath)
		/// </summary>
		/// <param name="path">GraphicsPath</param>
		public void SetClip(GraphicsPath path)
		{
			// Calc shares the System.Drawing clip, because CalculateDrawArea trims every area to
			// viewGraphics.ClipBounds. A clip set while measuring therefore limits Bounds exactly
			// as it would limit drawing.
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(path);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(path);
					break;
			}
		}

		/// <summary>
		/// Graphics.SetClip(Rectangle)
		/// </summary>
		/// <param name="rect">Rectangle</param>
		public void SetClip(Rectangle rect)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(rect);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(rect);
					break;
			}
		}

		/// <summary>
		/// Graphics.SetClip(RectangleF)
		/// </summary>
		/// <param name="rect">RectangleF</param>
		public void SetClip(RectangleF rect)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(rect);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(rect);
					break;
			}
		}

		/// <summary>
		/// Graphics.SetClip(Region, CombineMode)
		/// </summary>
		/// <param name="region">Region</param>
		/// <param name="combineMode">CombineMode</param>
		public void SetClip(Region region, CombineMode combineMode)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(region, combineMode);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(region, combineMode);
					break;
			}
		}

		/// <summary>
		/// Graphics.SetClip(GraphicsPath, CombineMode)
		/// </summary>
		/// <param name="path">GraphicsPath</param>
		/// <param name="combineMode">CombineMode</param>
		public void SetClip(GraphicsPath path, CombineMode combineMode)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(path, combineMode);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(path, combineMode);
					break;
			}
		}

		/// <summary>
		/// Graphics.SetClip(Rectangle, CombineMode)
		/// </summary>
		/// <param name="rect">Rectangle</param>
		/// <param name="combineMode">CombineMode</param>
		public void SetClip(Rectangle rect, CombineMode combineMode)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(rect, combineMode);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(rect, combineMode);
					break;
			}
		}

		/// <summary>
		/// Graphics.SetClip(RectangleF, CombineMode)
		/// </summary>
		/// <param name="rect">RectangleF</param>
		/// <param name="combineMode">CombineMode</param>
		public void SetClip(RectangleF rect, CombineMode combineMode)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(rect, combineMode);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.SetClip(rect, combineMode);
					break;
			}
		}

		/// <summary>
		/// Graphics.ResetClip(Region, CombineMode)
		/// </summary>
		/// <param name="region">Region</param>
		/// <param name="combineMode">CombineMode</param>
		public void ResetClip(Region region, CombineMode combineMode)
		{
			// The two targets differ here. Graphics and Calc apply the given region with the
			// combine mode, while Pdf clears its clip and ignores both arguments.
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.SetClip(region, combineMode);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.ResetClip();
					break;
			}
		}

		/// <summary>
		/// Graphics.MultiplyTransform(Matrix)
		/// </summary>
		/// <param name="matrix">Matrix</param>
		public void MultiplyTransform(Matrix matrix)
		{
			// In Calc, transforms must reach the System.Drawing Graphics, because
			// CalculateDrawArea maps every point through its Transform. Without that, Bounds would
			// stay in untransformed coordinates.
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.MultiplyTransform(matrix);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.MultiplyTransform(matrix);
					break;
			}
		}

		/// <summary>
		/// Graphics.MultiplyTransform(Matrix, MatrixOrder)
		/// </summary>
		/// <param name="matrix">Matrix</param>
		/// <param name="order">MatrixOrder</param>
		public void MultiplyTransform(Matrix matrix, MatrixOrder order)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.MultiplyTransform(matrix, order);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.MultiplyTransform(matrix, order);
					break;
			}
		}

		/// <summary>
		/// Graphics.RotateTransform(Single)
		/// </summary>
		/// <param name="angle">Angle(Single)</param>
		public void RotateTransform(Single angle)
		{
			// The angle is in degrees, as in Graphics.RotateTransform, and the Calc mode updates
			// the System.Drawing matrix that the bounds pass uses.
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.RotateTransform(angle);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.RotateTransform(angle);
					break;
			}
		}

		/// <summary>
		/// Graphics.RotateTransform(Single, MatrixOrder)
		/// </summary>
		/// <param name="angle">Single</param>
		/// <param name="order">MatrixOrder</param>
		public void RotateTransform(Single angle, MatrixOrder order)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.RotateTransform(angle, order);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.RotateTransform(angle, order);
					break;
			}
		}

		/// <summary>
		/// Graphics.ScaleTransform
		/// </summary>
		/// <param name="sx">sx</param>
		/// <param name="sy">sy</param>
		public void ScaleTransform(Single sx, Single sy)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.ScaleTransform(sx, sy);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.ScaleTransform(sx, sy);
					break;
			}
		}

		/// <summary>
		/// Graphics.ScaleTransform(Single, Single, MatrixOrder)
		/// </summary>
		/// <param name="sx">Single</param>
		/// <param name="sy">Single</param>
		/// <param name="order">MatrixOrder</param>
		public void ScaleTransform(Single sx, Single sy, MatrixOrder order)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.ScaleTransform(sx, sy, order);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.ScaleTransform(sx, sy, order);
					break;
			}
		}

		/// <summary>
		/// Graphics.TranslateTransform(Single, Single)
		/// </summary>
		/// <param name="dx">Single</param>
		/// <param name="dy">Single</param>
		public void TranslateTransform(Single dx, Single dy)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.TranslateTransform(dx, dy);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.TranslateTransform(dx, dy);
					break;
			}
		}

		/// <summary>
		/// Graphics.TranslateTransform(Single, Single, MatrixOrder)
		/// </summary>
		/// <param name="dx">Single</param>
		/// <param name="dy">Single</param>
		/// <param name="order">MatrixOrder</param>
		public void TranslateTransform(Single dx, Single dy, MatrixOrder order)
		{
			switch(this.graphicsMode)
			{
				default:
					break;
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					this.viewGraphics.TranslateTransform(dx, dy, order);
					break;
				case GraphicsMode.Pdf:
					this.pdfGraphics.TranslateTransform(dx, dy, order);
					break;
			}
		}

		/// <summary>
		/// 描画エリアを計算
		/// </summary>
		/// <param name="points">Point型</param>
		private void CalculateDrawArea(Point[] points)
		{
			// A null array is ignored. Other arrays are copied into PointF so that one path does
			// the transform, clip and union work.
			if (points == null)
			{
				return;
			}

			// PointFに変換
			PointF[] pointF = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				pointF[i] = new PointF(points[i].X, points[i].Y);
			}

			this.CalculateDrawArea(pointF);
		}

		/// <summary>
		/// 描画エリアを計算
		/// </summary>
		/// <param name="points">PointF型</param>
		private void CalculateDrawArea(PointF[] points)
		{
			// Both the shape and the clip bounds are mapped through the same transform, so they
			// are compared in page coordinates. The shape's box is trimmed to the clip and then
			// unioned into rcBounds. An empty array gives a non-finite box from GetDrawArea that
			// fails the intersection test, so it adds nothing.
			if (points == null)
			{
				return;
			}

			// 座標変換行列
			float[] affine = viewGraphics.Transform.Elements;
			// クリッピング領域
			RectangleF rcclip = this.GetDrawArea(this.ConvertPagePoints(this.GetRectPoints(viewGraphics.ClipBounds), affine));

			// View(ワールド)座標->シート(ページ)変換
			PointF[] pagePoints = this.ConvertPagePoints(points, affine);

			// 描画範囲を含む四角形を取得
			RectangleF rcdraw = this.GetDrawArea(pagePoints);

			// クリッピング領域と重なる場合のみ
			if (!rcdraw.IntersectsWith(rcclip)) 
			{
				// Shapes entirely outside the clip would not be visible, so they leave Bounds
				// unchanged.
				return;
			}

			// クリッピング領域で描画エリアをトリミングする
			rcdraw.Intersect(rcclip);

			// 描画範囲に加える（幅か高さが0の水平線・垂直線も範囲とする）
			if (this.rcBounds == RectangleF.Empty)
			{
				// The first area is taken as it is. A union with the initial (0,0,0,0) would pull
				// in the origin: for example, (10,10,5,5) would become (0,0,15,15).
				this.rcBounds = rcdraw;
			}
			else
			{
				// Union grows the box to cover both areas. For example, (10,10,5,5) with
				// (20,0,5,5) gives (10,0,15,15).
				this.rcBounds = RectangleF.Union(this.rcBounds, rcdraw);
			}
		}


		/// <summary>
		/// Rectangleの4点配列を取得
		/// </summary>
		/// <param name="rect">Rectangle</param>
		/// <returns>4点配列</returns>
		private PointF[] GetRectPoints(Rectangle rect)
		{
			// Right and Bottom are X+Width and Y+Height, so the far corner lies one width and one
			// height from the origin corner.
			return this.GetRectPoints(rect.X, rect.Y, rect.Right, rect.Bottom);
		}

		/// <summary>
		/// RectangleFの4点配列を取得
		/// </summary>
		/// <param name="rect">RectangleF</param>
		/// <returns>4点配列</returns>
		private PointF[] GetRectPoints(RectangleF rect)
		{
			return this.GetRectPoints(rect.X, rect.Y, rect.Right, rect.Bottom);
		}

		/// <summary>
		/// 矩形座標Float<->4点配列
		/// </summary>
		/// <param name="sx">始点座標</param>
		/// <param name="sy">始点座標</param>
		/// <param name="ex">終点座標</param>
		/// <param name="ey">終点座標</param>
		/// <returns>4点配列</returns>
		private PointF[] GetRectPoints(float sx, float sy, float ex, float ey)
		{
			// Corners run start, start-x/end-y pairs and end. When the end is before the start the
			// points are still valid, because GetDrawArea takes the min and max rather than
			// trusting this order.
			PointF[] pt = new PointF[4];

			pt[0] = new PointF(sx, sy);
			pt[1] = new PointF(ex, sy);
			pt[2] = new PointF(ex, ey);
			pt[3] = new PointF(sx, ey);

			return pt;
		}

		/// <summary>
		/// View(ワールド)座標配列->シート(ページ)座標配列
		/// </summary>
		/// <param name="worldPoints">View(ワールド)座標配列</param>
		/// <param name="affine">座標変換係数</param>
		/// <returns>シート(ページ)座標配列</returns>
		private PointF[] ConvertPagePoints(PointF[] worldPoints, float[] affine)
		{
			// Each point is mapped through the System.Drawing Graphics' transform as it stands at
			// call time. Transform changes made between drawing calls therefore apply to later
			// shapes only.
			PointF[] pagePoints = new PointF[worldPoints.Length];
			float[] transformEle = viewGraphics.Transform.Elements;
			
			for (int i = 0; i < pagePoints.Length; i++)
			{
			 	pagePoints[i] = ConvertPagePoint(worldPoints[i].X, worldPoints[i].Y, transformEle);
			}

			return pagePoints;
		}

		/// <summary>
		/// View(ワールド)座標->シート(ページ)座標
		/// </summary>
		/// <param name="wx">View(ワールド)座標X</param>
		/// <param name="wy">View(ワールド)座標Y</param>
		/// <param name="affine">座標変換行列</param>
		/// <returns>シート(ページ)座標</returns>
		private PointF ConvertPagePoint(float wx, float wy, float[] affine)
		{
			// Matrix.Elements is [m11, m12, m21, m22, dx, dy]. For example, with scale 2 and
			// offset (5,0), the point (3,4) becomes (3*2+4*0+5, 3*0+4*2+0) = (11,8).
			return new PointF(wx * affine[0] + wy * affine[2] + affine[4],
				wx * affine[1] + wy * affine[3] + affine[5]);
		}

		/// <summary>
		/// 矩形座標配列から、描画エリアを含む矩形(Rectangle構造体)を返します。(描画座標は含まない)
		/// </summary>
		/// <param name="pagePoints">矩形座標配列</param>
		/// <returns>サイズを含む矩形(Rectangle)</returns>
		private RectangleF GetDrawArea(PointF[] pagePoints)
		{
			// The extremes start at the opposite limits so the first point sets all four. For
			// example, (3,4) and (1,7) give (1,4,2,3). An empty array leaves them there and yields
			// an infinite negative size.
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;

			foreach (PointF pt in pagePoints)
			{
				if (minX > pt.X)
				{
					minX = pt.X;
				}
				if (minY > pt.Y)
				{
					minY = pt.Y;
				}
				if (maxX < pt.X)
				{
					maxX = pt.X;
				}
				if (maxY < pt.Y)
				{
					maxY = pt.Y;
				}
			}

			// For non-empty input the width and height are never negative. They are zero in the
			// direction of a horizontal or vertical line.
			return new RectangleF(minX, minY, maxX - minX, maxY - minY);
		}


		/// <summary>
		/// 文字列を表示した場合のサイズを返す(View用)
		/// </summary>
		/// <param name="message">文字列</param>
		/// <param name="font">フォント</param>
		/// <param name="format">StringFormat</param>
		/// <returns>描画エリア(座標がゼロ開始)</returns>
		private RectangleF GetTextArea(string message, Font font, StringFormat format)
		{
			// The caller's format is cloned so it stays untouched, and the clone can be disposed
			// here after measuring.
			StringFormat sFormat = null;

			if (format == null)
			{
				sFormat = new StringFormat();
			}
			else
			{
				sFormat = (StringFormat)format.Clone();
			}

			// 描画エリアをリセットする
			Matrix backTransform = this.viewGraphics.Transform;
			// The transform and clip are saved and then cleared, so measuring runs with an
			// identity transform and no clip. Both are restored before returning, so later drawing
			// and CalculateDrawArea see the caller's state.
			Region backClip = this.viewGraphics.Clip;
			this.viewGraphics.ResetTransform();
			this.viewGraphics.ResetClip();

			// 65536 is the layout width, so text wraps only beyond it. The returned size covers
			// the whole string from the origin.
			SizeF sizeF = this.viewGraphics.MeasureString(message, font, 65536, sFormat);
			RectangleF rcdraw = new RectangleF(0, 0, sizeF.Width, sizeF.Height);

			// 文字列描画で右寄せの場合は、符号反転
			if (sFormat.Alignment == StringAlignment.Far)
			{
				// A negative width marks right alignment for the callers. For example, a Far
				// string 30 wide returns (0,0,-30,h), and the rectangle overload of DrawString
				// turns this into an area ending at the rectangle's right edge.
				rcdraw.Width = - rcdraw.Width;
			}

			// 描画エリアを戻す
			this.viewGraphics.Transform = backTransform;
			this.viewGraphics.Clip = backClip;
			// Graphics.Transform and Graphics.Clip hand out copies, so disposing the saved copies
			// after reassigning them leaves the Graphics' own state unchanged.
			backTransform.Dispose();
			backClip.Dispose();
			// StringFormat解放
			sFormat.Dispose();
			sFormat = null;

			return rcdraw;
		}

	}
}

// Stand-in for the maker's PDF library (JalvoRia.PDF), which is not to be had here.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// PDFの1ページの描画面（単位はポイント、System.Drawing.Graphicsと同じ呼び方）
	/// </summary>
	public class Graphics
	{
		/// <summary>
		/// ページのPDFsharpの描画面
		/// </summary>
		private XGraphics gfx;

		/// <summary>
		/// ページの文書（画像リソース）
		/// </summary>
		private Document document;

		/// <summary>
		/// 座標変換行列
		/// </summary>
		private GdiMatrix transform = new GdiMatrix();

		/// <summary>
		/// ページ座標のクリッピング領域（nullはなし）
		/// </summary>
		private Region clip;

		/// <summary>
		/// PDFsharpのフォント解決（Linuxにはシステムのフォントがないため、IPA Pゴシックのファイルを使う）
		/// </summary>
		static Graphics()
		{
			if (GlobalFontSettings.FontResolver == null)
			{
				GlobalFontSettings.FontResolver = new IpaFontResolver();
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		internal Graphics(XGraphics gfx, Document document)
		{
			this.gfx = gfx;
			this.document = document;
		}

		/// <summary>
		/// 座標変換行列（設定すると前の行列を置き換える）
		/// </summary>
		public Matrix Transform
		{
			get { return new Matrix(this.transform.Clone()); }
			set { this.transform = value.TransformMatrix.Clone(); }
		}

		public void FillRectangle(Brush brush, Rectangle rect)
		{
			this.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void FillRectangle(Brush brush, RectangleF rect)
		{
			this.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void FillRectangle(Brush brush, int x, int y, int width, int height)
		{
			this.FillRectangle(brush, (float)x, y, width, height);
		}

		public void FillRectangle(Brush brush, float x, float y, float width, float height)
		{
			this.Paint(g => g.DrawRectangle(ToBrush(brush), x, y, width, height));
		}

		public void FillPolygon(Brush brush, Point[] points)
		{
			this.FillPolygon(brush, points, FillMode.Alternate);
		}

		public void FillPolygon(Brush brush, PointF[] points)
		{
			this.FillPolygon(brush, points, FillMode.Alternate);
		}

		public void FillPolygon(Brush brush, Point[] points, FillMode fillMode)
		{
			this.FillPolygon(brush, Array.ConvertAll(points, p => (PointF)p), fillMode);
		}

		public void FillPolygon(Brush brush, PointF[] points, FillMode fillMode)
		{
			this.Paint(g => g.DrawPolygon(ToBrush(brush), ToXPoints(points), (XFillMode)fillMode));
		}

		public void DrawLine(Pen pen, Point pt1, Point pt2)
		{
			this.DrawLine(pen, (float)pt1.X, pt1.Y, pt2.X, pt2.Y);
		}

		public void DrawLine(Pen pen, PointF pt1, PointF pt2)
		{
			this.DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
		}

		public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
		{
			this.DrawLine(pen, (float)x1, y1, x2, y2);
		}

		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
		{
			this.Paint(g => g.DrawLine(ToPen(pen), x1, y1, x2, y2));
		}

		public void DrawRectangle(Pen pen, Rectangle rect)
		{
			this.DrawRectangle(pen, (float)rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void DrawRectangle(Pen pen, int x, int y, int width, int height)
		{
			this.DrawRectangle(pen, (float)x, y, width, height);
		}

		public void DrawRectangle(Pen pen, float x, float y, float width, float height)
		{
			this.Paint(g => g.DrawRectangle(ToPen(pen), x, y, width, height));
		}

		public void DrawPolygon(Pen pen, Point[] points)
		{
			this.DrawPolygon(pen, Array.ConvertAll(points, p => (PointF)p));
		}

		public void DrawPolygon(Pen pen, PointF[] points)
		{
			this.Paint(g => g.DrawPolygon(ToPen(pen), ToXPoints(points)));
		}

		public void DrawString(string s, Font font, Brush brush, PointF point)
		{
			this.DrawString(s, font, brush, point.X, point.Y, null);
		}

		public void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format)
		{
			this.DrawString(s, font, brush, point.X, point.Y, format);
		}

		public void DrawString(string s, Font font, Brush brush, float x, float y)
		{
			this.DrawString(s, font, brush, x, y, null);
		}

		/// <summary>
		/// 点を左上（StringFormatの揃えに従う）として文字列を描く（System.Drawingと同じく'\0'の前まで）
		/// </summary>
		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
		{
			this.Paint(g => g.DrawString(s.Split('\0')[0], ToXFont(font), ToBrush(brush), new XRect(x, y, 0, 0), ToXFormat(format)));
		}

		public void DrawString(string s, Font font, Brush brush, RectangleF rect)
		{
			this.DrawString(s, font, brush, rect, null);
		}

		/// <summary>
		/// 矩形の中に（StringFormatの揃えに従って）'\0'の前までの文字列を描き、矩形で切り取る
		/// </summary>
		public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format)
		{
			XRect area = new XRect(rect.X, rect.Y, rect.Width, rect.Height);
			this.Paint(g =>
			{
				g.IntersectClip(area);
				g.DrawString(s.Split('\0')[0], ToXFont(font), ToBrush(brush), area, ToXFormat(format));
			});
		}

		/// <summary>
		/// Resourcesに登録された画像を矩形に描く
		/// </summary>
		public void DrawImage(ImageBinary image, Rectangle rect)
		{
			XImage xImage = this.document.Resources.GetImage(image);
			this.Paint(g => g.DrawImage(xImage, rect.X, rect.Y, rect.Width, rect.Height));
		}

		/// <summary>
		/// Resourcesに登録された画像を点に（解像度による大きさで）描く
		/// </summary>
		public void DrawImage(ImageBinary image, Point point)
		{
			XImage xImage = this.document.Resources.GetImage(image);
			this.Paint(g => g.DrawImage(xImage, point.X, point.Y));
		}

		/// <summary>
		/// 文字列の幅（ページの単位、フォントのSizeをポイントとする）
		/// </summary>
		public float GetTextSize(string text, Font font)
		{
			return (float)this.gfx.MeasureString(text, ToXFont(font)).Width;
		}

		public void SetClip(GraphicsPath path)
		{
			this.SetClip(path, CombineMode.Replace);
		}

		public void SetClip(Rectangle rect)
		{
			this.SetClip(rect, CombineMode.Replace);
		}

		public void SetClip(RectangleF rect)
		{
			this.SetClip(rect, CombineMode.Replace);
		}

		public void SetClip(GraphicsPath path, CombineMode combineMode)
		{
			this.SetClip(new Region(path), combineMode);
		}

		public void SetClip(Rectangle rect, CombineMode combineMode)
		{
			this.SetClip(new Region(rect), combineMode);
		}

		public void SetClip(RectangleF rect, CombineMode combineMode)
		{
			this.SetClip(new Region(rect), combineMode);
		}

		/// <summary>
		/// 今の座標変換でページ座標に移した領域を、クリッピング領域に組み合わせる
		/// </summary>
		public void SetClip(Region region, CombineMode combineMode)
		{
			Region area = region.Clone();
			area.Transform(this.transform);
			if ((combineMode == CombineMode.Replace) || (this.clip == null && combineMode == CombineMode.Intersect))
			{
				this.clip = area;
				return;
			}
			if (this.clip == null)
			{
				this.clip = new Region();
			}
			switch (combineMode)
			{
				case CombineMode.Intersect:
					this.clip.Intersect(area);
					break;
				case CombineMode.Union:
					this.clip.Union(area);
					break;
				case CombineMode.Xor:
					this.clip.Xor(area);
					break;
				case CombineMode.Exclude:
					this.clip.Exclude(area);
					break;
				case CombineMode.Complement:
					this.clip.Complement(area);
					break;
			}
		}

		public void ResetClip()
		{
			this.clip = null;
		}

		public void MultiplyTransform(GdiMatrix matrix)
		{
			this.transform.Multiply(matrix);
		}

		public void MultiplyTransform(GdiMatrix matrix, MatrixOrder order)
		{
			this.transform.Multiply(matrix, order);
		}

		public void RotateTransform(float angle)
		{
			this.transform.Rotate(angle);
		}

		public void RotateTransform(float angle, MatrixOrder order)
		{
			this.transform.Rotate(angle, order);
		}

		public void ScaleTransform(float sx, float sy)
		{
			this.transform.Scale(sx, sy);
		}

		public void ScaleTransform(float sx, float sy, MatrixOrder order)
		{
			this.transform.Scale(sx, sy, order);
		}

		public void TranslateTransform(float dx, float dy)
		{
			this.transform.Translate(dx, dy);
		}

		public void TranslateTransform(float dx, float dy, MatrixOrder order)
		{
			this.transform.Translate(dx, dy, order);
		}

		/// <summary>
		/// クリッピング領域と座標変換をかけて描く
		/// </summary>
		private void Paint(Action<XGraphics> draw)
		{
			XGraphicsState state = this.gfx.Save();
			if (this.clip != null)
			{
				RectangleF[] scans = this.clip.GetRegionScans(new GdiMatrix());
				if (scans.Length == 0)
				{
					this.gfx.Restore(state);
					return;
				}
				XGraphicsPath path = new XGraphicsPath();
				path.AddRectangles(Array.ConvertAll(scans, r => new XRect(r.X, r.Y, r.Width, r.Height)));
				this.gfx.IntersectClip(path);
			}
			float[] e = this.transform.Elements;
			this.gfx.MultiplyTransform(new XMatrix(e[0], e[1], e[2], e[3], e[4], e[5]));
			draw(this.gfx);
			this.gfx.Restore(state);
		}

		private static XColor ToXColor(Color color)
		{
			return XColor.FromArgb(color.A, color.R, color.G, color.B);
		}

		private static XBrush ToBrush(Brush brush)
		{
			SolidBrush solid = brush as SolidBrush;
			return new XSolidBrush(ToXColor(solid != null ? solid.Color : Color.Black));
		}

		private static XPen ToPen(Pen pen)
		{
			return new XPen(ToXColor(pen.Color), pen.Width);
		}

		private static XFont ToXFont(Font font)
		{
			return new XFont(font.Name, font.Size, (XFontStyleEx)(int)font.Style);
		}

		private static XPoint[] ToXPoints(PointF[] points)
		{
			return Array.ConvertAll(points, p => new XPoint(p.X, p.Y));
		}

		/// <summary>
		/// StringFormatの揃えを保ち、既定は左上
		/// </summary>
		private static XStringFormat ToXFormat(StringFormat format)
		{
			XStringFormat xFormat = new XStringFormat();
			xFormat.Alignment = (format == null) ? XStringAlignment.Near : (XStringAlignment)(int)format.Alignment;
			xFormat.LineAlignment = (format == null) ? XLineAlignment.Near : (XLineAlignment)(int)format.LineAlignment;
			return xFormat;
		}
	}
}

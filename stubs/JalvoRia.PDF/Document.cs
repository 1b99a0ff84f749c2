// Stand-in for the maker's PDF library (JalvoRia.PDF), which is not to be had here.
using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace JalvoRia.PDF
{
	/// <summary>
	/// PDF文書
	/// </summary>
	public class Document
	{
		/// <summary>
		/// PDFsharpの文書（ページを持つ）
		/// </summary>
		private PdfDocument pdfDocument = new PdfDocument();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Document()
		{
			this.Resources = new Resources();
		}

		/// <summary>
		/// 画像リソース
		/// </summary>
		public Resources Resources { get; private set; }

		/// <summary>
		/// ページを追加し、その描画面を返す
		/// </summary>
		/// <param name="width">幅（ポイント）</param>
		/// <param name="height">高さ（ポイント）</param>
		/// <returns>ページの描画面</returns>
		public Drawing.Graphics AddPage(double width, double height)
		{
			PdfPage page = this.pdfDocument.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			return new Drawing.Graphics(XGraphics.FromPdfPage(page), this);
		}

		/// <summary>
		/// PDFファイルに保存する
		/// </summary>
		/// <param name="path">ファイルのパス</param>
		public void Save(string path)
		{
			this.pdfDocument.Save(path);
		}
	}
}

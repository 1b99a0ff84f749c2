using System;

namespace JalvoRia.ExcelCreator.Xlsx
{
	/// <summary>
	/// ViewGraphicsの描画先
	/// </summary>
	public enum GraphicsMode
	{
		/// <summary>
		/// System.Drawing.Graphicsに描画
		/// </summary>
		Graphics,

		/// <summary>
		/// 描画せずに描画範囲(Bounds)を計算
		/// </summary>
		Calc,

		/// <summary>
		/// JalvoRia.PDFのページに描画
		/// </summary>
		Pdf
	}
}

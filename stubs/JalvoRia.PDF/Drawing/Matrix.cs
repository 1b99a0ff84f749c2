// Stand-in for the maker's PDF library (JalvoRia.PDF), which is not to be had here.
using System;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// 座標変換行列
	/// </summary>
	public class Matrix
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="matrix">System.Drawingの行列</param>
		public Matrix(System.Drawing.Drawing2D.Matrix matrix)
		{
			this.TransformMatrix = matrix;
		}

		/// <summary>
		/// System.Drawingの行列
		/// </summary>
		public System.Drawing.Drawing2D.Matrix TransformMatrix { get; private set; }
	}
}

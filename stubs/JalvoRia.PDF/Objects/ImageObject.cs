// Stand-in for the maker's PDF library (JalvoRia.PDF), which is not to be had here.
using System;
using PdfSharp.Drawing;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// PDFに埋め込む画像
	/// </summary>
	public class ImageObject
	{
		/// <summary>
		/// 埋め込み形式
		/// </summary>
		public enum ImageType
		{
			/// <summary>
			/// 可逆圧縮（Flate、PNGとして取り込む）
			/// </summary>
			DEFLATE
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="image">描画する画像</param>
		/// <param name="transparentImage">透過する画素があり、透過が無効でない</param>
		internal ImageObject(XImage image, bool transparentImage)
		{
			this.Image = image;
			this.TransparentImage = transparentImage;
		}

		/// <summary>
		/// 埋め込み形式
		/// </summary>
		public ImageType EmbedFormat { get; set; }

		/// <summary>
		/// 透過する画素があり、透過が無効でない
		/// </summary>
		public bool TransparentImage { get; private set; }

		/// <summary>
		/// 描画する画像
		/// </summary>
		internal XImage Image { get; private set; }
	}
}

// Stand-in for the maker's PDF library (JalvoRia.PDF), which is not to be had here.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace JalvoRia.PDF
{
	/// <summary>
	/// 画像のバイナリデータ
	/// </summary>
	public class ImageBinary
	{
		/// <summary>
		/// 画像のバイナリデータ
		/// </summary>
		private byte[] data;

		/// <summary>
		/// 画像の種類（Metafileならメタファイルとして開く）
		/// </summary>
		private Type type;

		/// <summary>
		/// ReadImageで開いている画像とそのストリーム
		/// </summary>
		private Image image;
		private MemoryStream stream;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">画像のバイナリデータ</param>
		/// <param name="type">画像の種類（GetType()で指定する）</param>
		public ImageBinary(byte[] data, Type type)
		{
			this.data = data;
			this.type = type;
		}

		/// <summary>
		/// 画像のバイナリデータ
		/// </summary>
		internal byte[] Data
		{
			get { return this.data; }
		}

		/// <summary>
		/// 画像を開く（CloseImageで解放する）
		/// </summary>
		public Image ReadImage()
		{
			this.CloseImage();
			this.stream = new MemoryStream(this.data);
			this.image = (this.type != null && typeof(Metafile).IsAssignableFrom(this.type))
				? new Metafile(this.stream)
				: Image.FromStream(this.stream);
			return this.image;
		}

		/// <summary>
		/// ReadImageで開いた画像を解放する
		/// </summary>
		public void CloseImage()
		{
			if (this.image != null)
			{
				this.image.Dispose();
				this.stream.Dispose();
				this.image = null;
				this.stream = null;
			}
		}
	}
}

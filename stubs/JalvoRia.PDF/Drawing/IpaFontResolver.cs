// Part of the stand-in for the maker's PDF library (JalvoRia.PDF), which is not to be had here.
using System.IO;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// どのフォント名にもIPA Pゴシック（ＭＳ Ｐゴシックと同じ字幅の代替）を渡すPDFsharpのフォント解決
	/// （太字と斜体はPDFsharpの模擬に任せ、フォントファイルがなければFailsafeFontResolverに任せる）
	/// </summary>
	internal class IpaFontResolver : IFontResolver
	{
		/// <summary>
		/// IPA Pゴシックのファイル（Debianのfonts-ipafont-gothic）
		/// </summary>
		private const string FontPath = "/usr/share/fonts/opentype/ipafont-gothic/ipagp.ttf";

		/// <summary>
		/// IPA Pゴシックの書体名
		/// </summary>
		private const string FaceName = "IPAPGothic";

		/// <summary>
		/// ファイルがないときのフォント解決
		/// </summary>
		private FailsafeFontResolver failsafe = new FailsafeFontResolver();

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			if (!File.Exists(FontPath))
			{
				return this.failsafe.ResolveTypeface(familyName, isBold, isItalic);
			}
			return new FontResolverInfo(FaceName, isBold, isItalic);
		}

		public byte[] GetFont(string faceName)
		{
			return (faceName == FaceName) ? File.ReadAllBytes(FontPath) : this.failsafe.GetFont(faceName);
		}
	}
}

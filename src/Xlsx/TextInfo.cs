using System;
using System.Drawing;

namespace JalvoRia.ExcelCreator.Xlsx
{
    /// <summary>
    /// セル文字列の1区間（リッチテキストの1ラン）
    /// </summary>
    public class TextInfo
    {
        /// <summary>
        /// 文字列
        /// </summary>
        public string text;

        /// <summary>
        /// フォント名（空の場合は既定のフォント）
        /// </summary>
        public string fontName;

        /// <summary>
        /// フォントサイズ（ポイント、0の場合は既定）
        /// </summary>
        public double fontPoint;

        /// <summary>
        /// フォントスタイル（1:太字 2:斜体 4:取消線 8:上付き 16:下付き）
        /// </summary>
        public int fontStyle;

        /// <summary>
        /// 下線（1:一重 2:二重）
        /// </summary>
        public int fontULine;

        /// <summary>
        /// 文字色（Excelのカラーインデックス）
        /// </summary>
        public int fontColor;

        /// <summary>
        /// 文字色（Color.Emptyの場合はfontColorを使う）
        /// </summary>
        public Color textColor = Color.Empty;

        /// <summary>
        /// 値の種類（1:既定で右詰め）
        /// </summary>
        public int type;
    }
}

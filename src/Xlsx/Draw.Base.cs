using System;
using System.Drawing;
using JalvoRia.ExcelCreator.Xlsx.Core;

namespace JalvoRia.ExcelCreator.Xlsx
{
    /// <summary>
    /// セルの文字列を描画する
    /// </summary>
    public partial class Draw
    {
        /// <summary>
        /// 縦書きで横に倒す文字（長音、ダッシュ、波ダッシュ、括弧、三点リーダなど）
        /// </summary>
        private const string SidewaysChars = "ー－―‐—–-～〜~…‥（）()「」『』【】〔〕［］[]｛｝{}〈〉《》＜＞<>";

        /// <summary>
        /// 縦書きでセルの右上に寄せる句読点
        /// </summary>
        private const string PunctuationChars = "、。，．";

        /// <summary>
        /// 縦書きで少し右上に寄せる小書きの仮名
        /// </summary>
        private const string SmallKanaChars = "ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ";

        /// <summary>
        /// 描画先
        /// </summary>
        private ViewGraphics graphics;

        /// <summary>
        /// ブック（パレット）
        /// </summary>
        private Document document;

        /// <summary>
        /// 解像度
        /// </summary>
        private int dpiX;

        /// <summary>
        /// 解像度
        /// </summary>
        private int dpiY;

        /// <summary>
        /// 表示倍率（%）
        /// </summary>
        private int zoom = 100;

        /// <summary>
        /// ページ倍率（Round5(pageZoom * 100, 96)が%、96で等倍）
        /// </summary>
        private int pageZoom = 96;

        /// <summary>
        /// ページ倍率（Round9(dblPageZoom * 100, 96)が%、96で等倍）
        /// </summary>
        private double dblPageZoom = 96;

        /// <summary>
        /// 円周率
        /// </summary>
        private double dblPai = Math.PI;

        /// <summary>
        /// 回転時の描画位置のずれ
        /// </summary>
        private Point offset = new Point(0, 0);

        /// <summary>
        /// 既定のフォント名
        /// </summary>
        private string fontName = "ＭＳ Ｐゴシック";

        /// <summary>
        /// 既定のフォントサイズ（ポイント）
        /// </summary>
        private double fontPoint = 11;

        /// <summary>
        /// 既定のフォントスタイル
        /// </summary>
        private int fontStyle = 0;

        /// <summary>
        /// 既定の下線
        /// </summary>
        private int fontULine = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="graphics">描画先</param>
        /// <param name="document">ブック（パレット）</param>
        /// <param name="dpiX">横の解像度</param>
        /// <param name="dpiY">縦の解像度</param>
        /// <param name="zoom">表示倍率（%）</param>
        public Draw(ViewGraphics graphics, Document document, int dpiX, int dpiY, int zoom)
        {
            this.graphics = graphics;
            this.document = document;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.zoom = zoom;
        }

        /// <summary>
        /// フォントを作成する（呼び出し側で破棄する）
        /// </summary>
        private Font GetFontObject(string name, float size, FontStyle style, GraphicsUnit unit, byte gdiCharSet)
        {
            return new Font(name, size, style, unit, gdiCharSet);
        }

        /// <summary>
        /// フォントを作成する（呼び出し側で破棄する）
        /// </summary>
        private Font GetFontObject(string name, float size, FontStyle style)
        {
            return new Font(name, size, style);
        }

        /// <summary>
        /// 縦書きで文字を回転する角度
        /// </summary>
        /// <param name="text">文字</param>
        /// <returns>横に倒す文字は90、それ以外は0</returns>
        internal int GetAngle(string text)
        {
            return (text.Length == 1 && SidewaysChars.IndexOf(text[0]) >= 0) ? 90 : 0;
        }

        /// <summary>
        /// 縦書きでセル内の文字をずらす量
        /// </summary>
        /// <param name="text">文字</param>
        /// <param name="size">文字のセルの大きさ</param>
        /// <returns>句読点は右上、小書きの仮名は少し右上、それ以外は0</returns>
        internal Size GetOffset(string text, Size size)
        {
            if (text.Length == 1 && PunctuationChars.IndexOf(text[0]) >= 0)
            {
                return new Size(size.Width / 2, -size.Height / 2);
            }
            if (text.Length == 1 && SmallKanaChars.IndexOf(text[0]) >= 0)
            {
                return new Size(size.Width / 8, -size.Height / 8);
            }
            return Size.Empty;
        }

        /// <summary>
        /// points[i]からpoints[i + 1]への線の角度（ラジアン）
        /// </summary>
        private double GetRadian(Point[] points, int i)
        {
            return Math.Atan2(points[i + 1].Y - points[i].Y, points[i + 1].X - points[i].X);
        }

        /// <summary>
        /// 折れ線を描画する（下線、取消線）
        /// </summary>
        /// <param name="points">頂点</param>
        /// <param name="count">頂点の数</param>
        /// <param name="width">線の太さ（EMU、1ポイント12700）</param>
        /// <param name="style">1:実線 0x21:二重線</param>
        /// <param name="color">線の色</param>
        /// <param name="backColor">二重線の間の色</param>
        /// <param name="last">未使用（呼び出し側は常にnull）</param>
        private void PolylineEx(Point[] points, int count, int width, uint style, Color color, Color backColor, object last)
        {
            int pixel = Math.Max(1, (int)((double)width * this.dpiY * this.zoom / 100 / 914400));
            if (style == 0x21)
            {
                pixel = Math.Max(3, pixel);
            }
            using (Pen pen = new Pen(color, pixel))
            using (Pen inner = new Pen(backColor, pixel / 3))
            {
                for (int i = 0; i + 1 < count; i++)
                {
                    this.graphics.DrawLine(pen, points[i], points[i + 1]);
                    if (style == 0x21)
                    {
                        this.graphics.DrawLine(inner, points[i], points[i + 1]);
                    }
                }
            }
        }
    }
}

/*
 * Maps an Excel color index to an opaque Color. Indexes 0 to 63 come from a fixed RGB table. Any
 * other index returns white for 65 and black otherwise.
 */
using System;
using System.Drawing;

namespace JalvoRia.ExcelCreator.Xlsx.Core
{
    /// <summary>
    /// ブック（描画で参照するパレット）
    /// </summary>
    public class Document
    {
        /// <summary>
        /// 固定色(0-7)と標準パレット(8-63)
        /// </summary>
        private readonly int[] palette = new int[]
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
            0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080,
            0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
            0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF,
            0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
            0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
            0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333,
        };

        /// <summary>
        /// Excelのカラーインデックスの色を返す
        /// 64以降はシステム色（自動）：65はウィンドウの背景（白）、それ以外はウィンドウの文字（黒）
        /// </summary>
        /// <param name="index">カラーインデックス</param>
        /// <returns>色</returns>
        public Color GetPalette(short index)
        {
            // Valid table indexes are 0 through 63, since the table has 64 entries.
            if ((index >= 0) && (index < this.palette.Length))
            {
                // The table stores 24-bit RGB values, so the alpha byte is OR-ed in to make the
                // color fully opaque; for example, index 12 gives 0x0000FF, which becomes
                // 0xFF0000FF (blue).
                return Color.FromArgb(unchecked((int)0xFF000000) | this.palette[index]);
            }
            // Negative indexes, 64 and anything above 65 all fall through to black.
            return (index == 65) ? Color.White : Color.Black;
        }
    }
}

using System;

namespace JalvoRia.ExcelCreator.Xlsx
{
    /// <summary>
    /// 計算用ツール
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// a / b の整数商を四捨五入で求める
        /// </summary>
        public static int Round5(double a, double b)
        {
            return Round(a / b, 0.5);
        }

        /// <summary>
        /// a / b の整数商を八捨九入で求める
        /// </summary>
        public static int Round9(double a, double b)
        {
            return Round(a / b, 0.1);
        }

        /// <summary>
        /// 端数がcarryを足して1に届けば切り上げる（符号は絶対値で丸めた後に戻す）
        /// 2.9が2.8999…となるような浮動小数点の誤差は切り上げ側に含める
        /// </summary>
        private static int Round(double quotient, double carry)
        {
            return Math.Sign(quotient) * (int)Math.Floor(Math.Abs(quotient) + carry + 1e-9);
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using JalvoRia.ExcelCreator.Xlsx.Core;

namespace JalvoRia.ExcelCreator.Xlsx
{
    public partial class Draw
    {
        public void TextOut(TextInfo[] textInfo, int count, Rectangle org, Rectangle rc,
            int alcO97, int alcV, int alcK, int alcH,
            int fSFit, int sIdnt,
            Rectangle clip, int angle,
            bool isComp, bool isMetaDraw)
        {
            if (clip.X == clip.Width || clip.Y == clip.Height)
                return;                                     // NOP発生時
            if ((count == 0) || ((count == 1) && ((textInfo[0].text == null) || ((textInfo[0].text.Length == 0)))))
                return;       // 描画文字列indexで文字列長０の時は文字表示ではない

            //  改行以外の制御コードで処理
            int i;
            for (i = 0; i < count; i++)
            {
                if ((textInfo[i].text.Length > 0) && (textInfo[i].text[0] == 4))
                {
                    if (alcO97 == 255) alcO97 = 0;
                }
            }
            if (alcO97 == 255)
            {
                TextOutR(textInfo, count, org, rc, alcO97, alcV, alcK, alcH, fSFit, sIdnt, clip, 0);
                return;
            }

            //  高速描画の判定（横ピクセル数固定・シェイプ縮小印刷の明細は対象外）
            bool fGridFix = false;
            if ((alcO97 == 0) && (angle == 0) && (alcK == 0)
            && (alcH <= 3) && (alcV <= 2) && (fSFit == 0) && (sIdnt == 0)
            && (count == 1) && (isComp == false) && (dpiX == dpiY))
                fGridFix = true;
            if (isMetaDraw) fGridFix = false;

            // 表示のための準備
            string oldfName = (!string.IsNullOrEmpty(textInfo[0].fontName)) ? textInfo[0].fontName : fontName;
            double oldfPoint = (textInfo[0].fontPoint != 0) ? textInfo[0].fontPoint : fontPoint;
            int oldfStyle = (textInfo[0].fontStyle != 0) ? textInfo[0].fontStyle : fontStyle;
            int oldfULine = (textInfo[0].fontULine != 0) ? textInfo[0].fontULine : fontULine;

            int olsfStyle = (textInfo[0].fontStyle != 0) ? textInfo[0].fontStyle & 4 : fontStyle & 4;
            if (graphics.GraphicsMode == GraphicsMode.Pdf)
            {
                olsfStyle = 0;
            }

            double dfSize;
            char c = textInfo[0].text[0];
            bool SJIS_Mode = ((c >= 256) || (c == '\\')) ? true : false;
            bool isInsert = false;

            if ((alcO97 > 0) && (alcO97 <= 90)) angle = -alcO97;
            if ((alcO97 > 90) && (alcO97 <= 180)) angle = alcO97 - 90;

            System.Drawing.FontStyle newStyle = System.Drawing.FontStyle.Regular;
            if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
            if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
            if ((oldfStyle & 4) != 0 && olsfStyle == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
            int size = (int)(dpiX * pageZoom / 100 * oldfPoint / 72);
            Font oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);

            CharacterRange[] characterRanges = new CharacterRange[] { new CharacterRange(0, 10) };
            StringFormat sf = new StringFormat();
            sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
            sf.SetMeasurableCharacterRanges(characterRanges);
            RectangleF rect = new RectangleF(0, 0, 65536, 65536);
            Region[] regions = graphics.Graphics.MeasureCharacterRanges("0123456789", oldFont, rect, sf);
            RectangleF mbounds = regions[0].GetBounds(graphics.Graphics);
            foreach (Region r in regions)
                r.Dispose();
            regions = null;
            Size m = new Size((int)mbounds.Width / 10, (int)mbounds.X);
            int mx = m.Width;
            int my = m.Height;
            int lineCount = 0;
            int lineMax = count + 1;        // 行数の上限（全文字数 + 1）
            for (i = 0; i < count; i++)
                lineMax += textInfo[i].text.Length;
            int[] nTop = new int[lineMax];     // 各行の文字列の先頭indexを記録
            int[] nCount = new int[lineMax];   // 各行の文字列の文字数を記録
            int[] nGap = new int[lineMax];
            int[] nCharWidth = new int[lineMax];
            int[] nWidth = new int[lineMax];
            int[] nWordWidth = new int[lineMax];
            int[] nLWidth = new int[lineMax];
            int[] nHeight = new int[lineMax];
            int[] jusCount = new int[lineMax];
            int[] nULine = new int[lineMax];
            int[] nScript = new int[lineMax];
            Size[][] psize = new Size[lineMax][];
            Color color = Color.Black;
            string strDraw = "";

            int totalWidth = 0;
            int sizeCount = 0;
            int drawCount = 0;
            int maxWidth = 0;
            int slashN = 0;
            int l = 0;
            int i1 = 0;
            int wordWidth = 0;
            bool isLineTop = true;
            bool zenFind = false;
            bool zen;
            bool addWray;
            int wordlen = 1;
            int prevKind = 0;
            int clipWO = Tools.Round9((double)(zoom * 100), (double)Tools.Round9(dblPageZoom * 100, 96));     // 倍率計算
            if (sIdnt != 0) maxWidth = (int)(oldfPoint * dpiX * clipWO / 100 / 72 * sIdnt);
            int ret = 0;
            int untilN = org.Width - org.X;     // 行の終わりはどこか
            untilN = untilN * clipWO / 100 - maxWidth;

            if (alcH == 7)
                untilN -= maxWidth;

            int tx = 0;
            int ty = 0;
            strDraw = textInfo[tx].text;
            tx = 1;
            for (; tx < count; tx++)
            {
                int len = strDraw.Length;
                strDraw += (char)0x0C;
                jusCount[tx - 1] = len;
                strDraw += textInfo[tx].text;
            }

            nTop[0] = 0;
            nHeight[0] = 0;
            nCount[0] = 0;
            nULine[0] = 0;
            if (textInfo[0].type == 1)
            {
                alcH = (alcH != 0) ? alcH : 3;
            }
            dfSize = oldfPoint;
            if ((oldfStyle & (8 | 16)) != 0)
            {
                dfSize *= 2 / 3.0;
            }
            newStyle = System.Drawing.FontStyle.Regular;
            if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
            if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
            if ((oldfStyle & 4) != 0 && olsfStyle == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
            oldFont.Dispose();
            size = (int)(dpiX * zoom / 100 * dfSize / 72);
            oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);

            // 幅と高さを求める
            int cnst;
            for (cnst = 0; cnst < count; cnst++)
            {
                string tfName = (!string.IsNullOrEmpty(textInfo[cnst].fontName)) ? textInfo[cnst].fontName : fontName;
                double tfPoint = (textInfo[cnst].fontPoint != 0) ? textInfo[cnst].fontPoint : fontPoint;
                int tfStyle = (textInfo[cnst].fontStyle != 0) ? textInfo[cnst].fontStyle : fontStyle;
                newStyle = System.Drawing.FontStyle.Regular;
                if ((tfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
                if ((tfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
                if ((tfStyle & 4) != 0) newStyle |= System.Drawing.FontStyle.Strikeout;
                if ((tfStyle & (8 | 16)) != 0)
                {
                    tfPoint *= 2 / 3.0;
                }
                int newSize = (int)(dpiX * zoom / 100 * tfPoint / 72);
                Font newFont = GetFontObject(tfName, (newSize > 0) ? newSize : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);
                characterRanges[0] = new CharacterRange(0, textInfo[cnst].text.Length);
                sf.SetMeasurableCharacterRanges(characterRanges);
                regions = graphics.Graphics.MeasureCharacterRanges(textInfo[cnst].text, newFont, rect, sf);
                RectangleF l1 = regions[0].GetBounds(graphics.Graphics);
                foreach (Region l2 in regions)
                    l2.Dispose();
                regions = null;
                nWidth[cnst] = (int)l1.Width;
                nLWidth[cnst] = (int)l1.X;
                if (graphics.GraphicsMode == GraphicsMode.Pdf)
                {
                    nWidth[cnst] = (int)graphics.GetTextSize(textInfo[cnst].text, newFont);
                }
                newFont.Dispose();
            }

            isInsert = true;
            tx = 0;
            ty = 0;
            i = 0;

            for (; i < strDraw.Length; i++)
            {
                if (psize[lineCount] == null)
                {
                    psize[lineCount] = new Size[((isComp == false) ? strDraw.Length : Math.Max(strDraw.Length, 1024))];
                }

                c = strDraw[i];
                switch ((int)c)
                {
                    case 0x01:
                    case 0x02:
                    case 0x0D:
                        {
                            break;
                        }

                    case 0x03:
                        {
                            fGridFix = false;
                            break;
                        }

                    case 0x04:
                        {
                            if (strDraw.Length > i + 2)
                            {
                                string before, after;
                                char nextmode;

                                before = strDraw.Substring(0, i);
                                after = strDraw.Substring(i + 2);
                                nextmode = strDraw[i + 1];
                                if (nextmode >= '0' && nextmode <= '9')
                                    m.Width = mx;
                                else
                                {
                                    string nextStr = nextmode.ToString();
                                    if (Char.IsSurrogate(nextmode))
                                    {
                                        if (Char.IsSurrogate(c))
                                        {
                                            nextStr = strDraw.Substring(i + 2, 2);
                                        }
                                        else
                                        {
                                            nextStr = strDraw.Substring(i + 1, 2);
                                        }
                                    }
                                    characterRanges[0] = new CharacterRange(0, nextStr.Length);
                                    sf.SetMeasurableCharacterRanges(characterRanges);
                                    regions = graphics.Graphics.MeasureCharacterRanges(nextStr, oldFont, rect, sf);
                                    mbounds = regions[0].GetBounds(graphics.Graphics);
                                    foreach (Region r in regions)
                                        r.Dispose();
                                    regions = null;
                                    m.Width = (int)mbounds.Width;
                                    m.Height = (int)mbounds.Height;
                                }

                                int ts = (untilN - totalWidth) / ((m.Width != 0) ? m.Width : 1);
                                if (ts <= 0) break;
                                char[] okiwame = new char[ts + 1];
                                for (int k = 0; k < ts; k++)
                                    okiwame[k] = nextmode;
                                okiwame[ts] = '\x00';
                                string newString = before + new string(okiwame, 0, ts + 1);
                                textInfo[0].text = newString;
                                alcH = 1;
                                //再帰呼び出し
                                TextOut(textInfo, 1, org, rc, alcO97, alcV, alcK, alcH, fSFit, sIdnt, clip, angle, isComp, isMetaDraw);
                                if (after.Length == 0)
                                {
                                    oldFont.Dispose();
                                    sf.Dispose();
                                    return;
                                }
                                strDraw = textInfo[0].text = after;
                                i = -1;
                                tx = 0;
                                ty = 0;

                                characterRanges[0] = new CharacterRange(0, strDraw.Length);
                                sf.SetMeasurableCharacterRanges(characterRanges);
                                regions = graphics.Graphics.MeasureCharacterRanges(strDraw, oldFont, rect, sf);
                                mbounds = regions[0].GetBounds(graphics.Graphics);
                                foreach (Region r in regions)
                                    r.Dispose();
                                regions = null;
                                nWidth[tx] = (int)mbounds.Width;
                                nLWidth[tx] = (int)mbounds.X;

                                alcH = 3;
                                sizeCount = 0;
                                nTop[lineCount] = 0;
                                nCount[lineCount] = 0;
                                nULine[lineCount] = 0;
                                nHeight[lineCount] = 0;
                                break;
                            }
                            break;
                        }

                    case 0x0B:
                        {
                            i++;
                            break;
                        }

                    case 0x0C:
                        {
                            if (textInfo.Length <= tx + 1) break;

                            isInsert = true;
                            tx++;
                            if ((tx > 0) && (textInfo[tx - 1].text.IndexOf("\n") <= 0))
                            {
                                ty++;
                            }
                            if (!string.IsNullOrEmpty(textInfo[tx].fontName))
                            {
                                oldfName = textInfo[tx].fontName;
                            }
                            oldfPoint = (textInfo[tx].fontPoint != 0) ? textInfo[tx].fontPoint : fontPoint;
                            oldfStyle = (textInfo[tx].fontStyle != 0) ? textInfo[tx].fontStyle : fontStyle;
                            oldfULine = (textInfo[tx].fontULine != 0) ? textInfo[tx].fontULine : fontULine;
                            dfSize = oldfPoint;
                            if ((oldfStyle & (8 | 16)) != 0)
                            {
                                dfSize *= 2 / 3.0;
                            }

                            newStyle = System.Drawing.FontStyle.Regular;
                            if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
                            if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
                            if ((oldfStyle & 4) != 0 && olsfStyle == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
                            oldFont.Dispose();
                            size = (int)(dpiX * zoom / 100 * dfSize / 72);
                            oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);

                            characterRanges[0] = new CharacterRange(0, textInfo[tx].text.Length);
                            sf.SetMeasurableCharacterRanges(characterRanges);
                            regions = graphics.Graphics.MeasureCharacterRanges(textInfo[tx].text, oldFont, rect, sf);
                            mbounds = regions[0].GetBounds(graphics.Graphics);
                            foreach (Region r in regions)
                                r.Dispose();
                            regions = null;
                            nWidth[ty] += (int)mbounds.Width;
                            nLWidth[ty] = (int)mbounds.X;
                            break;
                        }

                    default:
                        {
                            if ((c >= 256) || (c == '\\'))
                            {//全角文字
                                if (!SJIS_Mode) isInsert = true;
                                SJIS_Mode = true;
                            }
                            else //半角文字
                            {
                                if (SJIS_Mode) isInsert = true;
                                SJIS_Mode = false;
                            }

                            if (isInsert)
                            {
                                isInsert = false;
                                dfSize = oldfPoint;
                                if ((oldfStyle & (8 | 16)) != 0)
                                {
                                    dfSize *= 2 / 3.0;
                                }
                                newStyle = System.Drawing.FontStyle.Regular;
                                if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
                                if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
                                if ((oldfStyle & 4) != 0 && olsfStyle == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
                                oldFont.Dispose();
                                size = (int)(dpiX * zoom / 100 * dfSize / 72);
                                oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);

                                characterRanges[0] = new CharacterRange(0, 10);
                                sf.SetMeasurableCharacterRanges(characterRanges);
                                regions = graphics.Graphics.MeasureCharacterRanges("0123456789", oldFont, rect, sf);
                                mbounds = regions[0].GetBounds(graphics.Graphics);
                                foreach (Region r in regions)
                                    r.Dispose();
                                regions = null;
                                mx = (int)mbounds.Width / 10;
                                my = (int)mbounds.Height;
                            }

                            zen = (c >= 256) ? true : false;

                            wordlen = 1;
                            if (c >= '0' && c <= '9')
                            {
                                m.Width = mx;
                                m.Height = my;
                            }
                            else
                            {
                                string testchar = "" + c;
                                if (Char.IsSurrogate(c))
                                {
                                    testchar = strDraw.Substring(i, 2);
                                    wordlen = 2;
                                }
                                characterRanges[0] = new CharacterRange(0, testchar.Length);
                                sf.SetMeasurableCharacterRanges(characterRanges);
                                regions = graphics.Graphics.MeasureCharacterRanges(testchar, oldFont, rect, sf);
                                mbounds = regions[0].GetBounds(graphics.Graphics);
                                foreach (Region r in regions)
                                    r.Dispose();
                                regions = null;
                                m.Width = ((int)mbounds.Width != 0) ? (int)mbounds.Width : mx;
                                m.Height = ((int)mbounds.Height != 0) ? (int)mbounds.Height : my;
                            }

                            totalWidth += m.Width;
                            m.Height = m.Height * dpiY / dpiX;
                            addWray = false;
                            bool wrapCheck = true;
                            switch (alcH)
                            {
                                case 5:
                                case 7:
                                    {
                                        break;
                                    }

                                default:
                                    {
                                        if ((alcV != 3) && (alcV != 4) && (alcK == 0))
                                            wrapCheck = false;
                                        break;
                                    }
                            }

                            if (wrapCheck && ((ret + m.Width > untilN) || ((c == '\n') && (lineCount == 0))))
                            {
                                int fromi = (lineCount == 0) ? 0 : nTop[lineCount];
                                string lineStr = strDraw.Substring(fromi, i + 1 - fromi);
                                if (Char.IsSurrogate(strDraw[i]))
                                {
                                    lineStr = strDraw.Substring(fromi, i + 2 - fromi);
                                }
                                string tt = lineStr;
                                tt = tt.TrimEnd('\n');
                                if (tt.Length > 0)
                                {
                                    characterRanges[0] = new CharacterRange(0, tt.Length);
                                    sf.SetMeasurableCharacterRanges(characterRanges);
                                    regions = graphics.Graphics.MeasureCharacterRanges(tt, oldFont, rect, sf);
                                    mbounds = regions[0].GetBounds(graphics.Graphics);
                                    foreach (Region r in regions)
                                        r.Dispose();
                                    regions = null;
                                    if (mbounds.Width >= untilN || c == '\n')
                                    {
                                        if (zen == true || c == ' ')
                                        {
                                            l = i;
                                            nWordWidth[lineCount] += wordWidth;
                                            wordWidth = 0;
                                        }
                                        if (mbounds.Width >= untilN && c != '\n')
                                        {
                                            tt = strDraw.Substring(fromi, l - fromi);
                                            if (tt.Length > 0)
                                            {
                                                if (Char.IsSurrogate(strDraw[l - 1]))
                                                {
                                                    tt = strDraw.Substring(fromi, l - fromi + 1);
                                                }
                                                characterRanges[0] = new CharacterRange(0, tt.Length);
                                                sf.SetMeasurableCharacterRanges(characterRanges);
                                                regions = graphics.Graphics.MeasureCharacterRanges(tt, oldFont, rect, sf);
                                                mbounds = regions[0].GetBounds(graphics.Graphics);
                                                foreach (Region r in regions)
                                                    r.Dispose();
                                                regions = null;
                                            }
                                        }
                                        nWidth[lineCount] = (int)mbounds.Width;
                                        nLWidth[lineCount] = (int)mbounds.X;
                                        addWray = true;
                                    }
                                }
                            }
                            if (c == '\n')
                            {
                                addWray = true;
                            }
                            //----------------------------
                            if (isLineTop == false && addWray == true && c != ' ' && c != 0x3000)
                            {
                                if (c == '\n')
                                {
                                    nULine[lineCount] = 1;
                                    i++;
                                    i1 = l = i;
                                    nWordWidth[lineCount] += wordWidth;
                                    wordWidth = 0;
                                }
                                else if (strDraw[l] == 0x0C && tx > 0)
                                {
                                    tx--;
                                }
                                if (zen)
                                {
                                    if (zenFind)
                                    {
                                        i1 = l = i;
                                        nWordWidth[lineCount] += wordWidth;
                                        wordWidth = 0;
                                    }
                                }
                                nCount[lineCount] = l - nTop[lineCount];
                                for (int k = nCount[lineCount]; k < sizeCount; k++)
                                {
                                    psize[lineCount][k] = new Size();
                                }
                                i = l;
                                lineCount++;
                                //  改行が入った時の横幅を計算
                                if (strDraw.Length - l > 0)
                                {
                                    string now;
                                    now = strDraw.Substring(l, strDraw.Length - l);
                                    int wrap;
                                    wrap = now.IndexOf('\n');
                                    if (wrap > 0)
                                    {
                                        now = now.Substring(0, wrap);
                                    }
                                    characterRanges[0] = new CharacterRange(0, now.Length);
                                    sf.SetMeasurableCharacterRanges(characterRanges);
                                    regions = graphics.Graphics.MeasureCharacterRanges(now, oldFont, rect, sf);
                                    mbounds = regions[0].GetBounds(graphics.Graphics);
                                    foreach (Region r in regions)
                                        r.Dispose();
                                    regions = null;
                                    nWidth[lineCount] = (int)mbounds.Width;
                                    nLWidth[lineCount] = (int)mbounds.X;
                                }
                                nTop[lineCount] = i;
                                nCount[lineCount] = 0;
                                nULine[lineCount] = 0;
                                nHeight[lineCount] = 0;
                                ret = 0;
                                i--;
                                isLineTop = true;
                                zenFind = false;
                                sizeCount = 0;
                                wordWidth = 0;
                            }
                            else
                            {
                                switch (c)
                                {
                                    case ' ':
                                    case '\x3000':
                                        break;
                                    default:
                                        i1 = i + wordlen;
                                        break;
                                }
                                wordWidth += m.Width;
                                if (zen == false)
                                {
                                    if (c == ' ')
                                    {
                                        if (slashN != 0)
                                            zenFind = true;
                                        l = i + wordlen;
                                        nWordWidth[lineCount] += wordWidth;
                                        wordWidth = 0;
                                    }
                                    else
                                        slashN++;

                                    if (zenFind == false)
                                    {
                                        l = i + wordlen;
                                        nWordWidth[lineCount] += wordWidth;
                                        wordWidth = 0;
                                    }
                                }
                                else
                                {//全角
                                    zenFind = true;
                                    l = i + wordlen;
                                    nWordWidth[lineCount] += wordWidth;
                                    wordWidth = 0;
                                }

                                int height = m.Height;
                                if ((oldfStyle & (8 | 16)) != 0)
                                    height = height * 3 / 2;
                                if (nHeight[lineCount] < height)
                                {
                                    nHeight[lineCount] = height;
                                    int wki = (org.Height - org.Y) * clipWO / 100;
                                    if (alcO97 > 0 && alcO97 <= 90)
                                        untilN = (int)((wki - m.Height * Math.Cos(alcO97 * 2 * dblPai / 360)) /
                                                            Math.Sin(alcO97 * 2 * dblPai / 360));
                                    else if (alcO97 != 0)
                                        untilN = (int)((wki - m.Height * Math.Cos((alcO97 - 90) *
                                                            2 * dblPai / 360)) /
                                                            Math.Sin((alcO97 - 90) * 2 * dblPai / 360));
                                }
                                psize[lineCount][sizeCount] = m;
                                sizeCount++;
                                if (c == '\n') i--;
                                ret += m.Width;
                                i += wordlen - 1;
                                isLineTop = false;
                                if ((i + 1 >= strDraw.Length) && wordWidth > 0)
                                {//  最後の改行時
                                    nWordWidth[lineCount] += wordWidth;
                                    wordWidth = 0;
                                }
                            }
                            break;
                        }
                }
            }

            //--------------
            if (alcK != 0)
                nCount[lineCount] = Math.Min(strDraw.Length, (i1 - nTop[lineCount]));
            else
                nCount[lineCount] = Math.Min(strDraw.Length, (i - nTop[lineCount]));

            if (nHeight[lineCount] == 0 && lineCount > 0)
            {
                nHeight[lineCount] = nHeight[lineCount - 1];
            }
            lineCount++;
            if (lineCount > 1 && alcV == 2)
            {
                if (nHeight[0] * 4 / 3 >= rc.Height - rc.Y)
                {
                    alcV = 0;
                }
            }

            // 各行の幅と高さを求める
            SJIS_Mode = true;
            isInsert = true;
            oldfName = fontName;
            oldfPoint = fontPoint;
            oldfStyle = fontStyle;
            oldfULine = fontULine;
            tx = 0;
            if (!string.IsNullOrEmpty(textInfo[tx].fontName))
            {
                oldfName = textInfo[tx].fontName;
            }
            oldfPoint = (textInfo[tx].fontPoint != 0) ? textInfo[tx].fontPoint : fontPoint;
            oldfStyle = (textInfo[tx].fontStyle != 0) ? textInfo[tx].fontStyle : fontStyle;
            oldfULine = (textInfo[tx].fontULine != 0) ? textInfo[tx].fontULine : fontULine;

            int j;
            int t;
            for (j = 0; j < lineCount; j++)
            {
                bool bSuper = false;
                bool bSub = false;
                string tstr = strDraw.Substring(nTop[j], nCount[j]);
                if (tstr.Length == 0) continue;

                nCharWidth[j] = 0;
                nHeight[j] = 0;
                nGap[j] = 0;
                prevKind = 0;
                isInsert = true;
                drawCount = 0;
                for (t = 0; t < nCount[j]; t++)
                {
                    c = tstr[t];
                    switch ((int)c)
                    {
                        case 0x01:
                        case 0x02:
                        case 0x03:
                        case 0x0C:
                        case 0x0D:
                            continue;
                        case 0x0B:
                            t++;
                            continue;
                    }
                    if ((oldfStyle & 8) != 0) bSuper = true;
                    if ((oldfStyle & 16) != 0) bSub = true;

                    int charWidth = psize[j][drawCount].Width;
                    if (!(untilN < nCharWidth[j] + charWidth && alcK != 0 && (c == ' ' || c == '\x3000')))
                        nCharWidth[j] += charWidth;

                    int charHeight = psize[j][drawCount].Height;
                    if ((oldfStyle & (8 | 16)) != 0)
                        charHeight = charHeight * 3 / 2;
                    if (nHeight[j] < charHeight)
                        nHeight[j] = charHeight;

                    wordlen = (c >= 256) ? 2 : 1;
                    if (c != '\n')
                    {
                        if ((prevKind == 1 && wordlen == 2) || (prevKind == 2 && wordlen == 2) || (prevKind == 2 && wordlen == 1))
                            nGap[j] += 1;
                        if (prevKind == 1 && wordlen == 1 && (c & 128) != 0)
                            nGap[j] += 1;
                        prevKind = wordlen;
                    }
                    drawCount++;
                }
                int scriptHeight = nHeight[j] * 2 / 10;
                nScript[j] = 0;
                if (bSuper)
                {
                    nScript[j] |= 8;
                    nHeight[j] += scriptHeight;
                }
                if (bSub)
                {
                    nScript[j] |= 16;
                    nHeight[j] += scriptHeight;
                }
            }

            int lineX = 0;
            int totalHeight = 0;
            for (j = 0; j < lineCount; j++)
                totalHeight += nHeight[j];
            if (lineCount > 1)
                totalHeight += Tools.Round9((double)(6 * dpiY * zoom / 100), 300) * (lineCount - 1);

            // 縮小して全体を表示
            int psizeKey = 1000;
            if (alcK == 0 && fSFit != 0)
            {
                int maxLine = 0;
                for (j = 0; j < lineCount; j++)
                {
                    int lineLen = 0;
                    if (count > 1)
                        lineLen = nCharWidth[j];
                    else
                        lineLen = Math.Min(nCharWidth[j], nWidth[j]);
                    if (maxLine < lineLen)
                        maxLine = lineLen;
                }
                if (untilN < maxLine)
                {
                    isInsert = true;
                    psizeKey = untilN * 1000 / maxLine;
                }
            }
            if (lineCount > 1 && alcV == 1 && totalHeight > rc.Height - rc.Y)
            {
                alcV = 0;
            }

            int curY = 0;
            if (alcO97 == 0)
            {
                switch (alcV)
                {
                    case 1:
                        rc.Y = (rc.Height - rc.Y - totalHeight * psizeKey / 1000) / 2 + rc.Y;
                        break;
                    case 2:
                        rc.Y = rc.Height - totalHeight * psizeKey / 1000;
                        break;
                    case 4:
                        if (lineCount == 1)
                            rc.Y = (rc.Height - rc.Y - totalHeight * psizeKey / 1000) / 2 + rc.Y;
                        break;
                }
                curY = rc.Y;
            }

            // 描画
            bool isEscape = false;
            SJIS_Mode = true;
            oldfName = fontName;
            oldfPoint = fontPoint;
            oldfStyle = fontStyle;
            oldfULine = fontULine;
            tx = 0;
            if (!string.IsNullOrEmpty(textInfo[tx].fontName))
            {
                oldfName = textInfo[tx].fontName;
            }
            oldfPoint = (textInfo[tx].fontPoint != 0) ? textInfo[tx].fontPoint : fontPoint;
            oldfStyle = (textInfo[tx].fontStyle != 0) ? textInfo[tx].fontStyle : fontStyle;
            oldfULine = (textInfo[tx].fontULine != 0) ? textInfo[tx].fontULine : fontULine;
            if (textInfo[tx].textColor != Color.Empty)
            {
                color = textInfo[tx].textColor;
            }
            else
            {
                color = document.GetPalette((short)textInfo[tx].fontColor);
            }

            for (j = 0; j < lineCount; j++)
            {
                string tstr = strDraw.Substring(nTop[j], nCount[j]);
                isInsert = true;
                if (j > 0)
                {
                    curY += nHeight[j - 1] * psizeKey / 1000 + Tools.Round9((double)(5 * dpiY * zoom / 100), 300);
                }
                if (tstr.Length == 0) continue;

                int margin = nLWidth[0] * psizeKey / 1000 * 2;
                int lineWidth = 0;
                if (fGridFix)
                    lineWidth = nWidth[j] * psizeKey / 1000;
                else if (count > 1)
                    lineWidth = nCharWidth[j] * psizeKey / 1000;
                else
                    lineWidth = Math.Min(nCharWidth[j], nWidth[j]) * psizeKey / 1000;

                int sumWidth = 0;
                if (psizeKey != 1000)
                {
                    for (int k = 0; k < nCount[j]; k++)
                        sumWidth += psize[j][k].Width * psizeKey / 1000;
                }
                else
                {
                    sumWidth = nCharWidth[j];
                }

                int curX;
                if (alcO97 == 0)
                {
                    if (j != 0)
                    {
                        if (alcV == 3 || alcV == 4)
                        {
                            if (rc.Height - rc.Y >= totalHeight)
                                curY += (rc.Height - rc.Y - totalHeight * psizeKey / 1000) / (lineCount - 1);
                        }
                    }
                    curX = rc.X + maxWidth;
                    switch (alcH)
                    {
                        case 0:
                        case 1:
                            curX -= margin / 2;
                            break;
                        case 2:
                        case 6:
                            curX += (rc.Width - rc.X - lineWidth - margin / 2) / 2;
                            if ((alcK != 0 || fSFit != 0) && curX + margin / 2 < rc.X)
                                curX = rc.X - margin / 2;
                            break;
                        case 3:
                            curX = rc.Width - lineWidth - margin / 2 - maxWidth;
                            if ((alcK != 0 || fSFit != 0) && curX + margin / 2 < rc.X)
                                curX = rc.X - margin / 2;
                            break;
                        case 7:
                            if (nGap[j] == 0)
                                curX += (rc.Width - rc.X - lineWidth - margin / 2) / 2 - maxWidth;
                            if ((alcK != 0 || fSFit != 0) && curX + margin / 2 < rc.X)
                                curX = rc.X - margin / 2;
                            break;
                    }
                }
                else
                {
                    curX = 0;
                    if (alcO97 > 0 && alcO97 <= 90)
                    {
                        switch (alcV)
                        {
                            case 0:
                                curX = untilN - lineWidth;
                                break;
                            case 1:
                            case 4:
                                curX = (untilN - lineWidth) / 2;
                                break;
                        }
                    }
                    else
                    {
                        switch (alcV)
                        {
                            case 1:
                            case 4:
                                curX = (untilN - lineWidth) / 2;
                                break;
                            case 2:
                                curX = untilN - lineWidth;
                                break;
                        }
                    }

                    if (alcO97 == 90)
                    {
                        if (alcH == 5 && lineCount <= 1) alcH = 1;
                        if (alcH == 7 && lineCount <= 1) alcH = 2;
                        switch (alcH)
                        {
                            case 0:
                            case 3:
                                lineX = rc.Width - rc.X - totalHeight + j * (totalHeight / lineCount);
                                break;
                            case 1:
                                lineX = j * (totalHeight / lineCount);
                                break;
                            case 2:
                                lineX = (rc.Width - rc.X) / 2 - totalHeight / 2 + j * (totalHeight / lineCount);
                                break;
                            case 5:
                            case 7:
                                if (lineCount > 1)
                                    lineX = (rc.Width - rc.X - totalHeight / lineCount) / (lineCount - 1) * j;
                                break;
                        }
                    }
                    else if (alcO97 == 180)
                    {
                        if (alcH == 5 && lineCount <= 1) alcH = 3;
                        if (alcH == 7 && lineCount <= 1) alcH = 2;
                        switch (alcH)
                        {
                            case 0:
                            case 1:
                                lineX = (lineCount - j) * (totalHeight / lineCount);
                                break;
                            case 2:
                                lineX = (rc.Width - rc.X) / 2 - totalHeight / 2 + (lineCount - j) * (totalHeight / lineCount);
                                break;
                            case 3:
                                lineX = rc.Width - rc.X - totalHeight + (lineCount - j) * (totalHeight / lineCount);
                                break;
                            case 5:
                            case 7:
                                if (lineCount > 1)
                                    lineX = rc.Width - rc.X - (rc.Width - rc.X - totalHeight / lineCount) / (lineCount - 1) * j;
                                break;
                        }
                    }
                }

                bool bolP = false;
                int baseOffset = 0;
                Point[] linePoints = new Point[2];
                linePoints[0] = new Point(int.MaxValue, int.MaxValue);
                linePoints[1] = new Point(int.MaxValue, int.MaxValue);
                int Thick = nHeight[j] * 110;
                bool isContinue = true;
                double remainder = 0;
                drawCount = 0;
                for (t = 0; t < nCount[j]; t++)
                {
                    c = tstr[t];
                    switch ((int)c)
                    {
                        case 0x01:
                            {
                                isEscape = true;
                                break;
                            }

                        case 0x03:
                            {
                                bolP = true;
                                break;
                            }

                        case 0x0B:
                            {
                                if (tstr.Length <= t + 1) break;
                                color = document.GetPalette((short)tstr[t + 1]);
                                t++;
                                break;
                            }

                        case 0x0C:
                            {
                                if (textInfo.Length <= tx + 1) break;
                                isInsert = true;
                                tx++;
                                if (!string.IsNullOrEmpty(textInfo[tx].fontName))
                                {
                                    oldfName = textInfo[tx].fontName;
                                }

                                oldfPoint = (textInfo[tx].fontPoint != 0) ? textInfo[tx].fontPoint : fontPoint;
                                oldfStyle = (textInfo[tx].fontStyle != 0) ? textInfo[tx].fontStyle : fontStyle;
                                oldfULine = (textInfo[tx].fontULine != 0) ? textInfo[tx].fontULine : fontULine;
                                if (textInfo[tx].textColor != Color.Empty)
                                {
                                    color = textInfo[tx].textColor;
                                }
                                else
                                {
                                    color = document.GetPalette((short)textInfo[tx].fontColor);
                                }
                                break;
                            }

                        case 0x02:
                        case 0x0A:
                            {
                                break;
                            }

                        default:
                            {
                                if (c >= 256 || (c == '\\' && isEscape != false))
                                {
                                    if (!SJIS_Mode) isInsert = true;
                                    SJIS_Mode = true;
                                }
                                else
                                {
                                    if (SJIS_Mode) isInsert = true;
                                    SJIS_Mode = false;
                                }

                                if (isInsert)
                                {
                                    linePoints[0] = new Point(int.MaxValue, int.MaxValue);
                                    linePoints[1] = new Point(int.MaxValue, int.MaxValue);
                                    isInsert = false;
                                    dfSize = oldfPoint;
                                    if ((oldfStyle & (8 | 16)) != 0)
                                    {
                                        dfSize *= 2 / 3.0;
                                    }

                                    newStyle = System.Drawing.FontStyle.Regular;
                                    if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
                                    if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
                                    if ((oldfStyle & 4) != 0 && olsfStyle == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
                                    oldFont.Dispose();
                                    size = (int)(dpiX * zoom / 100 * dfSize / 72 * psizeKey / 1000);
                                    oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);
                                }

                                if (fGridFix && oldfULine == 0)
                                {
                                    m = new Size();
                                    foreach (Size s in psize[j])
                                    {
                                        m.Width += s.Width * psizeKey / 1000;
                                        m.Height = Math.Max(s.Height * psizeKey / 1000, m.Height);
                                    }
                                }
                                else
                                {
                                    m.Width = psize[j][drawCount].Width * psizeKey / 1000;
                                    m.Height = psize[j][drawCount].Height * psizeKey / 1000;
                                }
                                if (m.Width <= 0) m.Width = 1;
                                if (m.Height <= 0) m.Height = 1;

                                drawCount++;

                                if ((oldfStyle & 8) != 0)
                                    baseOffset = 0;
                                else
                                {
                                    baseOffset = nHeight[j] * psizeKey / 1000 - m.Height;
                                    if (((oldfStyle & 16) == 0)
                                        && ((nScript[j] & 16) != 0))
                                        baseOffset -= nHeight[j] * 2 / 10;
                                }
                                int vposX;
                                int vposY;
                                if (bolP == false)
                                {
                                    if (alcO97 > 0 && alcO97 <= 90)
                                    {
                                        if (alcO97 == 90)
                                            vposX = rc.X + lineX;
                                        else
                                        {
                                            vposX = rc.X + (int)(curY / Math.Sin(alcO97 * 2 * dblPai / 360));
                                            vposX += (int)(Math.Cos(alcO97 * 2 * dblPai / 360) * curX);
                                        }
                                        vposY = rc.Height - (int)(nHeight[j] * Math.Cos(alcO97 * 2 * dblPai / 360));
                                        vposY -= (int)(Math.Sin(alcO97 * 2 * dblPai / 360) * curX);
                                        if (oldfULine != 0 || olsfStyle != 0)
                                        {
                                            if (linePoints[0].X == int.MaxValue)
                                                linePoints[0] = new Point(vposX + (int)(Math.Cos((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]),
                                                    vposY + (int)(Math.Sin((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]));
                                            linePoints[1] = new Point(vposX + (int)(Math.Cos(-alcO97 * 2 * dblPai / 360) * m.Width),
                                                vposY + (int)(Math.Sin(-alcO97 * 2 * dblPai / 360) * m.Width));
                                            linePoints[1] = new Point(linePoints[1].X + (int)(Math.Cos((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]),
                                                linePoints[1].Y + (int)(Math.Sin((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]));
                                        }
                                    }
                                    else if (alcO97 != 0)
                                    {
                                        if (alcO97 == 180)
                                            vposX = rc.X + lineX;
                                        else
                                        {
                                            vposX = rc.Width - (int)(untilN * Math.Sin((180 - alcO97) * 2 * dblPai / 360)) -
                                                        (int)(curY * psizeKey / 1000 /
                                                        Math.Cos((180 - alcO97) * 2 * dblPai / 360));
                                            vposX += (int)(Math.Sin((180 - alcO97) * 2 * dblPai / 360) * curX);
                                        }
                                        vposY = rc.Height - (int)(untilN * Math.Cos((180 - alcO97) * 2 * dblPai / 360)) -
                                                  (int)(nHeight[j] * psizeKey / 1000 *
                                                           Math.Sin((180 - alcO97) * 2 * dblPai / 360));
                                        vposY += (int)(Math.Cos((180 - alcO97) * 2 * dblPai / 360) * curX);
                                        if (oldfULine != 0 || olsfStyle != 0)
                                        {
                                            if (linePoints[0].X == int.MaxValue)
                                                linePoints[0] = new Point(vposX + (int)(Math.Cos(alcO97 * 2 * dblPai / 360) * nHeight[j]),
                                                    vposY + (int)(Math.Sin(alcO97 * 2 * dblPai / 360) * nHeight[j]));
                                            linePoints[1] = new Point(vposX + (int)(Math.Cos((alcO97 - 90) * 2 * dblPai / 360) * m.Width),
                                                vposY + (int)(Math.Sin((alcO97 - 90) * 2 * dblPai / 360) * m.Width));
                                            linePoints[1] = new Point(linePoints[1].X + (int)(Math.Cos(alcO97 * 2 * dblPai / 360) * nHeight[j]),
                                                linePoints[1].Y + (int)(Math.Sin(alcO97 * 2 * dblPai / 360) * nHeight[j]));
                                        }
                                    }
                                    else if (angle != 0)
                                    {
                                        Point[] aXY = new Point[2];
                                        aXY[0].X = (rc.Width - rc.X) / 2;
                                        aXY[0].Y = (rc.Height - rc.Y) / 2;
                                        aXY[1].X = curX - rc.X;
                                        aXY[1].Y = curY + baseOffset - rc.Y;

                                        double nRad = GetRadian(aXY, 0);
                                        aXY[1] = new Point(Math.Abs(aXY[0].X - aXY[1].X), Math.Abs(aXY[0].Y - aXY[1].Y));
                                        double dblLen = Math.Sqrt((double)aXY[1].X * (double)aXY[1].X +
                                                            (double)aXY[1].Y * (double)aXY[1].Y);

                                        vposX = (int)(Math.Cos(nRad + angle * 2 * dblPai / 360) * dblLen) + rc.X + aXY[0].X;
                                        vposY = (int)(Math.Sin(nRad + angle * 2 * dblPai / 360) * dblLen) + rc.Y + aXY[0].Y;
                                        if ((oldfULine != 0) || (olsfStyle != 0))
                                        {
                                            aXY[1] = new Point(curX - rc.X, curY - rc.Y);
                                            nRad = GetRadian(aXY, 0);
                                            aXY[1] = new Point(Math.Abs(aXY[0].X - aXY[1].X),
                                                                Math.Abs(aXY[0].Y - aXY[1].Y));

                                            dblLen = Math.Sqrt((double)aXY[1].X * (double)aXY[1].X +
                                                            (double)aXY[1].Y * (double)aXY[1].Y);
                                            int x2 = (int)(Math.Cos(nRad + angle * 2 * dblPai / 360) * dblLen) + rc.X + aXY[0].X;
                                            int y2 = (int)(Math.Sin(nRad + angle * 2 * dblPai / 360) * dblLen) + rc.Y + aXY[0].Y;

                                            if (linePoints[0].X == int.MaxValue)
                                                linePoints[0] = new Point(x2 + (int)(Math.Cos((angle + 90) * 2 * dblPai / 360) * nHeight[j]),
                                                    y2 + (int)(Math.Sin((angle + 90) * 2 * dblPai / 360) * nHeight[j]));
                                            linePoints[1] = new Point(x2 + (int)(Math.Cos(angle * 2 * dblPai / 360) * m.Width),
                                                y2 + (int)(Math.Sin(angle * 2 * dblPai / 360) * m.Width));
                                            linePoints[1] = new Point(linePoints[1].X + (int)(Math.Cos((angle + 90) * 2 * dblPai / 360) * nHeight[j]),
                                                linePoints[1].Y + (int)(Math.Sin((angle + 90) * 2 * dblPai / 360) * nHeight[j]));
                                        }
                                    }
                                    else
                                    {
                                        vposX = curX;
                                        vposY = curY + baseOffset;
                                        if ((oldfULine != 0) || (olsfStyle != 0))
                                        {
                                            int shiftX = nLWidth[tx] * 2 / 3;
                                            if (linePoints[0].X == int.MaxValue)
                                            {
                                                linePoints[0] = new Point(curX + shiftX, curY + nHeight[j] * psizeKey / 1000);
                                            }
                                            linePoints[1] = new Point(curX + m.Width + shiftX, linePoints[0].Y);
                                        }
                                    }
                                    Region oldRegion = graphics.Graphics.Clip;
                                    Region newRegion = new Region(new Rectangle(clip.X, clip.Y,
                                                            clip.Width - clip.X + 1, clip.Height - clip.Y + 1));
                                    newRegion.Intersect(oldRegion);
                                    graphics.SetClip(newRegion, CombineMode.Replace);
                                    newRegion.Dispose();

                                    int dx = 0;
                                    int dy = 0;
                                    double angle1 = 0;
                                    Point point1 = new Point(vposX, vposY);
                                    if (alcO97 > 0 && alcO97 <= 90)
                                        angle1 = -alcO97;
                                    else if (alcO97 != 0)
                                        angle1 = alcO97 - 90;
                                    else if (angle != 0)
                                        angle1 = angle;

                                    Matrix oldMatrix = graphics.Transform;
                                    if (angle1 != 0)
                                    {
                                        Matrix matrix = new Matrix();
                                        matrix.RotateAt((float)angle1, point1, MatrixOrder.Prepend);
                                        graphics.Transform = matrix;
                                        matrix.Dispose();
                                        dx = (int)(offset.X * Math.Cos(-angle1 * dblPai / 180) -
                                                        offset.Y * Math.Sin(-angle1 * dblPai / 180));
                                        dy = (int)(offset.X * Math.Sin(-angle1 * dblPai / 180) +
                                                        offset.Y * Math.Cos(-angle1 * dblPai / 180));
                                    }
                                    if (graphics.GraphicsMode == GraphicsMode.Pdf)
                                    {
                                        size = (int)(oldFont.Size * 72f / dpiY);
                                        GetFontObject(oldFont.Name, (float)((size > 0) ? size : 1), oldFont.Style).Dispose();
                                    }
                                    SolidBrush brush = new SolidBrush(color);
                                    if (fGridFix && oldfULine == 0)
                                    {//　固定ピクセル数で高速描画
                                        string strWords = tstr.Substring(t);
                                        if (alcH == 3)
                                        {
                                            if (graphics.GraphicsMode == GraphicsMode.Pdf
                                            || strWords.Length != strWords.Trim().Length)
                                            {
                                                graphics.DrawString(strWords, oldFont, brush,
                                                    (vposX + dx), (vposY + dy));
                                            }
                                            else
                                            {
                                                //位置揃えを補正
                                                StringFormat strFormat = new StringFormat();
                                                strFormat.Alignment = StringAlignment.Far;
                                                vposX = rc.Width + nLWidth[tx] - maxWidth;
                                                if (alcK != 0
                                                || fSFit != 0)
                                                {
                                                    if (vposX < rc.X) vposX = rc.X;
                                                }
                                                graphics.DrawString(strWords, oldFont, brush,
                                                        (vposX + dx), (vposY + dy), strFormat);
                                                strFormat.Dispose();
                                            }
                                        }
                                        else
                                        {
                                            graphics.DrawString(strWords, oldFont, brush,
                                                (vposX + dx), (vposY + dy));
                                        }
                                        isContinue = false;                       // 高速描画のここは強制終了
                                    }
                                    else
                                    {
                                        string textStr = tstr.Substring(t, 1);
                                        if (Char.IsSurrogate(c))
                                        {
                                            textStr = tstr.Substring(t++, 2);
                                        }
                                        if (!isMetaDraw)
                                        {
                                            graphics.DrawString(textStr, oldFont, brush, (vposX + dx), (vposY + dy));
                                        }
                                        else
                                        {
                                            int posX = vposX + dx;
                                            bool doubly = false;
                                            if (c >= 256)
                                            {
                                                doubly = true;
                                            }
                                            if ((t < tstr.Length - 1) && tstr[t + 1] >= 256)
                                            {
                                                doubly = true;
                                            }
                                            posX += m.Width;
                                            if (alcH == 5)
                                            {
                                                if ((doubly) && (j != lineCount - 1) && (nULine[j] == 0))
                                                {
                                                    posX += ((rc.Width - rc.X - lineWidth) / ((nGap[j] <= 0) ? 1 : nGap[j]));
                                                }
                                            }
                                            if (alcH == 7)
                                            {
                                                if (doubly)
                                                {
                                                    posX += ((rc.Width - rc.X - lineWidth - margin - 2 * maxWidth) / ((nGap[j] <= 0) ? 1 : nGap[j]));
                                                }
                                            }

                                            if (posX > clip.X && vposX + dx < clip.Width && vposY + dy + m.Height > clip.Y && vposY + dy < clip.Height)
                                            {
                                                graphics.DrawString(textStr, oldFont, brush, (vposX + dx), (vposY + dy));
                                            }
                                        }
                                    }

                                    brush.Dispose();
                                    if ((angle1 != 0))
                                        graphics.Transform = oldMatrix;
                                    oldMatrix.Dispose();
                                    if ((olsfStyle) != 0)
                                    {
                                        double dblX = System.Math.Atan((double)((linePoints[1].Y - linePoints[0].Y)) /
                                                                        (double)((linePoints[1].X - linePoints[0].X))) + 3.1415926535897932384626433832795 / 2;
                                        Point[] oP;
                                        oP = new Point[2];
                                        oP[0].X = linePoints[0].X - (int)(Math.Cos(dblX) * nHeight[j] * psizeKey / 1000.0 / 2);
                                        oP[0].Y = linePoints[0].Y - (int)(Math.Sin(dblX) * nHeight[j] * psizeKey / 1000.0 / 2);
                                        oP[1].X = linePoints[1].X - (int)(Math.Cos(dblX) * nHeight[j] * psizeKey / 1000.0 / 2);
                                        oP[1].Y = linePoints[1].Y - (int)(Math.Sin(dblX) * nHeight[j] * psizeKey / 1000.0 / 2);
                                        Thick = (int)(oldfPoint * 12700 / 10);
                                        PolylineEx(oP, 2, Thick, 1u, color, Color.White, null);
                                    }
                                    if ((oldfULine) != 0)
                                    {
                                        Thick = (int)(oldfPoint * 12700 / 10);
                                        if (oldfULine == 2)
                                        {
                                            PolylineEx(linePoints, 2, Thick * 2, 33u, color, Color.White, null);
                                        }
                                        else
                                        {
                                            PolylineEx(linePoints, 2, Thick, 1u, color, Color.White, null);
                                        }
                                        linePoints[0] = linePoints[1];
                                    }
                                    graphics.ResetClip(oldRegion, CombineMode.Replace);
                                    oldRegion.Dispose();
                                    if (!isContinue) break;
                                }

                                bool wide = false;
                                int extra = sumWidth - lineWidth;
                                int gaps = (nCount[j] != 0) ? nCount[j] - 1 : strDraw.Length - 1;
                                if (tstr.IndexOf('\n') != -1)
                                    gaps--;
                                int shift = 0;
                                if (gaps != 0)
                                {
                                    remainder += (double)extra / (double)gaps - extra / gaps;
                                    shift = (int)remainder;
                                    remainder -= shift;
                                    shift += extra / gaps;
                                }
                                if (count > 1)
                                    shift = 0;
                                if (m.Width - shift > 0)
                                    curX += m.Width - shift;
                                else
                                    curX++;
                                if (fSFit != 0)
                                {
                                    if (angle == -90 || angle == 90)
                                    {
                                        if (curX >= rc.Height)
                                            isContinue = false;
                                    }
                                    else if (curX >= rc.Width)
                                    {
                                        isContinue = false;
                                    }
                                    if (!isContinue) break;
                                }
                                if (c >= 256)
                                    wide = true;
                                if ((t < tstr.Length - 1) && tstr[t + 1] >= 256)
                                    wide = true;
                                if (alcH == 5)
                                {
                                    if (wide && (j != lineCount - 1) && (nULine[j] == 0))
                                    {
                                        curX += (rc.Width - rc.X - lineWidth) / ((nGap[j] <= 0) ? 1 : nGap[j]);
                                    }
                                }
                                if (alcH == 7)
                                {
                                    if (wide)
                                    {
                                        curX += (rc.Width - rc.X - lineWidth - margin - 2 * maxWidth) / ((nGap[j] <= 0) ? 1 : nGap[j]);
                                    }
                                }
                                bolP = false;
                                break;
                            }
                    }
                    if (!isContinue) break;
                }
            }

            oldFont.Dispose();
            sf.Dispose();
            sf = null;
            characterRanges = null;
        }
    }
}

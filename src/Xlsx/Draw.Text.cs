/*
 * Lays out and draws the text of one cell, made of one or more styled runs, through the shared
 * graphics wrapper. It handles wrapping, shrink-to-fit, spreading, rotation, clipping, underline
 * and strike lines. TextOut joins the runs into one string with 0x0C between them and then makes
 * three passes over it. A layout pass measures each character and splits the string into lines,
 * kept in the parallel n* arrays and charSizes. A second pass totals each line's width, height and
 * gap count, and a drawing pass places and draws each character, or a whole line at once. The
 * value 255 in alcO97 hands the work to TextOutR, and a 0x04 fill code makes the method call
 * itself to draw the filled left part first.
 */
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
        /// <summary>
        /// The rectangles here carry left, top, right and bottom in X, Y, Width and Height, as
        /// org.Width - org.X and the clip region built from clip.Width - clip.X + 1 show. textInfo
        /// can be changed in place: the 0x04 fill handling overwrites textInfo[0].text, and the
        /// caller's array sees that change. count limits the runs measured up front, while the 0x0C
        /// handlers test textInfo.Length instead.
        /// </summary>
        public void TextOut(TextInfo[] textInfo, int count, Rectangle org, Rectangle rc,
            int alcO97, int alcV, int alcK, int alcH,
            int fSFit, int sIdnt,
            Rectangle clip, int angle,
            bool isComp, bool isMetaDraw)
        {
            // Width and Height hold the right and bottom edges, so an equal X and Width, or Y and
            // Height, means a clip box of zero size. The call then ends before any font or format
            // is created.
            if (clip.X == clip.Width || clip.Y == clip.Height)
                return;                                     // NOP発生時
            // For a single run, a null or empty text also ends the call, which keeps the later
            // read of textInfo[0].text[0] within range.
            if ((count == 0) || ((count == 1) && ((textInfo[0].text == null) || ((textInfo[0].text.Length == 0)))))
                return;       // 描画文字列indexで文字列長０の時は文字表示ではない

            //  改行以外の制御コードで処理
            int i;
            // A 0x04 fill code as the first character of any run turns the special alcO97 value
            // 255 into 0, so text with a fill is laid out here rather than by TextOutR. Only the
            // first character of each run is tested. A 0x04 further inside a run leaves alcO97 as
            // it is.
            for (i = 0; i < count; i++)
            {
                if ((textInfo[i].text.Length > 0) && (textInfo[i].text[0] == 4))
                {
                    if (alcO97 == 255) alcO97 = 0;
                }
            }
            // The remaining 255 case goes whole to TextOutR with angle 0 and without isComp or
            // isMetaDraw. Nothing below runs for it.
            if (alcO97 == 255)
            {
                TextOutR(textInfo, count, org, rc, alcO97, alcV, alcK, alcH, fSFit, sIdnt, clip, 0);
                return;
            }

            //  高速描画の判定（横ピクセル数固定・シェイプ縮小印刷の明細は対象外）
            bool fGridFix = false;
            // fGridFix lets the drawing pass draw a line with one DrawString call instead of
            // character by character. Every one of these conditions must hold: alcO97, angle,
            // alcK, fSFit and sIdnt all zero, alcH at most 3, alcV at most 2, exactly one run,
            // isComp false and equal horizontal and vertical resolution. isMetaDraw clears it just
            // below, and a 0x03 code met in the layout pass clears it too.
            if ((alcO97 == 0) && (angle == 0) && (alcK == 0)
            && (alcH <= 3) && (alcV <= 2) && (fSFit == 0) && (sIdnt == 0)
            && (count == 1) && (isComp == false) && (dpiX == dpiY))
                fGridFix = true;
            if (isMetaDraw) fGridFix = false;

            // 表示のための準備
            string oldfName = (!string.IsNullOrEmpty(textInfo[0].fontName)) ? textInfo[0].fontName : fontName;
            // A zero or empty value in a run means the Draw-level default is used. A run therefore
            // cannot ask for point 0, style 0 or underline 0 when the default differs.
            double oldfPoint = (textInfo[0].fontPoint != 0) ? textInfo[0].fontPoint : fontPoint;
            int oldfStyle = (textInfo[0].fontStyle != 0) ? textInfo[0].fontStyle : fontStyle;
            int oldfULine = (textInfo[0].fontULine != 0) ? textInfo[0].fontULine : fontULine;

            // strikeLine keeps bit 4 of the first run's style. When it is set, the strike is drawn
            // later as a separate polyline and the font is built without Strikeout. In Pdf mode
            // strikeLine is cleared, so the strike goes back into the font's Strikeout flag
            // instead.
            int strikeLine = (textInfo[0].fontStyle != 0) ? textInfo[0].fontStyle & 4 : fontStyle & 4;
            if (graphics.GraphicsMode == GraphicsMode.Pdf)
            {
                strikeLine = 0;
            }

            double dfSize;
            // SJIS_Mode starts from the first character. A code at or above 256, or a backslash,
            // selects the byte 128 for GetFontObject, and anything else selects 0. The flag flips
            // later whenever the text changes between the two kinds, and each flip forces the font
            // to be rebuilt.
            char c = textInfo[0].text[0];
            bool SJIS_Mode = (c >= 256) || (c == '\\');
            bool isInsert = false;

            // alcO97 from 1 to 90 maps to a negative angle and from 91 to 180 to a positive one.
            // For example, 45 gives angle -45 and 135 gives 45. The value 0 leaves the caller's
            // angle untouched.
            if ((alcO97 > 0) && (alcO97 <= 90)) angle = -alcO97;
            if ((alcO97 > 90) && (alcO97 <= 180)) angle = alcO97 - 90;

            System.Drawing.FontStyle newStyle = System.Drawing.FontStyle.Regular;
            if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
            if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
            if ((oldfStyle & 4) != 0 && strikeLine == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
            // The font size is in pixels: resolution times the page zoom percent times points over
            // 72. With dpiX 96, pageZoom 100 and 11 points this is 96 * 11 / 72 = 14.67, truncated
            // to 14, and a result of 0 is raised to 1. This pageZoom font serves only the digit
            // measurement below and is replaced by a zoom font before layout.
            int size = (int)(dpiX * pageZoom / 100 * oldfPoint / 72);
            Font oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);

            // The ten digits are measured together and the width divided by 10 to get one digit's
            // width, which every '0' to '9' then uses. The 65536 box keeps the measurement from
            // wrapping, and MeasureTrailingSpaces keeps spaces from measuring as zero width. Each
            // returned Region is disposed at once.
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
            Size charSize = new Size((int)mbounds.Width / 10, (int)mbounds.X);
            int digitWidth = charSize.Width;
            int digitHeight = charSize.Height;
            int lineCount = 0;
            // Each character can end a line and each run adds one 0x0C separator, so count + total
            // characters + 1 is an upper bound on lines and sets the size of every per-line array.
            // For example, two runs of 3 and 4 characters give 2 + 7 + 1 = 10 slots.
            int lineMax = count + 1;        // 行数の上限（全文字数 + 1）
            for (i = 0; i < count; i++)
                lineMax += textInfo[i].text.Length;
            int[] nTop = new int[lineMax];     // 各行の文字列の先頭indexを記録
            int[] nCount = new int[lineMax];   // 各行の文字列の文字数を記録
            // nGap counts kind changes on a line for alcH 5 and 7 spreading. nCharWidth sums the
            // stored character widths, and nWidth and nLWidth hold a measured string width and its
            // left offset (the bounds X). nHeight is the tallest character, nULine is 1 for a line
            // ended by a newline, nScript keeps bits 8 and 16, and charSizes holds each drawable
            // character's size per line.
            int[] nGap = new int[lineMax];
            int[] nCharWidth = new int[lineMax];
            int[] nWidth = new int[lineMax];
            int[] nWordWidth = new int[lineMax];
            int[] nLWidth = new int[lineMax];
            int[] nHeight = new int[lineMax];
            int[] jusCount = new int[lineMax];
            int[] nULine = new int[lineMax];
            int[] nScript = new int[lineMax];
            Size[][] charSizes = new Size[lineMax][];
            Color color = Color.Black;
            string strDraw = "";

            int totalWidth = 0;
            int sizeCount = 0;
            int drawCount = 0;
            int maxWidth = 0;
            int docCount = 0;
            int breakPos = 0;
            int textEnd = 0;
            int wordWidth = 0;
            bool isLineTop = true;
            bool zenFind = false;
            bool zen;
            bool addWrap;
            int wordlen = 1;
            int prevKind = 0;
            // clipWO is a percentage built from zoom and dblPageZoom through Tools.Round9. It is
            // applied as * clipWO / 100 to the cell width, the cell height and the indent.
            int clipWO = Tools.Round9(zoom * 100, Tools.Round9(dblPageZoom * 100, 96));     // 倍率計算
            // sIdnt counts indent steps of one font size each. With 11 points, dpiX 96, clipWO 100
            // and sIdnt 2, maxWidth = 11 * 96 * 100 / 100 / 72 * 2 = 29 pixels. untilN, the width
            // a line may use, is the scaled cell width minus that indent, and alcH 7 removes the
            // indent a second time for the opposite side.
            if (sIdnt != 0) maxWidth = (int)(oldfPoint * dpiX * clipWO / 100 / 72 * sIdnt);
            int currentWidth = 0;
            int untilN = org.Width - org.X;     // 行の終わりはどこか
            untilN = untilN * clipWO / 100 - maxWidth;

            if (alcH == 7)
                untilN -= maxWidth;

            // All runs become one string, strDraw, with 0x0C between them, and the later passes
            // notice run changes by that code. From here on, tx tracks the current run and ty the
            // nWidth entry that run widths are added to.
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
            // A first run of type 1 gets alcH 3 when the caller passed 0.
            if (textInfo[0].type == 1)
            {
                alcH = (alcH != 0) ? alcH : 3;
            }
            // Style bits 8 and 16 shrink the font to two thirds. Heights are multiplied back by
            // 3/2 later, so a line holding such text keeps the height of normal text. The font is
            // then rebuilt at zoom, the scale used throughout layout.
            dfSize = oldfPoint;
            if ((oldfStyle & (8 | 16)) != 0)
            {
                dfSize *= 2 / 3.0;
            }
            newStyle = System.Drawing.FontStyle.Regular;
            if ((oldfStyle & 1) != 0) newStyle |= System.Drawing.FontStyle.Bold;
            if ((oldfStyle & 2) != 0) newStyle |= System.Drawing.FontStyle.Italic;
            if ((oldfStyle & 4) != 0 && strikeLine == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
            oldFont.Dispose();
            size = (int)(dpiX * zoom / 100 * dfSize / 72);
            oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);

            // 幅と高さを求める
            int runIndex;
            // Each run is measured whole into nWidth and nLWidth at the run's index. The wrap code
            // later overwrites these entries by line index, so for a single unwrapped run
            // nWidth[0] stays the run's measured width. Here Strikeout comes from bit 4 without
            // the strikeLine test. In Pdf mode the wrapper's GetTextSize replaces the measured
            // width.
            for (runIndex = 0; runIndex < count; runIndex++)
            {
                string tfName = (!string.IsNullOrEmpty(textInfo[runIndex].fontName)) ? textInfo[runIndex].fontName : fontName;
                double tfPoint = (textInfo[runIndex].fontPoint != 0) ? textInfo[runIndex].fontPoint : fontPoint;
                int tfStyle = (textInfo[runIndex].fontStyle != 0) ? textInfo[runIndex].fontStyle : fontStyle;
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
                characterRanges[0] = new CharacterRange(0, textInfo[runIndex].text.Length);
                sf.SetMeasurableCharacterRanges(characterRanges);
                regions = graphics.Graphics.MeasureCharacterRanges(textInfo[runIndex].text, newFont, rect, sf);
                RectangleF runBounds = regions[0].GetBounds(graphics.Graphics);
                foreach (Region r in regions)
                    r.Dispose();
                regions = null;
                nWidth[runIndex] = (int)runBounds.Width;
                nLWidth[runIndex] = (int)runBounds.X;
                if (graphics.GraphicsMode == GraphicsMode.Pdf)
                {
                    nWidth[runIndex] = (int)graphics.GetTextSize(textInfo[runIndex].text, newFont);
                }
                newFont.Dispose();
            }

            // The layout pass walks strDraw once and cuts it into lines. nTop and nCount give each
            // line's slice, and charSizes[line] gets one size per drawable character in order,
            // with control codes taking no slot.
            isInsert = true;
            tx = 0;
            ty = 0;
            i = 0;

            for (; i < strDraw.Length; i++)
            {
                // Rows are made on first use and sized to the whole string, or at least 1024 when
                // isComp, so a line never holds more entries than its row. Slots never filled stay
                // as empty sizes, so summing a whole row adds nothing for them.
                if (charSizes[lineCount] == null)
                {
                    charSizes[lineCount] = new Size[((isComp == false) ? strDraw.Length : Math.Max(strDraw.Length, 1024))];
                }

                c = strDraw[i];
                switch ((int)c)
                {
                    // The codes 0x01, 0x02 and 0x0D take no width and no charSizes slot in layout.
                    case 0x01:
                    case 0x02:
                    case 0x0D:
                        {
                            break;
                        }

                    // 0x03 makes the drawing pass leave the next printable character undrawn. That
                    // cannot be done when a whole line is drawn in one call, so fGridFix is turned
                    // off.
                    case 0x03:
                        {
                            fGridFix = false;
                            break;
                        }

                    case 0x04:
                        {
                            // A 0x04 fill needs a fill character and at least one more character
                            // after it; otherwise the code is passed over. before is the text
                            // ahead of the code, and after is the text that follows the fill
                            // character.
                            if (strDraw.Length > i + 2)
                            {
                                string before = strDraw.Substring(0, i);
                                string after = strDraw.Substring(i + 2);
                                char fillChar = strDraw[i + 1];
                                // Digits use the shared digit width. Any other fill character is
                                // measured alone with the current font, and a surrogate fill
                                // character is measured as a two-char string.
                                if (fillChar >= '0' && fillChar <= '9')
                                    charSize.Width = digitWidth;
                                else
                                {
                                    string nextStr = fillChar.ToString();
                                    if (Char.IsSurrogate(fillChar))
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
                                    charSize.Width = (int)mbounds.Width;
                                    charSize.Height = (int)mbounds.Height;
                                }

                                // The fill repeats as many whole copies as fit between the width
                                // laid out so far and untilN. With untilN 200, totalWidth 50 and a
                                // fill width of 10 this gives 15 copies. A zero width divides by
                                // 1. With no room (0 or fewer copies) the code is left, and the
                                // fill character is then handled as ordinary text.
                                int fillCount = (untilN - totalWidth) / ((charSize.Width != 0) ? charSize.Width : 1);
                                if (fillCount <= 0) break;
                                // The first run becomes the earlier text plus the fill copies and
                                // a closing '\x00'. It is drawn at once by a recursive call with
                                // count 1 and alcH 1.
                                char[] fillChars = new char[fillCount + 1];
                                for (int k = 0; k < fillCount; k++)
                                    fillChars[k] = fillChar;
                                fillChars[fillCount] = '\x00';
                                string newString = before + new string(fillChars, 0, fillCount + 1);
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
                                // The rest of the string then replaces both strDraw and
                                // textInfo[0].text, and i = -1 restarts the loop at its first
                                // character after the increment. Its width is measured afresh.
                                // alcH is set to 3, whose drawing branch places a line back from
                                // rc.Width by its width, so the remainder ends at the right edge.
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

                    // 0x0B is followed by one character that the drawing pass reads as a palette
                    // index, so both are stepped over here.
                    case 0x0B:
                        {
                            i++;
                            break;
                        }

                    // 0x0C moves to the next run, guarded by textInfo.Length rather than count. ty
                    // advances unless the previous run holds a newline after its first character.
                    // A run without a font name keeps the previous run's name, while point, style
                    // and underline fall back to the Draw defaults. The run's measured width is
                    // added to nWidth[ty].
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
                            if ((oldfStyle & 4) != 0 && strikeLine == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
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
                            // Characters at or above 256, and the backslash, count as full-width
                            // for the font. A change between kinds sets isInsert, so the font is
                            // rebuilt with the other character-set byte and the digit size is
                            // measured again. zen, used for breaking, counts only codes at or
                            // above 256.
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
                                if ((oldfStyle & 4) != 0 && strikeLine == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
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
                                digitWidth = (int)mbounds.Width / 10;
                                digitHeight = (int)mbounds.Height;
                            }

                            zen = (c >= 256);

                            // Digits take the shared digit size. Other characters are measured
                            // alone: a high surrogate is measured with its partner, and wordlen 2
                            // makes the loop step over the low half. A zero measured width or
                            // height falls back to the digit size.
                            wordlen = 1;
                            if (c >= '0' && c <= '9')
                            {
                                charSize.Width = digitWidth;
                                charSize.Height = digitHeight;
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
                                charSize.Width = ((int)mbounds.Width != 0) ? (int)mbounds.Width : digitWidth;
                                charSize.Height = ((int)mbounds.Height != 0) ? (int)mbounds.Height : digitHeight;
                            }

                            // totalWidth sums every character width since the start and is read
                            // only by the 0x04 fill. The height is scaled by dpiY / dpiX, so with
                            // equal resolutions it stays as measured.
                            totalWidth += charSize.Width;
                            charSize.Height = charSize.Height * dpiY / dpiX;
                            // alcH 5 and 7 test for wrapping in every case. Other alcH values test
                            // only when alcV is 3 or 4 or alcK is non-zero. Without the test,
                            // lines are split only at newlines.
                            addWrap = false;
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

                            // The sum of single-character widths is only a trigger. The text from
                            // nTop to this character, with a surrogate partner included and a
                            // trailing newline removed, is then measured as one string. A break
                            // follows only if that too reaches untilN or the character is a
                            // newline. A newline enters this block only on the first line; on
                            // later lines it sets addWrap just below, without measuring.
                            if (wrapCheck && ((currentWidth + charSize.Width > untilN) || ((c == '\n') && (lineCount == 0))))
                            {
                                int fromi = (lineCount == 0) ? 0 : nTop[lineCount];
                                string lineStr = strDraw.Substring(fromi, i + 1 - fromi);
                                if (Char.IsSurrogate(strDraw[i]))
                                {
                                    lineStr = strDraw.Substring(fromi, i + 2 - fromi);
                                }
                                string lineText = lineStr.TrimEnd('\n');
                                if (lineText.Length > 0)
                                {
                                    characterRanges[0] = new CharacterRange(0, lineText.Length);
                                    sf.SetMeasurableCharacterRanges(characterRanges);
                                    regions = graphics.Graphics.MeasureCharacterRanges(lineText, oldFont, rect, sf);
                                    mbounds = regions[0].GetBounds(graphics.Graphics);
                                    foreach (Region r in regions)
                                        r.Dispose();
                                    regions = null;
                                    if (mbounds.Width >= untilN || c == '\n')
                                    {
                                        // When the overflowing character is full-width or a space,
                                        // the break goes just before it. On overflow the text up
                                        // to breakPos is measured again, so nWidth and nLWidth
                                        // describe what stays on the line.
                                        if (zen == true || c == ' ')
                                        {
                                            breakPos = i;
                                            nWordWidth[lineCount] += wordWidth;
                                            wordWidth = 0;
                                        }
                                        if (mbounds.Width >= untilN && c != '\n')
                                        {
                                            lineText = strDraw.Substring(fromi, breakPos - fromi);
                                            if (lineText.Length > 0)
                                            {
                                                if (Char.IsSurrogate(strDraw[breakPos - 1]))
                                                {
                                                    lineText = strDraw.Substring(fromi, breakPos - fromi + 1);
                                                }
                                                characterRanges[0] = new CharacterRange(0, lineText.Length);
                                                sf.SetMeasurableCharacterRanges(characterRanges);
                                                regions = graphics.Graphics.MeasureCharacterRanges(lineText, oldFont, rect, sf);
                                                mbounds = regions[0].GetBounds(graphics.Graphics);
                                                foreach (Region r in regions)
                                                    r.Dispose();
                                                regions = null;
                                            }
                                        }
                                        nWidth[lineCount] = (int)mbounds.Width;
                                        nLWidth[lineCount] = (int)mbounds.X;
                                        addWrap = true;
                                    }
                                }
                            }
                            // A break needs at least one character already on the line. It is
                            // never taken at a space or an ideographic space: those stay at the
                            // end of the current line, and the break falls on the next character.
                            if (c == '\n')
                            {
                                addWrap = true;
                            }
                            //----------------------------
                            if (isLineTop == false && addWrap == true && c != ' ' && c != 0x3000)
                            {
                                // A newline moves the break past itself, so it ends the current
                                // line. nULine marks that line so alcH 5 spreading skips it.
                                if (c == '\n')
                                {
                                    nULine[lineCount] = 1;
                                    i++;
                                    textEnd = breakPos = i;
                                    nWordWidth[lineCount] += wordWidth;
                                    wordWidth = 0;
                                }
                                else if (strDraw[breakPos] == 0x0C && tx > 0)
                                {
                                    // After the restart at breakPos the loop meets this 0x0C again
                                    // and advances tx once more. The step back keeps tx on the
                                    // right run.
                                    tx--;
                                }
                                if (zen)
                                {
                                    if (zenFind)
                                    {
                                        textEnd = breakPos = i;
                                        nWordWidth[lineCount] += wordWidth;
                                        wordWidth = 0;
                                    }
                                }
                                // The line keeps the characters before breakPos. Sizes stored for
                                // later characters are cleared, because i returns to breakPos and
                                // those characters are measured again for the next line. The i--
                                // below offsets the loop's increment.
                                nCount[lineCount] = breakPos - nTop[lineCount];
                                for (int k = nCount[lineCount]; k < sizeCount; k++)
                                {
                                    charSizes[lineCount][k] = new Size();
                                }
                                i = breakPos;
                                lineCount++;
                                //  改行が入った時の横幅を計算
                                if (strDraw.Length - breakPos > 0)
                                {
                                    // The new line's nWidth is measured from breakPos to the next
                                    // newline, or to the end when none follows or the newline
                                    // comes first. The wrap check overwrites it if this line wraps
                                    // again.
                                    string nextLine = strDraw.Substring(breakPos, strDraw.Length - breakPos);
                                    int wrap = nextLine.IndexOf('\n');
                                    if (wrap > 0)
                                    {
                                        nextLine = nextLine.Substring(0, wrap);
                                    }
                                    characterRanges[0] = new CharacterRange(0, nextLine.Length);
                                    sf.SetMeasurableCharacterRanges(characterRanges);
                                    regions = graphics.Graphics.MeasureCharacterRanges(nextLine, oldFont, rect, sf);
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
                                currentWidth = 0;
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
                                        // textEnd follows the end of the last non-space character.
                                        // With alcK non-zero, the last line's count then leaves
                                        // trailing spaces out.
                                        textEnd = i + wordlen;
                                        break;
                                }
                                wordWidth += charSize.Width;
                                // breakPos is where a wrap would cut. Each narrow character moves
                                // it until the line holds a full-width character, or a space after
                                // some narrow non-space character. After that only spaces and
                                // full-width characters move it, which keeps words whole. Example:
                                // "ab cd" gives breakPos 1, 2, then 3 after the space. c and d
                                // leave it at 3, so an overflow at d splits the text into "ab "
                                // and "cd".
                                if (zen == false)
                                {
                                    if (c == ' ')
                                    {
                                        if (docCount != 0)
                                            zenFind = true;
                                        breakPos = i + wordlen;
                                        nWordWidth[lineCount] += wordWidth;
                                        wordWidth = 0;
                                    }
                                    else
                                        docCount++;

                                    if (zenFind == false)
                                    {
                                        breakPos = i + wordlen;
                                        nWordWidth[lineCount] += wordWidth;
                                        wordWidth = 0;
                                    }
                                }
                                else
                                {//全角
                                    zenFind = true;
                                    breakPos = i + wordlen;
                                    nWordWidth[lineCount] += wordWidth;
                                    wordWidth = 0;
                                }

                                // Line height is the tallest character, with super and subscript
                                // heights restored by 3/2. For rotated text, each new maximum
                                // resets untilN to the length a line can run across the cell
                                // height: (cell height - h * cos) / sin of the angle. At exactly
                                // 90 or 180 this is the cell height itself.
                                int height = charSize.Height;
                                if ((oldfStyle & (8 | 16)) != 0)
                                    height = height * 3 / 2;
                                if (nHeight[lineCount] < height)
                                {
                                    nHeight[lineCount] = height;
                                    int cellHeight = (org.Height - org.Y) * clipWO / 100;
                                    if (alcO97 > 0 && alcO97 <= 90)
                                        untilN = (int)((cellHeight - charSize.Height * Math.Cos(alcO97 * 2 * dblPai / 360)) /
                                                            Math.Sin(alcO97 * 2 * dblPai / 360));
                                    else if (alcO97 != 0)
                                        untilN = (int)((cellHeight - charSize.Height * Math.Cos((alcO97 - 90) *
                                                            2 * dblPai / 360)) /
                                                            Math.Sin((alcO97 - 90) * 2 * dblPai / 360));
                                }
                                // A newline met at the start of a line lands here. It records a
                                // height, so an empty line still gets one. The i-- makes the loop
                                // read it again, now with isLineTop false, so it goes through the
                                // break branch. i += wordlen - 1 steps over a surrogate's low
                                // half.
                                charSizes[lineCount][sizeCount] = charSize;
                                sizeCount++;
                                if (c == '\n') i--;
                                currentWidth += charSize.Width;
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
                nCount[lineCount] = Math.Min(strDraw.Length, (textEnd - nTop[lineCount]));
            else
                nCount[lineCount] = Math.Min(strDraw.Length, (i - nTop[lineCount]));

            // An empty last line, such as one after a closing newline, borrows the previous line's
            // height so the total still makes room for it. lineCount then turns from the last
            // index into a count.
            if (nHeight[lineCount] == 0 && lineCount > 0)
            {
                nHeight[lineCount] = nHeight[lineCount - 1];
            }
            lineCount++;
            // With alcV 2 and several lines, a first line taking three quarters or more of the box
            // height drops alcV to 0, so the block starts at the top instead of ending at the
            // bottom. For example, a 24-pixel line in a 30-pixel box gives 32 >= 30.
            if (lineCount > 1 && alcV == 2)
            {
                if (nHeight[0] * 4 / 3 >= rc.Height - rc.Y)
                {
                    alcV = 0;
                }
            }

            // 各行の幅と高さを求める
            SJIS_Mode = true;
            // The line pass starts again from the first run's font attributes. 0x0C is skipped in
            // this pass without advancing tx, so for every line the super and subscript bits read
            // below are the first run's.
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
                // drawCount indexes charSizes[j] and moves only on drawable characters, matching
                // the layout pass, which stored sizes only for those. 0x0B also skips its palette
                // character.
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

                    int charWidth = charSizes[j][drawCount].Width;
                    // With alcK non-zero, a space or ideographic space that would push the sum
                    // past untilN is left out, so trailing spaces do not widen a wrapped line.
                    if (!(untilN < nCharWidth[j] + charWidth && alcK != 0 && (c == ' ' || c == '\x3000')))
                        nCharWidth[j] += charWidth;

                    int charHeight = charSizes[j][drawCount].Height;
                    if ((oldfStyle & (8 | 16)) != 0)
                        charHeight = charHeight * 3 / 2;
                    if (nHeight[j] < charHeight)
                        nHeight[j] = charHeight;

                    // nGap counts places where spreading may add space: narrow then wide, wide
                    // then wide, wide then narrow, and narrow then narrow when the later character
                    // has bit 128 set. prevKind is 1 for narrow and 2 for wide, and newlines
                    // neither count nor reset it. Example: "a", two wide characters, then "b" give
                    // 3 gaps.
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
                // A line holding super or subscript text grows by a fifth of its height for each
                // kind, and the subscript baseline offset in the drawing pass uses that room. For
                // example, height 20 adds 4, or 8 with both kinds.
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

            // The block height is the sum of the line heights plus a Tools.Round9 spacing for each
            // pair of neighbouring lines.
            int lineX = 0;
            int totalHeight = 0;
            for (j = 0; j < lineCount; j++)
                totalHeight += nHeight[j];
            if (lineCount > 1)
                totalHeight += Tools.Round9(6 * dpiY * zoom / 100, 300) * (lineCount - 1);

            // 縮小して全体を表示
            int scale = 1000;
            // scale is in thousandths and shrinks every width, height and font size in the drawing
            // pass. It is computed only with alcK 0 and fSFit set: the widest line is fitted into
            // untilN, using summed widths or, for one run, the smaller of those and the measured
            // width. Example: untilN 150 and a widest line of 200 give scale 750. isInsert forces
            // a font rebuild at that size.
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
                    scale = untilN * 1000 / maxLine;
                }
            }
            // A multi-line block taller than the box under alcV 1 falls back to alcV 0, so it
            // starts at the top rather than being centred with part of it above the box.
            if (lineCount > 1 && alcV == 1 && totalHeight > rc.Height - rc.Y)
            {
                alcV = 0;
            }

            int curY = 0;
            // For unrotated text, rc.Y becomes the top of the block. alcV 1 centres it, alcV 2
            // puts its bottom on rc.Height, alcV 4 centres only a single line, and other values
            // keep rc.Y. Example for alcV 1: rc.Y 10, rc.Height 110, totalHeight 40 and scale 1000
            // give (100 - 40) / 2 + 10 = 40.
            if (alcO97 == 0)
            {
                switch (alcV)
                {
                    case 1:
                        rc.Y = (rc.Height - rc.Y - totalHeight * scale / 1000) / 2 + rc.Y;
                        break;
                    case 2:
                        rc.Y = rc.Height - totalHeight * scale / 1000;
                        break;
                    case 4:
                        if (lineCount == 1)
                            rc.Y = (rc.Height - rc.Y - totalHeight * scale / 1000) / 2 + rc.Y;
                        break;
                }
                curY = rc.Y;
            }

            // 描画
            bool isEscape = false;
            // The drawing pass starts again from the first run. Its colour comes from textColor,
            // or from the palette entry fontColor when textColor is Color.Empty.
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
                // curY steps down before the empty-line test, so an empty line still takes its
                // place in the block.
                if (j > 0)
                {
                    curY += nHeight[j - 1] * scale / 1000 + Tools.Round9(5 * dpiY * zoom / 100, 300);
                }
                if (tstr.Length == 0) continue;

                // margin is twice nLWidth[0] after scaling, and the alignments below subtract half
                // of it.
                int margin = nLWidth[0] * scale / 1000 * 2;
                int lineWidth = 0;
                // lineWidth is the width used for alignment: the measured string width under
                // fGridFix, the summed character widths with several runs, otherwise the smaller
                // of the two. sumWidth is the summed widths at the current scale. The difference
                // between them is spread over the characters as x advances.
                if (fGridFix)
                    lineWidth = nWidth[j] * scale / 1000;
                else if (count > 1)
                    lineWidth = nCharWidth[j] * scale / 1000;
                else
                    lineWidth = Math.Min(nCharWidth[j], nWidth[j]) * scale / 1000;

                int sumWidth = 0;
                if (scale != 1000)
                {
                    for (int k = 0; k < nCount[j]; k++)
                        sumWidth += charSizes[j][k].Width * scale / 1000;
                }
                else
                {
                    sumWidth = nCharWidth[j];
                }

                int curX;
                if (alcO97 == 0)
                {
                    // For lines after the first with alcV 3 or 4, when the block fits, the spare
                    // height is shared equally among the gaps between lines. Example: a room of
                    // 100, totalHeight 70 and three lines move each later line down another 15.
                    if (j != 0)
                    {
                        if (alcV == 3 || alcV == 4)
                        {
                            if (rc.Height - rc.Y >= totalHeight)
                                curY += (rc.Height - rc.Y - totalHeight * scale / 1000) / (lineCount - 1);
                        }
                    }
                    // x starts at the indent. alcH 0 and 1 keep it left, 2 and 6 centre the line,
                    // 3 ends it at rc.Width less the indent, and 7 centres only lines that have no
                    // gaps to spread. With alcK or fSFit set, centred and right-aligned lines are
                    // moved back so they do not start left of rc.X.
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
                    // Rotated text measures curX along the rotated line, chosen by alcV. Up to 90
                    // degrees, 0 puts the line at the far end of untilN and 1 or 4 centre it.
                    // Above 90, 1 or 4 centre it and 2 puts it at the end. Other values leave it
                    // at 0.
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

                    // At exactly 90 and 180 degrees the lines stack sideways. lineX gives each
                    // line's offset across the cell, with each line taking totalHeight /
                    // lineCount. alcH 5 and 7 spread the lines over the whole width, and a single
                    // line falls back to another alcH. At 180 the order runs from the far side,
                    // counting lineCount - j.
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

                // skip, set by 0x03, suppresses drawing of the next printable character while x
                // still advances. linePoints holds the current underline segment. int.MaxValue
                // marks it unset, so the first character of a segment sets its start.
                bool skip = false;
                int baseOffset = 0;
                Point[] linePoints = new Point[2];
                linePoints[0] = new Point(int.MaxValue, int.MaxValue);
                linePoints[1] = new Point(int.MaxValue, int.MaxValue);
                int penWidth = nHeight[j] * 110;
                bool isContinue = true;
                double remainder = 0;
                drawCount = 0;
                for (t = 0; t < nCount[j]; t++)
                {
                    c = tstr[t];
                    switch ((int)c)
                    {
                        // 0x01 turns on isEscape, after which a backslash counts as full-width for
                        // the font choice in this pass. The layout pass counted it so from the
                        // start.
                        case 0x01:
                            {
                                isEscape = true;
                                break;
                            }

                        case 0x03:
                            {
                                skip = true;
                                break;
                            }

                        // 0x0B takes the next character's code as a palette index for the colour
                        // of the text that follows. At the end of the line it is ignored.
                        case 0x0B:
                            {
                                if (tstr.Length <= t + 1) break;
                                color = document.GetPalette((short)tstr[t + 1]);
                                t++;
                                break;
                            }

                        // 0x0C switches to the next run's font and colour, with the same fallbacks
                        // as for the first run. isInsert makes the next drawable character rebuild
                        // the font.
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

                                // A font rebuild also starts a new underline segment. The size now
                                // includes scale, so shrink-to-fit text is drawn with a
                                // proportionally smaller font.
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
                                    if ((oldfStyle & 4) != 0 && strikeLine == 0) newStyle |= System.Drawing.FontStyle.Strikeout;
                                    oldFont.Dispose();
                                    size = (int)(dpiX * zoom / 100 * dfSize / 72 * scale / 1000);
                                    oldFont = GetFontObject(oldfName, (size > 0) ? size : 1, newStyle, System.Drawing.GraphicsUnit.Pixel, SJIS_Mode ? (byte)128 : (byte)0);
                                }

                                // Under fGridFix the whole line is drawn in one call, so charSize
                                // becomes the sum of all stored widths on the line and the tallest
                                // height; empty slots add nothing. Otherwise it is this
                                // character's size. Both are scaled and kept at 1 pixel or more.
                                if (fGridFix && oldfULine == 0)
                                {
                                    charSize = new Size();
                                    foreach (Size s in charSizes[j])
                                    {
                                        charSize.Width += s.Width * scale / 1000;
                                        charSize.Height = Math.Max(s.Height * scale / 1000, charSize.Height);
                                    }
                                }
                                else
                                {
                                    charSize.Width = charSizes[j][drawCount].Width * scale / 1000;
                                    charSize.Height = charSizes[j][drawCount].Height * scale / 1000;
                                }
                                if (charSize.Width <= 0) charSize.Width = 1;
                                if (charSize.Height <= 0) charSize.Height = 1;

                                drawCount++;

                                // Superscript text sits at the top of the line, and other text
                                // sits on the bottom. When the line holds subscript and this text
                                // is not subscript, it is raised by a fifth of the line height, so
                                // the subscript drops below it.
                                if ((oldfStyle & 8) != 0)
                                    baseOffset = 0;
                                else
                                {
                                    baseOffset = nHeight[j] * scale / 1000 - charSize.Height;
                                    if (((oldfStyle & 16) == 0)
                                        && ((nScript[j] & 16) != 0))
                                        baseOffset -= nHeight[j] * 2 / 10;
                                }
                                int vposX;
                                int vposY;
                                if (skip == false)
                                {
                                    // For alcO97 from 1 to 90 the position is projected from curY
                                    // and curX with the angle's sine and cosine, measured up from
                                    // rc.Height; exactly 90 uses the column offset lineX instead.
                                    // Underline points move across the line by its height and
                                    // along it by the character width, so the segment runs under
                                    // the turned glyph.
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
                                        if (oldfULine != 0 || strikeLine != 0)
                                        {
                                            if (linePoints[0].X == int.MaxValue)
                                                linePoints[0] = new Point(vposX + (int)(Math.Cos((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]),
                                                    vposY + (int)(Math.Sin((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]));
                                            linePoints[1] = new Point(vposX + (int)(Math.Cos(-alcO97 * 2 * dblPai / 360) * charSize.Width),
                                                vposY + (int)(Math.Sin(-alcO97 * 2 * dblPai / 360) * charSize.Width));
                                            linePoints[1] = new Point(linePoints[1].X + (int)(Math.Cos((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]),
                                                linePoints[1].Y + (int)(Math.Sin((90 - alcO97) * 2 * dblPai / 360) * nHeight[j]));
                                        }
                                    }
                                    else if (alcO97 != 0)
                                    {
                                        // Above 90 the same is done from the other side: the
                                        // position is measured back from untilN with the angle 180
                                        // - alcO97, and exactly 180 uses lineX.
                                        if (alcO97 == 180)
                                            vposX = rc.X + lineX;
                                        else
                                        {
                                            vposX = rc.Width - (int)(untilN * Math.Sin((180 - alcO97) * 2 * dblPai / 360)) -
                                                        (int)(curY * scale / 1000 /
                                                        Math.Cos((180 - alcO97) * 2 * dblPai / 360));
                                            vposX += (int)(Math.Sin((180 - alcO97) * 2 * dblPai / 360) * curX);
                                        }
                                        vposY = rc.Height - (int)(untilN * Math.Cos((180 - alcO97) * 2 * dblPai / 360)) -
                                                  (int)(nHeight[j] * scale / 1000 *
                                                           Math.Sin((180 - alcO97) * 2 * dblPai / 360));
                                        vposY += (int)(Math.Cos((180 - alcO97) * 2 * dblPai / 360) * curX);
                                        if (oldfULine != 0 || strikeLine != 0)
                                        {
                                            if (linePoints[0].X == int.MaxValue)
                                                linePoints[0] = new Point(vposX + (int)(Math.Cos(alcO97 * 2 * dblPai / 360) * nHeight[j]),
                                                    vposY + (int)(Math.Sin(alcO97 * 2 * dblPai / 360) * nHeight[j]));
                                            linePoints[1] = new Point(vposX + (int)(Math.Cos((alcO97 - 90) * 2 * dblPai / 360) * charSize.Width),
                                                vposY + (int)(Math.Sin((alcO97 - 90) * 2 * dblPai / 360) * charSize.Width));
                                            linePoints[1] = new Point(linePoints[1].X + (int)(Math.Cos(alcO97 * 2 * dblPai / 360) * nHeight[j]),
                                                linePoints[1].Y + (int)(Math.Sin(alcO97 * 2 * dblPai / 360) * nHeight[j]));
                                        }
                                    }
                                    else if (angle != 0)
                                    {
                                        // For a plain angle, the character's unrotated point is
                                        // turned about the centre of rc. GetRadian gives the
                                        // point's angle, the distance from the centre is kept, and
                                        // angle is added. The underline start uses curY without
                                        // baseOffset and is then moved across by the line height.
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
                                        if ((oldfULine != 0) || (strikeLine != 0))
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
                                            linePoints[1] = new Point(x2 + (int)(Math.Cos(angle * 2 * dblPai / 360) * charSize.Width),
                                                y2 + (int)(Math.Sin(angle * 2 * dblPai / 360) * charSize.Width));
                                            linePoints[1] = new Point(linePoints[1].X + (int)(Math.Cos((angle + 90) * 2 * dblPai / 360) * nHeight[j]),
                                                linePoints[1].Y + (int)(Math.Sin((angle + 90) * 2 * dblPai / 360) * nHeight[j]));
                                        }
                                    }
                                    else
                                    {
                                        // Unrotated text is drawn at curX, with y moved by
                                        // baseOffset. Underlines run along the bottom of the line,
                                        // shifted right by two thirds of the run's left offset,
                                        // and each character extends the segment by its width.
                                        vposX = curX;
                                        vposY = curY + baseOffset;
                                        if ((oldfULine != 0) || (strikeLine != 0))
                                        {
                                            int shiftX = nLWidth[tx] * 2 / 3;
                                            if (linePoints[0].X == int.MaxValue)
                                            {
                                                linePoints[0] = new Point(curX + shiftX, curY + nHeight[j] * scale / 1000);
                                            }
                                            linePoints[1] = new Point(curX + charSize.Width + shiftX, linePoints[0].Y);
                                        }
                                    }
                                    // The drawing clip is the clip box, one pixel larger because
                                    // Width and Height are the right and bottom edges, intersected
                                    // with the clip already set. The old region is restored after
                                    // the character is drawn.
                                    Region oldRegion = graphics.Graphics.Clip;
                                    Region newRegion = new Region(new Rectangle(clip.X, clip.Y,
                                                            clip.Width - clip.X + 1, clip.Height - clip.Y + 1));
                                    newRegion.Intersect(oldRegion);
                                    graphics.SetClip(newRegion, CombineMode.Replace);
                                    newRegion.Dispose();

                                    // rotateAngle matches the angle used for the positions, and
                                    // the turn is made about the glyph's own point. (dx, dy) is
                                    // offset turned by the opposite angle, so rotating origin +
                                    // (dx, dy) about origin puts the glyph at origin + offset.
                                    // Unrotated text gets dx and dy of 0.
                                    int dx = 0;
                                    int dy = 0;
                                    double rotateAngle = 0;
                                    Point origin = new Point(vposX, vposY);
                                    if (alcO97 > 0 && alcO97 <= 90)
                                        rotateAngle = -alcO97;
                                    else if (alcO97 != 0)
                                        rotateAngle = alcO97 - 90;
                                    else if (angle != 0)
                                        rotateAngle = angle;

                                    Matrix oldMatrix = graphics.Transform;
                                    if (rotateAngle != 0)
                                    {
                                        Matrix matrix = new Matrix();
                                        matrix.RotateAt((float)rotateAngle, origin, MatrixOrder.Prepend);
                                        graphics.Transform = matrix;
                                        matrix.Dispose();
                                        dx = (int)(offset.X * Math.Cos(-rotateAngle * dblPai / 180) -
                                                        offset.Y * Math.Sin(-rotateAngle * dblPai / 180));
                                        dy = (int)(offset.X * Math.Sin(-rotateAngle * dblPai / 180) +
                                                        offset.Y * Math.Cos(-rotateAngle * dblPai / 180));
                                    }
                                    // In Pdf mode a font is requested at the size converted back
                                    // to points and then disposed at once, so only GetFontObject's
                                    // own effects remain.
                                    if (graphics.GraphicsMode == GraphicsMode.Pdf)
                                    {
                                        size = (int)(oldFont.Size * 72f / dpiY);
                                        GetFontObject(oldFont.Name, (size > 0) ? size : 1, oldFont.Style).Dispose();
                                    }
                                    SolidBrush brush = new SolidBrush(color);
                                    // Under fGridFix the rest of the line is drawn in one call,
                                    // and isContinue ends the character loop. For alcH 3, outside
                                    // Pdf and with no leading or trailing white space, the string
                                    // is drawn with StringAlignment.Far, so the given x, rc.Width
                                    // plus the run's left offset minus the indent, is where the
                                    // string ends.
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
                                        // Drawing one character at a time, a surrogate pair is
                                        // drawn as two chars, and t++ steps over the low half.
                                        // Meta drawing first tests whether the character shows:
                                        // posX is its right end plus any alcH 5 or 7 spreading,
                                        // and only characters that overlap the clip box are drawn.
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
                                            posX += charSize.Width;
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

                                            if (posX > clip.X && vposX + dx < clip.Width && vposY + dy + charSize.Height > clip.Y && vposY + dy < clip.Height)
                                            {
                                                graphics.DrawString(textStr, oldFont, brush, (vposX + dx), (vposY + dy));
                                            }
                                        }
                                    }

                                    // The transform is restored only when the rotation changed it.
                                    brush.Dispose();
                                    if (rotateAngle != 0)
                                        graphics.Transform = oldMatrix;
                                    oldMatrix.Dispose();
                                    // The strike line is the underline segment moved back by half
                                    // the line height along the normal to its direction, so it
                                    // crosses the middle of the text. The pen width grows with the
                                    // point size. A double underline (oldfULine 2) uses twice the
                                    // width and style 0x21.
                                    if (strikeLine != 0)
                                    {
                                        double normalAngle = System.Math.Atan((double)(linePoints[1].Y - linePoints[0].Y) /
                                                                        (linePoints[1].X - linePoints[0].X)) + dblPai / 2;
                                        Point[] strikePoints = new Point[2];
                                        strikePoints[0].X = linePoints[0].X - (int)(Math.Cos(normalAngle) * nHeight[j] * scale / 1000.0 / 2);
                                        strikePoints[0].Y = linePoints[0].Y - (int)(Math.Sin(normalAngle) * nHeight[j] * scale / 1000.0 / 2);
                                        strikePoints[1].X = linePoints[1].X - (int)(Math.Cos(normalAngle) * nHeight[j] * scale / 1000.0 / 2);
                                        strikePoints[1].Y = linePoints[1].Y - (int)(Math.Sin(normalAngle) * nHeight[j] * scale / 1000.0 / 2);
                                        penWidth = (int)(oldfPoint * 12700 / 10);
                                        PolylineEx(strikePoints, 2, penWidth, 1, color, Color.White, null);
                                    }
                                    if (oldfULine != 0)
                                    {
                                        penWidth = (int)(oldfPoint * 12700 / 10);
                                        if (oldfULine == 2)
                                        {
                                            PolylineEx(linePoints, 2, penWidth * 2, 0x21, color, Color.White, null);
                                        }
                                        else
                                        {
                                            PolylineEx(linePoints, 2, penWidth, 1, color, Color.White, null);
                                        }
                                        // The next character's segment starts where this one ends,
                                        // so the underline joins up across the characters.
                                        linePoints[0] = linePoints[1];
                                    }
                                    graphics.ResetClip(oldRegion, CombineMode.Replace);
                                    oldRegion.Dispose();
                                    if (!isContinue) break;
                                }

                                // extra is the summed widths minus lineWidth, spread over the gaps
                                // between characters, with one gap fewer when the line holds a
                                // newline. Whole pixels are taken each step and the fraction is
                                // carried in remainder: extra 10 over 4 gaps gives shifts 2, 3, 2,
                                // 3, 10 in total. With several runs no shift is used, and x always
                                // moves at least 1 pixel.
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
                                if (charSize.Width - shift > 0)
                                    curX += charSize.Width - shift;
                                else
                                    curX++;
                                // Shrink-to-fit stops the line once x passes the box edge, which
                                // is rc.Height for an angle of 90 or -90.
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
                                // Spreading adds space next to full-width characters. alcH 5
                                // shares the width left over by lineWidth among nGap gaps on every
                                // line except the last and those ended by a newline. alcH 7 does
                                // this on every line, after removing the margin and both indents.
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
                                // skip covers only one character.
                                skip = false;
                                break;
                            }
                    }
                    if (!isContinue) break;
                }
            }

            // The font and format are released here; the early return after the 0x04 fill releases
            // them as well.
            oldFont.Dispose();
            sf.Dispose();
            sf = null;
            characterRanges = null;
        }
    }
}

/*
 * Draws rich text vertically inside a rectangle, one glyph under another, in columns laid out from
 * right to left. The text runs are joined with '\f' separators and processed in three passes over
 * the same string. The first pass measures each character with GDI+ and splits the text into
 * columns at '\n' or when a column reaches the wrap height. The second pass recomputes column
 * widths, heights, character counts and wide-character counts, and the third pass positions and
 * draws each glyph. The passes share the font, half-width flag, font-change flag and run index,
 * which are reset to run 0 before the second and third passes; charSizes, filled by the first
 * pass, is read back by sizeIndex in the later passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

// ------------------------
//  Draw
// ------------------------
namespace JalvoRia.ExcelCreator.Xlsx
{
	public partial class Draw
	{
		/// <summary>
		/// Rectangles are read as corner pairs: Width and Height are used as right and bottom
		/// coordinates, as in rc.Width - rc.X. The alc values and fSFit select alignment and shrink
		/// behaviour. The angle argument is overwritten per character by GetAngle once drawing
		/// starts.
		/// </summary>
		public void TextOutR(TextInfo[] textInfo, int count, Rectangle org, Rectangle rc, int alcO97, int alcV, int alcK, int alcH, int fSFit, int sIdnt, Rectangle clip, int angle)
		{
			// Run 0 supplies the starting font, and any empty name or zero attribute falls back to
			// the instance defaults.
			String fontName = (!string.IsNullOrEmpty(textInfo[0].fontName) ? textInfo[0].fontName : this.fontName);
			Double fontPoint = (textInfo[0].fontPoint != 0 ? textInfo[0].fontPoint : this.fontPoint);
			Int32 fontStyle = (textInfo[0].fontStyle != 0 ? textInfo[0].fontStyle : this.fontStyle);
			Int32 fontULine = (textInfo[0].fontULine != 0 ? textInfo[0].fontULine : this.fontULine);
			Double point;
			Boolean half = true, fontChg = false;

			FontStyle style = FontStyle.Regular;
			// Style bits 0x01, 0x02 and 0x04 map to bold, italic and strikeout; bits 0x08 and 0x10
			// only shrink the point size further down.
			if ((fontStyle & 0x01) != 0)
			    style |= FontStyle.Bold;
			if ((fontStyle & 0x02) != 0)
				style |= FontStyle.Italic;
			if ((fontStyle & 0x04) != 0)
				style |= FontStyle.Strikeout;

			// Pixel size is dpi times the zoom percent times points over 72, truncated; for
			// example, 96 dpi at 100 percent with 11 points gives 14.67, so 14 pixels.
			Int32 fontSize = (int)(dpiX * pageZoom / 100 * fontPoint / 72);
			Font font = GetFontObject(fontName, (fontSize > 0 ? fontSize : 1), style, GraphicsUnit.Pixel, (half ? (byte)128 : (byte)0));

			// All ten digits are measured as one block inside a 0x10000-pixel layout box so
			// nothing wraps, and the width is divided by 10 to get one digit cell. For example, a
			// block 80 pixels wide gives 8.
			CharacterRange[] cr = new CharacterRange[1];
			cr[0] = new CharacterRange(0, 10);
			StringFormat strFormat = new StringFormat();
			strFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
			strFormat.SetMeasurableCharacterRanges(cr);
			RectangleF rect = new RectangleF(0, 0, 0x10000, 0x10000);
			Region[] r = graphics.Graphics.MeasureCharacterRanges("0123456789", font, rect, strFormat);
			RectangleF bounds = r[0].GetBounds(graphics.Graphics);
			// MeasureCharacterRanges returns new Region objects, so each one is disposed as soon
			// as its bounds are read.
			foreach (Region region in r)
			    region.Dispose();
			r = null;
			Size size = new Size((int)bounds.Width / 10, (int)bounds.Height);
			int digitWidth = size.Width;
			int digitHeight = size.Height;
			int lineCount = 0;
			// These parallel lists are indexed by column number; each "line" here is one vertical
			// column.
			List<Int32> lineStart = new List<Int32>();
			List<Int32> lineLength = new List<Int32>();
			List<Int32> lineExtend = new List<Int32>();
			List<Int32> lineCharCount = new List<Int32>();
			List<Int32> lineWidth = new List<Int32>();
			List<Int32> lineHeight = new List<Int32>();
			List<Int32> lineBreak = new List<Int32>();
			List<List<Size>> charSizes = new List<List<Size>>();
			Color color = Color.Black;
			// 空間幅: 0.07cm = 約6dot
			var space = Tools.Round9(6 * dpiX * zoom / 100, 300);

			String text;
			String line;
			String charText;
			Char charAtPosition;
			int index;
			int charIndex = 0;
			int sizeIndex = 0;
			int docCount = 0;
			int breakPos = 0;
			int charLen;
			int prevKind = 0;
			Boolean lineTop = true;
			Boolean breakable = false;

			//---------------------------------------------------
			// 文字サイズ/位置を求める
			//---------------------------------------------------
			lineStart.Add(0); // 行文字始位置(バイト長)
			lineLength.Add(0); // 行文字数(バイト長)
			// The first column's start, length, break flag and height are seeded here, while
			// lineWidth and charSizes grow on demand inside the loop.
			lineBreak.Add(0);
			lineHeight.Add(0);

			int indent = 0;
			if (sIdnt != 0)
			{
				// The indent is one font height in pixels per indent level; for example, 11 points
				// at 96 dpi and 100 percent zoom gives 14, so sIdnt 2 removes 28 pixels from the
				// wrap height.
				indent = (int)(fontPoint * dpiY * zoom / 100 / 72) * sIdnt;
			}
			// The wrap height is org's vertical extent converted through Tools.Round5 of pageZoom
			// and then by zoom, less the indent; a column that reaches it wraps.
			int maxHeight = (org.Height - org.Y) * 100 / Tools.Round5(pageZoom * 100, 96);
			maxHeight = maxHeight * zoom / 100 - indent;
			int columnHeight = 0;
			int offsetX = 0;
			int textIndex = 0;
			// Only the first count runs are joined, and each '\f' marks where the next run's
			// attributes take effect in every pass.
			text = textInfo[textIndex].text;
			for (textIndex = 1; textIndex < count; textIndex++)
			{
				text += '\f';
				text += textInfo[textIndex].text;
			}
			point = fontPoint;
			if (((fontStyle & 0x08) != 0) || ((fontStyle & 0x10) != 0))
			{
				// 上付き下付きの場合
				// エクセルが1/2から2/3程度に縮小
				point = point * 2 / 3;
			}
			style = FontStyle.Regular;
			if ((fontStyle & 0x01) != 0)
				style |= FontStyle.Bold;
			if ((fontStyle & 0x02) != 0)
				style |= FontStyle.Italic;
			if ((fontStyle & 0x04) != 0)
				style |= FontStyle.Strikeout;
			// The first font was sized with pageZoom for the digit metrics only; measuring uses
			// zoom, so the font is rebuilt here.
			font.Dispose();
			fontSize = (int)(dpiX * zoom / 100 * point / 72);
			font = GetFontObject(fontName, (fontSize > 0 ? fontSize : 1), style, GraphicsUnit.Pixel, (half ? (byte)128 : (byte)0));

			textIndex = 0;
			for (index = 0; index < text.Length; index++)
			{
				// A size list is opened for each new column before its first measured character.
				if (lineCount == charSizes.Count)
				{
					charSizes.Add(new List<Size>());
				}
				charAtPosition = text[index];
				switch (charAtPosition)
				{
					// These control characters take no space and are dropped before measuring.
					case '\u0002':
						continue;

					case '\u0003':
						continue;

					case '\u0004':
						continue;

					case '\r':
						continue;

					case '\x0001':
						// This marker sets the horizontal alignment code to 3 unless one is
						// already set.
						alcH = ((alcH != 0) ? alcH : 3);
						continue;

					case '\v':
						// '\v' is followed by a palette index character, so both are skipped; the
						// drawing pass reads that index as the colour.
						index++;
						continue;

					case '\f':
						// リッチテキスト
						if (textInfo.Length <= textIndex + 1)
						{
							continue;
						}
						fontChg = true;
						textIndex++;
						if (!string.IsNullOrEmpty(textInfo[textIndex].fontName))
						{
							fontName = textInfo[textIndex].fontName;
						}
						fontPoint = (textInfo[textIndex].fontPoint != 0 ? textInfo[textIndex].fontPoint : this.fontPoint);
						fontStyle = (textInfo[textIndex].fontStyle != 0 ? textInfo[textIndex].fontStyle : this.fontStyle);
						fontULine = (textInfo[textIndex].fontULine != 0 ? textInfo[textIndex].fontULine : this.fontULine);
						point = fontPoint;
						if (((fontStyle & 0x08) != 0) || ((fontStyle & 0x10) != 0))
						{
							// 上付き下付きの場合
							// エクセルが1/2から2/3程度に縮小
							point = point * 2 / 3;
						}
						style = FontStyle.Regular;
						if ((fontStyle & 0x01) != 0)
							style |= FontStyle.Bold;
						if ((fontStyle & 0x02) != 0)
							style |= FontStyle.Italic;
						if ((fontStyle & 0x04) != 0)
							style |= FontStyle.Strikeout;
						font.Dispose();
						fontSize = (int)(dpiX * zoom / 100 * point / 72);
						font = GetFontObject(fontName, (fontSize > 0 ? fontSize : 1), style, GraphicsUnit.Pixel, (half ? (byte)128 : (byte)0));
						continue;
				}

				// Characters at 0x100 or above, and the backslash, use the font built with 128 as
				// its last argument, and all others use 0. Crossing between the two groups forces
				// a font rebuild.
				if ((charAtPosition >= 0x100) || (charAtPosition == '\\'))
				{
					if (!half)
					{
						fontChg = true;
					}
					half = true;
				}
				else
				{
					if (half)
					{
						fontChg = true;
					}
					half = false;
				}
				// A rebuilt font also needs fresh digit metrics, because digits and zero-size
				// glyphs take their size from them.
				if (fontChg)
				{
					fontChg = false;
					point = fontPoint;
					if (((fontStyle & 0x08) != 0) || ((fontStyle & 0x10) != 0))
					{
						// 上付き下付きの場合
						// エクセルが1/2から2/3程度に縮小
						point = point * 2 / 3;
					}
					style = FontStyle.Regular;
					if ((fontStyle & 0x01) != 0)
						style |= FontStyle.Bold;
					if ((fontStyle & 0x02) != 0)
						style |= FontStyle.Italic;
					if ((fontStyle & 0x04) != 0)
						style |= FontStyle.Strikeout;
					font.Dispose();
					fontSize = (int)(dpiX * zoom / 100 * point / 72);
					font = GetFontObject(fontName, (fontSize > 0 ? fontSize : 1), style, GraphicsUnit.Pixel, (half ? (byte)128 : (byte)0));
					cr[0] = new CharacterRange(0, 10);
					strFormat.SetMeasurableCharacterRanges(cr);
					r = graphics.Graphics.MeasureCharacterRanges("0123456789", font, rect,
						strFormat);
					bounds = r[0].GetBounds(graphics.Graphics);
					foreach (Region region in r)
						region.Dispose();
					r = null;
					digitWidth = (int)bounds.Width / 10;
					digitHeight = (int)bounds.Height;
				}
				Boolean wide = (charAtPosition >= 0x100);

				charLen = 1;
				// Digits share one cell width so numbers line up.
				if ((charAtPosition >= '0') && (charAtPosition <= '9'))
				{
					size.Width = digitWidth;
					size.Height = digitHeight;
				}
				else
				{
					//--------------------------
					// 0-9を除く文書
					//--------------------------
					charText = charAtPosition.ToString();
					// A surrogate pair is measured as one two-char string, and charLen 2 later
					// steps the index past the low surrogate.
					if (Char.IsSurrogate(charAtPosition))
					{
						charText = text.Substring(index, 2);
						charLen = 2;
					}
					cr[0] = new CharacterRange(0, charText.Length);
					strFormat.SetMeasurableCharacterRanges(cr);
					r = graphics.Graphics.MeasureCharacterRanges(charText, font, rect,
						strFormat);
					bounds = r[0].GetBounds(graphics.Graphics);
					foreach (Region region in r)
						region.Dispose();
					r = null;
					// Glyphs that measure zero wide or high borrow the digit cell size.
					size.Width = (((int)bounds.Width == 0) ? digitWidth : ((int)bounds.Width));
					size.Height = (((int)bounds.Height == 0) ? digitHeight : ((int)bounds.Height));
				}
				// Each cell gets 10 percent extra height; for example, 20 becomes 22.
				size.Height = (size.Height * 110 / 100);
				Boolean breakLine = false;
				// Height-based wrapping applies only to these alignment codes or when alcK is set;
				// otherwise only '\n' starts a new column.
				if ((alcH == 5) || (alcH == 7) || (alcV == 3) || (alcV == 4) || (alcK != 0))
				{
					if ((columnHeight + size.Height) >= maxHeight)
					{
						breakLine = true;
					}
				}
				if (charAtPosition == '\n')
				{
					breakLine = true;
				}
				// A column never breaks at its first character, and an overflowing space or
				// ideographic space stays in the current column instead of opening a new one.
				if (!lineTop && breakLine && ((charAtPosition != ' ') && (charAtPosition != '\u3000')))
				{
					if (charAtPosition == '\n')
					{
						// For '\n', the column keeps the newline and is flagged, and the next
						// column starts just after it.
						lineBreak[lineCount] = 1; // 改行フラグ
						index++;
						breakPos = index;
					}
					else if ((text[breakPos] == '\f') && (textIndex > 0))
					{
						textIndex--;
					}
					// Wide characters break right before the overflowing character rather than at
					// the last recorded break point.
					if (wide)
					{
						if (breakable)
						{
							breakPos = index;
						}
					}

					// The column ends at breakPos, and scanning resumes there. The decrement below
					// cancels the loop's increment. For example, "abc def" overflowing at 'f' ends
					// the column after the space (length 4) and restarts at 'd'.
					lineLength[lineCount] = breakPos - lineStart[lineCount];

					index = breakPos;
					lineCount++;
					lineStart.Add(index);
					lineLength.Add(0);
					lineBreak.Add(0);
					lineHeight.Add(0);
					columnHeight = 0;

					index--;
					lineTop = true;
					breakable = false;
					charIndex = 0;
				}
				else
				{
					//----------------------------
					// スペース又は、0-9は文書と
					// みなさない。
					// 2つ以上のスペースの場合は文書とする。
					//----------------------------
					if (!wide)
					{
						if (charAtPosition == ' ')
						{
							if (docCount != 0)
							{
								breakable = true;
							}
							breakPos = index + charLen;
						}
						else
						{
							//	文書と見なす
							docCount++;
						}

						if (!breakable)
						{
							breakPos = index + charLen;
						}

					}
					else
					{
						// Any wide character is a break point, so breakPos moves past it.
						breakable = true;
						breakPos = index + charLen;
					}

					// Column width is the widest cell measured so far in that column.
					if (lineWidth.Count <= lineCount)
					{
						lineWidth.Add(size.Width);
					}
					else if (lineWidth[lineCount] < size.Width)
					{
						lineWidth[lineCount] = size.Width;
					}
					charSizes[lineCount].Add(size);
					charIndex++;
					// A '\n' reached at the top of a column is measured here and then revisited
					// with lineTop false, which sends it through the break branch.
					if (charAtPosition == '\n')
					{
						index--;
					}
					columnHeight += size.Height;
					index += (charLen - 1);
					lineTop = false;
				}
			}

			// The last column ends at the end of the text, and lineCount becomes the number of
			// columns.
			lineLength[lineCount] = index - lineStart[lineCount];
			lineCount++;
			// Font state is reset to run 0, and half and fontChg are set to true so the second
			// pass rebuilds the font at its first visible character.
			half = true;
			fontChg = true;
			fontName = this.fontName;
			fontPoint = this.fontPoint;
			fontStyle = this.fontStyle;
			fontULine = this.fontULine;

			// 初期設定
			textIndex = 0;
			if (!string.IsNullOrEmpty(textInfo[textIndex].fontName))
			{
				fontName = textInfo[textIndex].fontName;
			}
			fontPoint = (textInfo[textIndex].fontPoint != 0 ? textInfo[textIndex].fontPoint : this.fontPoint);
			fontStyle = (textInfo[textIndex].fontStyle != 0 ? textInfo[textIndex].fontStyle : this.fontStyle);
			fontULine = (textInfo[textIndex].fontULine != 0 ? textInfo[textIndex].fontULine : this.fontULine);

			//---------------------------------
			// 文字間隔/行間隔
			// 最小幅/高さを求める
			//---------------------------------
			int minWidth = 0;
			for (index = 0; index < lineCount; index++)
			{
				line = text.Substring(lineStart[index], lineLength[index]);
				if (lineWidth.Count <= index)
				{
					lineWidth.Add(0);
				}
				else
				{
					// The widths from the first pass are discarded; each column's width is rebuilt
					// only from minWidth.
					lineWidth[index] = 0;
				}
				if (lineHeight.Count <= index)
				{
					lineHeight.Add(0);
				}
				else
				{
					lineHeight[index] = 0;
				}
				if (lineExtend.Count <= index)
				{
					lineExtend.Add(0);
				}
				else
				{
					lineExtend[index] = 0;
				}
				if (lineCharCount.Count <= index)
				{
					lineCharCount.Add(0);
				}
				else
				{
					lineCharCount[index] = 0;
				}
				if (line.Length == 0)
				{
					if (lineWidth[index] < minWidth)
					{
						lineWidth[index] = minWidth;
					}
				}
				else
				{
					prevKind = 0;
					charIndex = 0;
					sizeIndex = 0;
					for (; charIndex < lineLength[index]; charIndex++)
					{
						if (charIndex >= line.Length)
						{
							break;
						}
						charAtPosition = line[charIndex];
						switch (charAtPosition)
						{
							case '\u0001':
								continue;

							case '\u0002':
								continue;

							case '\u0004':
								continue;

							case '\u0003':
								continue;

							case '\r':
								continue;

							// The second pass also follows run changes so fonts and colours match
							// each column's text.
							case '\f':
								// リッチテキスト
								// 文字の長さ制限用の横幅計算で使用
								if (textInfo.Length <= textIndex + 1)
								{
									continue;
								}
								fontChg = true;
								textIndex++;
								if (!string.IsNullOrEmpty(textInfo[textIndex].fontName))
								{
									fontName = textInfo[textIndex].fontName;
								}
								fontPoint = (textInfo[textIndex].fontPoint != 0 ? textInfo[textIndex].fontPoint : this.fontPoint);
								fontStyle = (textInfo[textIndex].fontStyle != 0 ? textInfo[textIndex].fontStyle : this.fontStyle);
								fontULine = (textInfo[textIndex].fontULine != 0 ? textInfo[textIndex].fontULine : this.fontULine);
								if (textInfo[textIndex].textColor != Color.Empty)
								{
									color = textInfo[textIndex].textColor;
								}
								else
								{
									color = document.GetPalette((short)textInfo[textIndex].fontColor);
								}
								continue;

							case '\v':
								charIndex++;
								continue;
						}

						if ((charAtPosition >= 0x100) || (charAtPosition == '\\'))
						{
							if (!half)
							{
								fontChg = true;
							}
							half = true;
						}
						else
						{
							if (half)
							{
								fontChg = true;
							}
							half = false;
						}

						// GetAngle decides each character's rotation, and a change in angle forces
						// a font rebuild.
						if (angle != GetAngle(charAtPosition.ToString()))
						{
							angle = GetAngle(charAtPosition.ToString());
							fontChg = true;
						}
						if (fontChg)
						{
							fontChg = false;
							point = fontPoint;
							// In this pass, the super- and subscript bits halve the point size.
							if (((fontStyle & 0x08) != 0) || ((fontStyle & 0x10) != 0))
							{
								point = point / 2;
							}
							style = FontStyle.Regular;
							if ((fontStyle & 0x01) != 0)
								style |= FontStyle.Bold;
							if ((fontStyle & 0x02) != 0)
								style |= FontStyle.Italic;
							if ((fontStyle & 0x04) != 0)
								style |= FontStyle.Strikeout;
							font.Dispose();
							fontSize = (int)(dpiX * zoom / 100 * point / 72);
							font = GetFontObject(fontName, (fontSize > 0 ? fontSize : 1), style, GraphicsUnit.Pixel, (half ? (byte)128 : (byte)0));

							// Width and half the X offset of "■" become the column's minimum width
							// and the horizontal glyph offset used when drawing.
							cr[0] = new CharacterRange(0, 1);
							strFormat.SetMeasurableCharacterRanges(cr);
							r = graphics.Graphics.MeasureCharacterRanges("■", font,
										rect,
										strFormat);
							bounds = r[0].GetBounds(graphics.Graphics);
							foreach (Region region in r)
								region.Dispose();
							r = null;
							minWidth = (int)bounds.Width;
							offsetX = (int)(bounds.X / 2);
						}
						// If the first pass stored fewer sizes than this column needs, the "■"
						// bounds fill the gap.
						List<Size> lineSizes = charSizes[index];
						if (lineSizes.Count <= sizeIndex)
						{
							lineSizes.Add(new Size((int)bounds.Width,
											  (int)bounds.Height));
						}
						Size charSize = lineSizes[sizeIndex];

						if (charAtPosition != '\n')
						{
							// With alcK set, a space or ideographic space that would push the
							// column past the wrap height adds no height.
							if (!((maxHeight < (lineHeight[index] + charSize.Height)) && (alcK != 0)
							    && ((charAtPosition == ' ') || (charAtPosition == '\u3000'))))
							{
								lineHeight[index] = lineHeight[index] + charSize.Height;
							}
						}
						if (lineWidth[index] < minWidth)
						{
							lineWidth[index] = minWidth;
						}
						charLen = 1;
						// prevKind becomes 2 for a character above 0x100 that is not first in the
						// column, and charLen is always 1 here. As a result, lineExtend counts
						// those characters; for example, a column of three such characters gets 2.
						if ((charIndex != 0) && (charAtPosition > 0x100))
						{
							prevKind = 2;
						}
						lineCharCount[index] = lineCharCount[index] + 1;
						if ((((prevKind == 1) && (charLen == 2)) || ((prevKind == 2) && (charLen == 2))) ||
						    ((prevKind == 2) && (charLen == 1)))
						{
							lineExtend[index] = lineExtend[index] + 1;
						}
						prevKind = charLen;
						index += (charLen - 1);
						sizeIndex++;
					}
				}
			}

			// Total block width is the column widths plus one gap between neighbours; for example,
			// three columns of 20 with a gap of 6 give 72.
			int posX = 0;
			int posY = 0;
			int textWidth = 0;
			for (index = 0; index < lineCount; index++)
			{
				textWidth += lineWidth[index];
			}
			if (lineCount > 1)
			{
				textWidth += space * (lineCount - 1);
			}
			//--
			//----- 表示開始
			half = true;
			// Font, run index and colour are reset to run 0 again before drawing.
			fontChg = true;

			fontName = this.fontName;
			fontPoint = this.fontPoint;
			fontStyle = this.fontStyle;
			fontULine = this.fontULine;

			// 初期値
			textIndex = 0;
			if (!string.IsNullOrEmpty(textInfo[textIndex].fontName))
			{
				fontName = textInfo[textIndex].fontName;
			}
			fontPoint = (textInfo[textIndex].fontPoint != 0 ? textInfo[textIndex].fontPoint : this.fontPoint);
			fontStyle = (textInfo[textIndex].fontStyle != 0 ? textInfo[textIndex].fontStyle : this.fontStyle);
			fontULine = (textInfo[textIndex].fontULine != 0 ? textInfo[textIndex].fontULine : this.fontULine);

			if (textInfo[textIndex].textColor != Color.Empty)
			{
				color = textInfo[textIndex].textColor;
			}
			else
			{
				color = document.GetPalette((short)textInfo[textIndex].fontColor);
			}

			//-------------------------------
			// 縦方向で詰めて表示を行う場合
			//-------------------------------
			int scale = 1000;
			// Shrink-to-fit applies only without alcK, and scale is in thousandths; for example, a
			// wrap height of 300 and a tallest column of 400 give 750, so all sizes become 75
			// percent.
			if ((alcK == 0) && (fSFit != 0))
			{
				int maxLineHeight = 0;
				for (index = 0; index < lineCount; index++)
				{
					if (maxLineHeight < lineHeight[index])
					{
						maxLineHeight = lineHeight[index];
					}
				}
				if (maxHeight < maxLineHeight)
				{
					fontChg = true;

					scale = (maxHeight * 1000) / maxLineHeight;
				}
			}
			//----------------
			// 文字出力
			//----------------
			for (index = 0; index < lineCount; index++)
			{
				line = text.Substring(lineStart[index], lineLength[index]);
				//---------------------------------
				// 行間を設定する
				//---------------------------------
				if (index > 0)
				{
					posY += (lineHeight[index - 1] * scale) / 1000 +
					        Tools.Round9(5*dpiY*zoom/100, 300);
				}
				if (line.Length != 0)
				{
					//------------------------
					// 縦方向/X位置を求める
					//------------------------
					int lineHeightScaled = (lineHeight[index]*scale)/1000;
					// Each alignment case adds the widths and gaps of all later columns, so column
					// 0 is drawn rightmost. Codes not listed leave posX at rc.X - offsetX.
					posX = rc.X - offsetX;
					//------------------------------
					// 横方向の表示位置を求める
					//------------------------------
					switch (alcH)
					{
						case 0:
						case 2:
							// Codes 0 and 2 centre the block in the free width.
							posX += (rc.Width - rc.X - textWidth)/2;
							for (charIndex = index + 1; charIndex < lineCount; charIndex++)
							{
								posX += lineWidth[charIndex] + space;
							}
							break;

						case 1:
							for (charIndex = index + 1; charIndex < lineCount; charIndex++)
							{
								posX += lineWidth[charIndex] + space;
							}
							break;

						case 3:
							// Code 3 places the block's right end at rc.Width.
							posX = rc.Width - textWidth - offsetX;
							for (charIndex = index + 1; charIndex < lineCount; charIndex++)
							{
								posX += lineWidth[charIndex] + space;
							}
							break;

						case 5:
							if (lineCount == 1)
							{
								posX = rc.Width - textWidth - offsetX;
								for (charIndex = index + 1; charIndex < lineCount; charIndex++)
								{
									posX += lineWidth[charIndex] + space;
								}
							}
							else
							{
								for (charIndex = index + 1; charIndex < lineCount; charIndex++)
								{
									posX += lineWidth[charIndex] + space;
								}
								// With several columns, codes 5 and 7 spread the free width.
								// Column k gets slack times (lineCount - k - 1) over (lineCount -
								// 1); for example, slack 30 over three columns gives 30, 15 and 0.
								posX += ((rc.Width - rc.X - textWidth) * (lineCount - index - 1)) /
								      (((lineCount > 1) ? (lineCount - 1) : 1));
							}
							break;

						case 7:
							if (lineCount == 1)
							{
								posX += (rc.Width - rc.X - textWidth) / 2;
								for (charIndex = index + 1; charIndex < lineCount; charIndex++)
								{
									posX += lineWidth[charIndex] + space;
								}
							}
							else
							{
								for (charIndex = index + 1; charIndex < lineCount; charIndex++)
								{
									posX += lineWidth[charIndex] + space;
								}
								posX += ((rc.Width - rc.X - textWidth) * (lineCount - index - 1)) /
								      (((lineCount > 1) ? (lineCount - 1) : 1));
							}
							break;
					}
					//------------------------
					// 縦方向の表示位置を求める
					//------------------------
					posY = rc.Y;
					// alcV 1 centres the scaled column and 2 bottom-aligns it. Code 4 centres only
					// single-character columns, using the unscaled height, and any other value
					// starts at rc.Y.
					switch (alcV)
					{
						case 1:
							posY += (((rc.Height - rc.Y) - lineHeightScaled)/2);
							break;

						case 2:
							posY = rc.Height - lineHeightScaled;
							break;

						case 4:
							if (lineCharCount[index] == 1)
							{
								posY += (((rc.Height - rc.Y) - lineHeight[index])/2);
							}
							break;
					}
					//-------------------------------------
					bool skip = false;
					int centerX = 0;
					int offsetY = 0;
					Point[] pt = new Point[2];
					// int.MaxValue in the underline points means no underline segment has started;
					// a font change resets them.
					pt[1].Y = pt[1].X = pt[0].Y = pt[0].X = int.MaxValue;
					int penWidth = lineWidth[index]*110;
					sizeIndex = 0;
					for (charIndex = 0; charIndex < lineLength[index]; charIndex++)
					{
						if (charIndex >= line.Length)
						{
							break;
						}
						charAtPosition = line[charIndex];
						switch (charAtPosition)
						{
							case '\u0001':
								continue;

							case '\u0002':
								continue;

							case '\u0004':
								continue;

							case '\r':
								continue;

							case '\u0003':
								skip = true;
								continue;

							case '\v':
								// The character after '\v' is a palette index that becomes the
								// colour, and it is not drawn.
								if (line.Length <= (charIndex + 1))
								{
									continue;
								}
								color = document.GetPalette((short) (line[charIndex + 1]));
								charIndex++;
								continue;

							case '\f':
								// リッチテキスト
								if (textInfo.Length <= textIndex + 1)
								{
									continue;
								}
								fontChg = true;
								textIndex++;
								if (!string.IsNullOrEmpty(textInfo[textIndex].fontName))
								{
									fontName = textInfo[textIndex].fontName;
								}
								fontPoint = (textInfo[textIndex].fontPoint != 0 ? textInfo[textIndex].fontPoint : this.fontPoint);
								fontStyle = (textInfo[textIndex].fontStyle != 0
									? textInfo[textIndex].fontStyle
									: this.fontStyle);
								fontULine = (textInfo[textIndex].fontULine != 0
									? textInfo[textIndex].fontULine
									: this.fontULine);
								if (textInfo[textIndex].textColor != Color.Empty)
								{
									color = textInfo[textIndex].textColor;
								}
								else
								{
									color = document.GetPalette((short)textInfo[textIndex].fontColor);
								}
								continue;
						}

						//------------------
						// フォント変更
						//----------------

						if ((charAtPosition >= 0x100) || (charAtPosition == '\\'))
						{
							if (!half)
							{
								fontChg = true;
							}
							half = true;
						}
						else
						{
							if (half)
							{
								fontChg = true;
							}
							half = false;
						}

						if (angle != GetAngle(charAtPosition.ToString()))
						{
							angle = GetAngle(charAtPosition.ToString());
							fontChg = true;
						}

						if (fontChg)
						{
							pt[1].Y = pt[1].X = pt[0].Y = pt[0].X = int.MaxValue;
							fontChg = false;
							point = fontPoint;
							if (((fontStyle & 0x08) != 0) || ((fontStyle & 0x10) != 0))
							{
								point = (point*2)/3;
							}
							style = FontStyle.Regular;
							if ((fontStyle & 0x01) != 0)
								style |= FontStyle.Bold;
							if ((fontStyle & 0x02) != 0)
								style |= FontStyle.Italic;
							if ((fontStyle & 0x04) != 0)
								style |= FontStyle.Strikeout;
							font.Dispose();
							// The drawing font uses dpiY and the shrink scale, so glyphs match the
							// scaled cell heights.
							fontSize = (int)(dpiY * zoom / 100 * point / 72 * scale / 1000.0);
							font = GetFontObject(fontName, (fontSize > 0 ? fontSize : 1), style, GraphicsUnit.Pixel, (half ? (byte)128 : (byte)0));

						}
						//----------------------
						// 文字列/位置算出/出力
						//----------------------
						charLen = 1;
						// セルの幅/高さを求める
						//--

						List<Size> cellSizes = charSizes[index];
						// Cells are read back by sizeIndex in the same order the first pass stored
						// them for this column.
						Size cellSize = cellSizes[sizeIndex];
						size.Width = (cellSize.Width*scale)/1000;
						size.Height = (cellSize.Height*scale)/1000;

						if (!skip)
						{
							//------------------
							// クリッピング領域
							//------------------
							Region oldClip = graphics.Graphics.Clip;
							// The clip corners become an inclusive region, which is intersected
							// with the current clip and then restored after the glyph.
							Region newClip = new Region(new Rectangle(clip.X, clip.Y, (clip.Width - clip.X + 1), (clip.Height - clip.Y + 1)));

							//----------------
							// 中心位置で表示
							//----------------
							centerX = (lineWidth[index] - cellSize.Width) / 2 * scale / 1000;
							centerX = centerX + GetOffset(charAtPosition.ToString(), size).Width;

							offsetY = GetOffset(charAtPosition.ToString(), size).Height;
							// Rotated glyphs replace the centring with a fraction of the scaled
							// height: 85 percent for PDF output and 105 percent otherwise.
							if (angle != 0)
							{
								if (graphics.GraphicsMode == GraphicsMode.Pdf)
								{
									centerX = (size.Height * 85) / 100;
								}
								else
								{
									centerX = (size.Height * 105) / 100;
								}
							}
							int drawX = posX + centerX;
							int drawY = posY + offsetY;
							newClip.Intersect(oldClip);
							graphics.SetClip(newClip, CombineMode.Replace);
							newClip.Dispose();
							int rotateX = 0;
							int rotateY = 0;
							Point origin = new Point(drawX, drawY);
							// The current transform is saved and restored after drawing. The
							// rotation about the glyph origin replaces the current transform
							// rather than adding to it.
							Matrix matrix = graphics.Transform;
							if (angle != 0)
							{
								Matrix rotate = new Matrix();
								rotate.RotateAt(angle, origin, MatrixOrder.Prepend);
								graphics.Transform = rotate;
								rotate.Dispose();
								// 角度変更
								rotateX = (int)(
											 (offset.X *
											  System.Math.Cos(-angle*dblPai/180.0)) -
											 (offset.Y *
											  System.Math.Sin(-angle*dblPai/180.0))
										 );
								rotateY = (int)(
											 (offset.X *
											  System.Math.Sin(-angle*dblPai/180.0)) +
											 (offset.Y *
											  System.Math.Cos(-angle*dblPai/180.0))
										 );
							}
							Font drawFont = font;
							// PDF output takes point sizes, so pixels are converted back; for
							// example, 14 pixels at 96 dpi gives 10 points. This extra font is
							// disposed after drawing.
							if (graphics.GraphicsMode == GraphicsMode.Pdf)
							{
								// ポイント設定
								fontSize = (int) (font.Size*72/dpiY);
								drawFont = GetFontObject(font.Name,(fontSize > 0 ? fontSize : 1),font.Style);
							}

							// フォントの文字列のセル分だけ切出
							string str = line.Substring(charIndex, 1);
							// For a surrogate pair, both halves are drawn together, and charIndex
							// steps past the low surrogate.
							if (Char.IsSurrogate(charAtPosition))
							{
								// 高位と低位をあわせて文字とする
								str = line.Substring(charIndex++, 2);
							}
							SolidBrush brush = new SolidBrush(color);
							if (angle != 0)
							{
								// When rotated, the layout box swaps the remaining clip height and
								// width.
								graphics.DrawString(str, drawFont,
									 brush,
									new RectangleF((drawX + rotateX), (drawY + rotateY),
									               (clip.Height - (posY + offsetY)),
									               (clip.Width - posX)));
							}
							else
							{
								RectangleF drawRect = new RectangleF((drawX + rotateX), (drawY + rotateY),
									(clip.Width - (posX + centerX)),
									(clip.Height - (posY + offsetY)));
								// The box's width and height are replaced by its left and top plus
								// the scaled cell size.
								drawRect.Width = drawRect.X + size.Width;
								drawRect.Height = drawRect.Y + size.Height;
								graphics.DrawString(str, drawFont, brush, drawRect);
							}
							brush.Dispose();
							if (drawFont != font)
							{
								drawFont.Dispose();
							}

							// The underline is a vertical segment at the column's right edge,
							// spanning this glyph's height and chained to the previous segment.
							// Underline value 2 uses twice the pen width and style 0x21.
							if (fontULine != 0)
							{
								// 下線
								if (pt[0].X == int.MaxValue)
								{
									pt[0] = new Point(posX + (lineWidth[index]*scale)/1000, posY);
								}
								pt[1] = new Point(pt[0].X, posY + size.Height);
								if (fontULine == 2)
								{
								    PolylineEx(pt, 2, penWidth * 2, 0x21, color,
								               System.Drawing.Color.White, null);
								}
								else
								{
								    PolylineEx(pt, 2, penWidth, 1, color, System.Drawing.Color.White, null);
								}
								pt[0] = pt[1];
							}
							if (angle != 0)
							{
								graphics.Transform = matrix;
							}
							matrix.Dispose();
							graphics.ResetClip(oldClip, CombineMode.Replace);
							oldClip.Dispose();
						}
						// Each character, drawn or skipped, moves the pen down by its scaled cell
						// height.
						sizeIndex++;
						posY += size.Height;
						index += (charLen - 1);

						//---------------------
						// 上下中心の場合は
						// 拡張された高さに
						// 　合わせて表示位置
						// 作成
						//---------------------
						if (alcV == 3)
						{
							if (charLen == 2 || charAtPosition >= 0x100)
							{
								// 次カラム出力時、行処理と判断した時
								if (index != (lineCount - 1) && lineBreak[index] == 0)
								{
									// 拡張された空間だけ表示位置を下にずらす
									posY += (((rc.Height - rc.Y) - lineHeightScaled) /
									        ((lineExtend[index] <= 0 ? 1 : lineExtend[index])));
								}
							}
						}
						// Vertical alignment 4 stretches the same way in every column, including
						// ones ended by '\n'.
						if (alcV == 4)
						{
							if (charLen == 2 || charAtPosition >= 0x100)
							{
								// 拡張された高さ分表示位置を下にずらす
								posY +=
									(((rc.Height - rc.Y) - lineHeightScaled) /
									((lineExtend[index] <= 0 ? 1 : lineExtend[index])));
							}
						}

						skip = false;
					}
				}
			}
			// Only the final font is left to release; each earlier one was disposed before it was
			// replaced.
			font.Dispose();
		}
	}
}

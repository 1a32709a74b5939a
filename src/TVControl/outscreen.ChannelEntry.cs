/*
 * Draws one timed row of a list and decompresses DEFLATE data while reporting progress. A
 * ChannelEntry splits its bytes into a time label and text, sizes itself in whole lines, and
 * caches its rendering in a bitmap that also shades how much of its time span has elapsed. Inflate
 * decodes through a shared bit cursor (InflatePos, BitBuffer, BitCount) that ReadBits and
 * DecodeSymbol both advance, so their calls must follow stream order. Each decoded block advances
 * the progress bar through SetStatusText.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Djaz.Components;
using Microsoft.Drawing;
using System.Text;
using App.Menus;

namespace TVControl
{
	public partial class outscreen : Form
	{
		/// <summary>
		/// Row whose height is a whole number of text lines; after the first paint call its drawing
		/// is cached in grd.
		/// </summary>
		private class ChannelEntry : Component
		{
			public bool isFavorite;
			public bool hasReminder;
			public int[] Code;
			private int backColor;
			private byte[] timeBytes;
			public byte[] TextBytes;
			public byte[] Description;
			private int labelWidth;
			private int lineCount;
			private int spacing;
			private Graphics graphics;
			private int iconHeight;
			private int progressPercent;
			private bool inRange;

			public ChannelEntry(byte[][] entryParts, int backgroundColor, bool isFocusable)
			{
				Initialize(entryParts, backgroundColor, isFocusable, false, false, null);
			}

			public ChannelEntry(byte[][] entryParts, int backgroundColor, bool isFocusable, bool _favorite, bool _reminder, int[] _code)
			{
				Initialize(entryParts, backgroundColor, isFocusable, _favorite, _reminder, _code);
			}

			private void Initialize(byte[][] entryParts, int backgroundColor, bool isFocusable, bool _favorite, bool _reminder, int[] _code)
			{
				type = LINE;
				Description = entryParts[1];
				backColor = backgroundColor;
				focusable = isFocusable;
				isFavorite = _favorite;
				hasReminder = _reminder;
				Code = _code;

				int length = entryParts[0].Length;

				// entryParts[0] holds five time bytes, one skipped byte, then the text, so it must
				// be at least six bytes long; e.g. 12 bytes give 5 time bytes and 6 text bytes.
				timeBytes = new byte[5];
				Array.Copy(entryParts[0], 0, timeBytes, 0, 5);
				TextBytes = new byte[length - 6];
				Array.Copy(entryParts[0], 6, TextBytes, 0, length - 6);

				labelWidth = getStringWidth(ResourceLoader.LoadEmbeddedString(10820));
				spacing = getStringWidth(ResourceLoader.LoadEmbeddedString(10836)) / 3;

				// Reserves room for the icons drawn before the text: 10 pixels for the description
				// icon and 11 each for favourite and reminder.
				int offset = 0;
				if (HasDescription())
				{
					offset += 10;
				}
				if (_favorite)
				{
					offset += 11;
				}
				if (_reminder)
				{
					offset += 11;
				}
				iconHeight = outscreen.anons_icon.Height;
				// Lines needed are the total width divided by the space right of the label, plus
				// one; e.g. text 300, offset 21, spacing 4, SH 240 and labelWidth 50 give 325 /
				// 187 = 1, so 2 lines.
				lineCount = (getStringWidth(TextBytes) + offset + spacing) / (SH - labelWidth - 3) + 1;
				setLineHeight(lineCount);

				int time = outscreen.GetCurrentSearchTime();
				// The elapsed share is computed only when a code is given and its element 3 is
				// zero or equals element 0; elements 2 and 4 bound the span on the same scale as
				// the search time.
				if (_code != null && (_code[3] == 0 || _code[0] == _code[3]))
				{
					// E.g. element 2 = 600, element 4 = 660 and time 630 give 30 * 100 / 60 = 50;
					// integer division truncates toward zero.
					progressPercent = (time-_code[2])*100/(_code[4]-_code[2]);
					// Before the span the value is negative, and at or after its end it is 100 or
					// more, so both cases leave inRange false.
					inRange = (progressPercent > -1 && progressPercent < 100);
				}
			}

			public override void paint(Graphics g)
			{
				// The bitmap is built once and reused; later calls only draw it at screenY, so a
				// change shows only after grd is cleared.
				if (grd == null)
				{
					grd = new Bitmap(outscreen.realSH, height, PixelFormat.Format32bppRgb);
					
					this.graphics = Graphics.FromImage(grd);
					this.graphics.Clear(Color.White);

					int progressW;
					// Focused rows get a gradient background and no progress fill; unfocused rows
					// get backColor plus a fill proportional to progressPercent.
					if (isFocusOwner() && PaintFocus)// focus
					{
						//bg
						GraphicsExtension.FillGradientRectangle(this.graphics, 1, 0, outscreen.realSH - 2, height, 13557758, 9613025, FillDirection.Vertical);
					}
					else // unfocused
					{	
						//bg
						drawBrush = new SolidBrush(Color.FromArgb(backColor));
						this.graphics.FillRectangle(drawBrush, 1, 0, SH - 2, height);

						// E.g. 50 percent with SH 240 and labelWidth 40 fills 100 pixels, starting
						// at the label's right edge.
						if (inRange)
						{						
							//progress
							progressW = progressPercent * (SH - labelWidth) / 100;
							GraphicsExtension.FillGradientRectangle(this.graphics, labelWidth, 0, progressW, height, 14020573, 11653301, FillDirection.Vertical);
						}
					}
					
					if (inRange)
					{
						//channel region
						GraphicsExtension.FillGradientRectangle(this.graphics, 1, 0, labelWidth - 1, height, 15585009, 12753352, FillDirection.Vertical);
					}

					//context
					int topBase = height/lineCount/2;
					// topBase is half the height of one line, so text and icons are centred on the
					// first line; one pixel is added when topBase is even and there are several
					// lines.
					int topHAdj = topBase - CharHeight/2 + ((((topBase%2)==0 && lineCount>1)	? 	1 	:  0));
					int topIAdj = topBase - iconHeight/2 + ((((topBase%2)==0 && lineCount>1)	? 	1 	:  0));

					//channel
					setClip(1, 0, labelWidth, height);
					drawBrush = new SolidBrush(Color.FromArgb(Style.MAIN_DIG_TEXT_COLOR));
					outscreen.font.drawString(this.graphics, timeBytes, 2, topHAdj, true, drawBrush, 0);

					//icons
					int offset = 0;
					// Icons are placed left to right after the label, each advancing offset by
					// iconHeight + 2, so the text starts after the last one.
					if (HasDescription())
					{
						GraphicsExtension.DrawImageTransparent(this.graphics, outscreen.anons_icon, offset + labelWidth + 2, topIAdj);
						offset += iconHeight + 2;
					}
					if (isFavorite)
					{
						GraphicsExtension.DrawImageTransparent(this.graphics, outscreen.favorite_icon, offset + labelWidth + 2, topIAdj);
						offset += iconHeight + 2;
					}
					if (hasReminder)
					{
						GraphicsExtension.DrawImageTransparent(this.graphics, outscreen.reminder_icon, offset + labelWidth + 1, topIAdj);
						offset += iconHeight + 2;
					}
					
					//production
					setClip(labelWidth + 1, 0, outscreen.realSH - labelWidth - ScroolBarWidth - 3, height);
					drawBrush = new SolidBrush(Color.FromArgb(Style.MAIN_TEXT_COLOR));
					outscreen.font.drawString(this.graphics, TextBytes, offset + labelWidth + spacing, topHAdj, true, drawBrush, offset);

					// The clip is widened again to the full row and VS height, so later drawing is
					// not limited to the text column.
					setClip(0, 0, outscreen.realSH, VS);
				}
				g.DrawImage(grd, 0, screenY);
			}

			public bool HasDescription()
			{
				return Description != null;
			}

			/// <summary>
			/// Returns false for every key, so the row never reports a key as handled.
			/// </summary>
			public override bool keyPressed(int keyCode)
			{
				return false;
			}

			public override int pointerReleased(int x, int y)
			{
				// A release counts (1) only strictly inside the row and only when the row already
				// owns focus and paints it; releasing on an unfocused row returns -1.
				if (focusable && y > screenY && y < screenY + height && x > 0 && x < SH && isVisible && isFocusOwner() && PaintFocus)
				{
					return 1;
				}
				return -1;
			}

			public override int pointerPressed(int x, int y)
			{
				// A press strictly inside a visible, focusable row returns 2, whether or not it
				// has focus; anything else returns -1.
				if (focusable && y > screenY && y < screenY + height && x > 0 && x < SH && isVisible)
				{
					return 2;
				}
				return -1;
			}
		}

		public static int WINDOWS_PLATFORM = 0;
		public static int LEFT_SOFT_KEY = 1024;
		public static int RIGHT_SOFT_KEY = 2048;
		public static int JOY_KEY = 8;
		public static int UP_KEY = 1;
		public static int DOWN_KEY = 6;
		public static int LEFT_KEY = 2;
		public static int RIGHT_KEY = 5;
		public static int CLEAR_KEY = -8;
		public static int KEY_POUND = 200;
		public static int KEY_STAR = 210;
		public static int KEY_NUM0 = 100;
		public static int KEY_NUM1 = 110;
		public static int KEY_NUM2 = 120;
		public static int KEY_NUM3 = 130;
		public static int KEY_NUM4 = 140;
		public static int KEY_NUM5 = 150;
		public static int KEY_NUM6 = 160;
		public static int KEY_NUM7 = 170;
		public static int KEY_NUM8 = 180;
		public static int KEY_NUM9 = 190;

		public static string[] search_memory = null;

		/// <summary>
		/// Decodes a stream behind a header whose flags byte selects optional fields to skip; the
		/// last four bytes give the output size, so the buffer is allocated once.
		/// </summary>
		private byte[] Inflate(byte[] ubyte)
		{
				InflatePos = BitCount = (BitBuffer = 0);

				// When the first two bytes match this value, the next byte is skipped as well; the
				// flags are then read from the byte after that.
				if (ReadBits(ubyte, 16) == 35615)
				{
						ReadBits(ubyte, 8);
				}
				int nextSkip = ReadBits(ubyte, 8);

				// Skips six fixed header bytes that are not used before the optional fields.
				InflatePos += 6;
				if ((nextSkip & FlagExtra) != 0)
				{
						InflatePos += ReadBits(ubyte, 16);
				}

				// Name and comment fields are zero-terminated, and each scan leaves the cursor
				// just past its terminating zero.
				if ((nextSkip & FlagName) != 0)
				{
						while (ubyte[InflatePos++] != 0);
				}

				if ((nextSkip & FlagComment) != 0)
				{
						while (ubyte[InflatePos++] != 0);
				}

				if ((nextSkip & FlagHeaderCrc) != 0)
				{
						InflatePos += 2;
				}
				int sourceIndex = InflatePos;
				// The size is little-endian: the low and high 16-bit halves are read and combined.
				InflatePos = ubyte.Length - 4;

				byte[] buf = new byte[ ReadBits(ubyte, 16) | ReadBits(ubyte, 16) << 16];

				int bytePos = 0;
				// Decoding resumes at the first compressed byte with BitCount at 0, because every
				// header read consumed whole bytes.
				InflatePos = sourceIndex;
				int bfinal = 0;
				int ftype = 0;
				do
				{
						// Each block starts with a last-block bit and a two-bit type, and the loop
						// ends after the block whose last bit is 1.
						bfinal = ReadBits(ubyte, 1);
						ftype = ReadBits(ubyte, 2);

						// Advances the progress value by one step per block, repaints and pumps
						// pending UI messages.
						SetStatusText(null);
						if (ftype == StoredBlockType)
						{
								// A stored block is byte-aligned, so leftover bits are dropped;
								// the two-byte complement after its length is skipped.
								BitCount = 0;
								int byteCount = ReadBits(ubyte, 16);
								InflatePos += 2;
								Array.Copy(ubyte, InflatePos, buf, bytePos, byteCount);
								InflatePos += byteCount;
								bytePos += byteCount;
						}
						else
						{
								int[] tree; // 所有字母的霍夫曼树
								int[] distree; // 距离的霍夫曼树
								if (ftype == DynamicBlockType) // dynamic compress
								{
										// Header counts give 257 to 288 literal/length codes, 1 to
										// 32 distance codes and 4 to 19 code-length codes; the
										// 3-bit lengths of the last group arrive in
										// CodeLengthOrder's order.
										int huffLiteral = ReadBits(ubyte, 5) + 257;
										int huffDist = ReadBits(ubyte, 5) + 1;
										int huffLen = ReadBits(ubyte, 4) + 4;
										byte[] huffmanPath = new byte[MaxCodeLengthCode + 1];

										for (int i = 0; i < huffLen; i++)
										{
												huffmanPath[CodeLengthOrder[i]] = (byte)ReadBits(ubyte, 3);
										}

										int[] huffTree = BuildHuffmanTable(huffmanPath, MaxCodeLengthCode);

										// Both length arrays are decoded with the code-length
										// tree; the domain passed is the highest symbol index.
										tree = BuildHuffmanTable(ReadCodeLengths(ubyte, huffTree, huffLiteral), huffLiteral - 1);
										distree = BuildHuffmanTable(ReadCodeLengths(ubyte, huffTree, huffDist), huffDist - 1);
								}
								else // static huffman
								{
										// Fixed codes: symbols 0-143 use 8 bits, 144-255 nine,
										// 256-279 seven and 280-287 eight, and every distance code
										// uses 5 bits.
										byte[] allPath = new byte[MaxLiteralCode + 1];
										for (int i = 0; i < 144; i++)
										{
												allPath[i] = 8;
										}
										for (int i = 144; i < 256; i++)
										{
												allPath[i] = 9;
										}
										for (int i = 256; i < 280; i++)
										{
												allPath[i] = 7;
										}
										for (int i = 280; i < 288; i++)
										{
												allPath[i] = 8;
										}

										byte[] distancePath = new byte[MaxDistanceCode + 1];


										for (int i = 0; i < distancePath.Length; i++)
										{
												distancePath[i] = 5;
										}

										tree = BuildHuffmanTable(allPath, MaxLiteralCode);
										distree = BuildHuffmanTable(distancePath, MaxDistanceCode);
								}

								int varHuff;
								int huffExtratBits = 0;
								int huffNextBits = 0;
								
								// Symbols below EndOfBlock are literal bytes; symbols above it
								// give a base length plus extra bits, followed by a distance
								// symbol with its own extra bits.
								while ((varHuff = DecodeSymbol(ubyte, tree)) != EndOfBlock)
								{
										if (varHuff > EndOfBlock)
										{
												varHuff -= 257; // huff value
												int huffLen = LengthBase[varHuff];

												if ((huffExtratBits = LengthExtraBits[varHuff]) > 0)
												{
														huffLen += ReadBits(ubyte, huffExtratBits);
												}

												varHuff = DecodeSymbol(ubyte, distree); //dist value
												int offSet = DistanceBase[varHuff];

												if ((huffNextBits = DistanceExtraBits[varHuff]) > 0)
												{
														offSet += ReadBits(ubyte, huffNextBits);
												}

												// Copying offSet bytes and then doubling offSet
												// keeps source and destination apart even when the
												// length exceeds the distance; e.g. distance 1 and
												// length 5 copy 1, 2, then the remaining 2 bytes,
												// repeating the last byte five times.
												int copyPos = bytePos - offSet;
												for (; offSet < huffLen; huffLen -= offSet, offSet <<= 1)
												{
														Array.Copy(buf, copyPos, buf, bytePos, offSet);
														bytePos += offSet;
												}
												Array.Copy(buf, copyPos, buf, bytePos, huffLen);
												bytePos += huffLen;
										}
										else
										{
												buf[bytePos++] = (byte)varHuff;
										}
								}
						}
				} while (bfinal == 0);
				return buf;
		}

		/// <summary>
		/// Reads nextBits bits, least significant first; BitCount counts the bits of BitBuffer
		/// already used, and 0 means the next byte must be fetched. E.g. BitCount 3 and nextBits 7
		/// take 5 bits from the current byte and 2 from the next, leaving BitCount 2.
		/// </summary>
		private int ReadBits(byte[] data, int nextBits) // 位段操作--以前需要位的个数
		{
				int value;
				if (BitCount != 0)
				{
						value = BitBuffer >> BitCount;
				}
				else
				{
						value = BitBuffer = data[InflatePos++] & 0xFF;//读8位
				}
				for (int bit = 8 - BitCount; bit < nextBits; bit += 8)
				{
						BitBuffer = data[InflatePos++] & 0xFF;
						value |= BitBuffer << bit;
				}
				BitCount = (BitCount + nextBits) & 7;
				return value & ((1 << nextBits) - 1);
		}
		/// <summary>
		/// Walks the table from node 0 one bit at a time, following the high 16 bits on a 0 bit and
		/// the low 16 bits on a 1 bit. It stops at a leaf, a negative entry, and returns that
		/// entry's low 16 bits as the symbol.
		/// </summary>
		private int DecodeSymbol(byte[] data, int[] tree)
		{
				int huffValue = tree[0];
				while (huffValue >= 0)
				{
						if (BitCount == 0)
						{
								BitBuffer = data[InflatePos++] & 0xFF;
						}
						huffValue = ((BitBuffer & (1 << BitCount)) == 0) ? tree[huffValue >> 16] : tree[huffValue & 0xFFFF];
						BitCount = (BitCount + 1) & 7;
				}
				return huffValue & 0xFFFF;
		}
		/// <summary>
		/// Symbols 0-15 are lengths; 16 repeats the previous length 3-6 times, 17 writes 3-10 zeros
		/// and 18 writes 11-138 zeros. E.g. a previous length of 8 with symbol 16 and extra bits 2
		/// writes five 8s.
		/// </summary>
		private byte[] ReadCodeLengths(byte[] data, int[] tree, int huffLen)
		{
				byte[] buf = new byte[huffLen];
				int bytePos = 0;
				int varHuff = 0;
				int offset = 0;

				while (bytePos < huffLen)
				{
						varHuff = DecodeSymbol(data, tree);
						if (varHuff < 16)
						{
								buf[bytePos++] = (byte)varHuff;
								offset = varHuff;
						}
						else
						{
								int repeat = (varHuff == 16) ? 3 + ReadBits(data, 2) : ((varHuff == 17) ? 3 + ReadBits(data, 3) : 11 + ReadBits(data, 7));
								varHuff = (varHuff == 16) ? offset : 0;
								while (repeat-- > 0)
								{
										buf[bytePos++] = (byte)varHuff;
								}
								offset = varHuff;
						}
				}
				return buf;
		}
		// 生成霍夫曼树
		// * Build the Huffman tree
		// * the code length array to be used
		// * number of code lengths (code domain)
		private int[] BuildHuffmanTable(byte[] codeLen, int domain)
		{
				// Builds canonical codes: lengths are counted, each length's first code comes from
				// the counts below it, and equal lengths get consecutive codes in symbol order.
				// E.g. lengths A=2, B=1, C=3 and D=3 give B=0, A=10, C=110 and D=111.
				int[] bl_count = new int[MaxCodeBits + 1];
				int codeNum;
				for (codeNum = 0; codeNum < codeLen.Length; codeNum++)
				{
						bl_count[codeLen[codeNum]]++;
				}

				int code = 0;
				// Unused symbols have length 0, so their count is cleared before it can shift the
				// first codes.
				bl_count[0] = 0;
				int[] next_code = new int[MaxCodeBits + 1];
				int length;
				for (length = 1; length <= MaxCodeBits; length++)
				{
						next_code[length] = code = (code + bl_count[length - 1]) << 1;
				}

				// Each code is inserted from its top bit down, creating an internal node where a
				// branch is empty; both child indices are packed as 16-bit halves of one int.
				int[] tree = new int[(domain << 1) + MaxCodeBits];
				int treeOff = 1;
				for (int kB = 0; kB <= domain; kB++)
				{
						int len = codeLen[kB];
						if (len == 0)
						{
								continue;
						}
						code = next_code[len]++;
						int treeJump = 0;
						for (int k = len - 1; k >= 0; k--)
						{
								int bln = (code & (1 << k));
								if (bln == 0)
								{
										int cjTest = tree[treeJump] >> 16; // 是否出叉
										if (cjTest == 0)
										{
												tree[treeJump] = tree[treeJump] | (treeOff << 16);
												treeJump = treeOff++;
										}
										else
										{
												treeJump = cjTest;
										}
								}
								else
								{
										int cjTest = tree[treeJump] & 0xFFFF; // 是否出叉
										if (cjTest == 0)
										{
												tree[treeJump] = tree[treeJump] | treeOff;
												treeJump = treeOff++;
										}
										else
										{
												treeJump = cjTest;
										}
								}
						}
						// The leaf stores the symbol with the sign bit set, which is how
						// DecodeSymbol detects that it has reached a leaf.
						tree[treeJump] = (int)(2147483648L | kB);
				}
				return tree;
		}

		private static UTF8Encoding utf8 = new UTF8Encoding();

		public static int STRING = 0;
		public static int BYTE_ARR_ARR = 1;


		private int GetStatusBarHeight()
		{
			return statusBarHeight;
		}

		private void SetStatusText(string message)
		{
			UpdateProgress(message, -1);
		}

		/// <summary>
		/// A null message keeps the current text and a negative step advances by one; the repaint
		/// and DoEvents let the screen update while long work runs.
		/// </summary>
		private void UpdateProgress(string message, int step)
		{
			if (message != null)
			{
				ProgressText = message;
			}
			if (step < 0)
			{
				ProgressValue++;
			}
			else
			{
				ProgressValue = step;
			}
			if(IsDayReady)
			{
				IsDayReady = false;
				Repaint(true);
			}
			else
			{Repaint(true);
			}
			
			Application.DoEvents();
		}

		private void BeginProgress(int maximum)
		{
			ProgressMax = maximum;
			ProgressValue = 0;
		}

		/// <summary>
		/// Channel-day work reserves four steps beyond maximum and records the total in
		/// DayProgressMax; the other work kinds use maximum unchanged.
		/// </summary>
		private void SetProgress(int maximum)
		{
			ProgressMax = maximum;
			switch (WorkKind)
			{
				case WorkChannelDay:
					ProgressMax = maximum + 4;
					DayProgressMax = ProgressMax;
					break;
				case WorkSearch:
				case WorkDownload:
				case WorkNowOnAir:
				case WorkFavorites:
					ProgressMax = maximum;
					break;
			}
		}

		private void PaintProgressBar(Graphics g)
		{
			// In download mode the bar is shortened to leave room for the right key text plus
			// three 'I' widths.
			int startW = ScreenWidth;
			if (WorkKind == WorkDownload)
				startW = (ScreenWidth - getStringWidth(RightKeyText)) - (font.CharWidth('I') * 3);
			
			// A zero maximum is raised to 1 so the division cannot fail, and the fill is clamped
			// to the bar width; e.g. width 240, value 30 and maximum 120 give 60 pixels.
			if (ProgressMax == 0)
				ProgressMax = 1;

			int itemW = (startW * ProgressValue) / ProgressMax;
			if (itemW > startW)
				itemW = startW;
			// Bar images are drawn shifted left by ScreenWidth, so an image as wide as the screen
			// ends exactly at startW or itemW.
			g.DrawImage(BarLeftImage, startW - ScreenWidth, ScreenHeight - statusBarHeight);

			SolidBrush white = new SolidBrush(Color.White);
			if (WorkKind == WorkDownload)
			{
				g.DrawImage(BarRightImage, startW, ScreenHeight - statusBarHeight);
				g.DrawString(ResourceLoader.LoadEmbeddedString(10794), font.getFont(), white, realSH - getStringWidth(ResourceLoader.LoadEmbeddedString(10806)), ScreenHeight - statusBarHeight + ((statusBarHeight / 2) - (font.getHeight() / 2)));
			}


			g.DrawImage(ProgressImage, itemW - ScreenWidth, ScreenHeight - statusBarHeight);
			// The text is centred vertically in the status bar and indented by one 'I' width.
			g.DrawString(ProgressText, font.getFont(), white, font.CharWidth('I'), ScreenHeight - statusBarHeight + ((statusBarHeight / 2) - (font.getHeight() / 2)));
			white.Dispose();
		}
	}
}

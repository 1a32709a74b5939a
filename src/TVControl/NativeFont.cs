/*
 * Wraps a GDI+ font for drawing and measuring text, with byte buffers decoded as code page 1251.
 * Size scales with the smaller screen side, and all measuring goes through one private 1x1-bitmap
 * Graphics under a lock. An optional clip rectangle, once set, bounds every byte-buffer draw, and
 * the wrapping draw breaks text by characters inside that rectangle.
 */
using System;
using System.Drawing;
using System.Text;

namespace TVControl
{
	public class NativeFont
	{
		public string[] FontName = { "DejaVu Sans", "DejaVu Serif", "DejaVu Sans Mono" };
		// pixel sizes small/medium/large for a 240-pixel-wide screen
		private static readonly int[] Sizes = { 12, 14, 16 };
		private static readonly Encoding cp1251 = Encoding.GetEncoding(1251);

		private Font font, small;
		private int height;
		private Graphics mg;
		private StringFormat format;
		private Rectangle clip;
		private bool hasClip;

		public NativeFont(Graphics g, int screenWidth, int screenHeight, int font, int size, int bold) {
			// Scales up only: min side 480 at size 1 gives 14 * 480 / 240 = 28 px, and any screen
			// smaller than 240 keeps the base size.
			float px = Sizes[size] * Math.Max(240, Math.Min(screenWidth, screenHeight)) / 240f;
			FontStyle style = bold == 1 ? FontStyle.Bold : FontStyle.Regular;
			// font and size index FontName and Sizes, so values outside them throw.
			this.font = new Font(FontName[font], px, style, GraphicsUnit.Pixel);
			this.small = new Font(FontName[font], px * 0.85f, style, GraphicsUnit.Pixel);
			mg = Graphics.FromImage(new Bitmap(1, 1));
			// Typographic format with trailing spaces measured and no wrapping, so widths add up
			// character by character.
			format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			height = (int)Math.Ceiling(this.font.GetHeight(mg));
		}

		public Font getFont() {
			return font;
		}

		public int getHeight() {
			return height;
		}

		public int SpaceH() {
			// A height of 17 gives a gap of 3.
			return height / 8 + 1;
		}

		public int CharWidth(char ch) {
			return stringWidth(ch.ToString());
		}

		public int stringWidth(string s) {
			if (s.Length == 0)
				return 0;
			// Calls from several threads take turns on the shared measuring Graphics.
			lock (mg)
				return (int)Math.Ceiling(mg.MeasureString(s, font, PointF.Empty, format).Width);
		}

		public int stringWidth(byte[] buff) {
			return stringWidth(cp1251.GetString(buff));
		}

		public SizeF SmallStringW(string s) {
			lock (mg)
				return mg.MeasureString(s, small, PointF.Empty, format);
		}

		public void setClip(int x, int y, int w, int h) {
			clip = new Rectangle(x, y, w, h);
			hasClip = true;
		}

		public void drawString(Graphics g, byte[] buff, int x, int y, SolidBrush brush) {
			// The clip applies only to this draw and is reset afterwards.
			if (hasClip)
				g.SetClip(clip);
			g.DrawString(cp1251.GetString(buff), font, brush, x, y, format);
			if (hasClip)
				g.ResetClip();
		}

		// character wrap inside the clip: the first line starts at x, the next ones at x - firstLineIndent
		public void drawString(Graphics g, byte[] buff, int x, int y, bool wrap, SolidBrush brush, int firstLineIndent) {
			if (!wrap || !hasClip) {
				drawString(g, buff, x, y, brush);
				return;
			}
			string s = cp1251.GetString(buff);
			int step = height + SpaceH(), i = 0;
			g.SetClip(clip);
			// Stops when the text runs out or the next line would start below the clip.
			while (i < s.Length && y < clip.Bottom) {
				int n = 1;
				// Each line takes at least one character and grows while the next longer prefix
				// still fits between x and the clip's right edge.
				while (i + n < s.Length && stringWidth(s.Substring(i, n + 1)) <= clip.Right - x)
					n++;
				g.DrawString(s.Substring(i, n), font, brush, x, y, format);
				i += n;
				y += step;
				// Only the first step moves x left by the indent, because the indent is then
				// zeroed.
				x -= firstLineIndent;
				firstLineIndent = 0;
			}
			g.ResetClip();
		}
	}
}

/*
 * Draws a vertical scroll bar: a grey track with a darker thumb whose size and position follow the
 * visible height against the content height.
 */
using System;
using System.Drawing;

namespace TVControl
{
	public class ScrollBar
	{
		private int x, width, y, height, contentHeight;

		public ScrollBar(int x, int width, int y, int height, int contentHeight) {
			this.x = x; this.width = width; this.y = y; this.height = height; this.contentHeight = contentHeight;
		}

		public void paint(Graphics g, int offset) {
			// The thumb is the visible share of the track but never shorter than twice the width:
			// height 200, content 800, width 6 gives 50.
			int thumb = Math.Max(height * height / contentHeight, width * 2);
			// The offset maps in proportion: offset 400 in the example above puts the top at y +
			// 100. The long cast keeps offset * height from overflowing an int.
			int top = y + (int)((long)offset * height / contentHeight);
			// Keeps the thumb inside the track when the minimum thumb length pushes it past the
			// end.
			if (top + thumb > y + height)
				top = y + height - thumb;
			using (SolidBrush track = new SolidBrush(Color.FromArgb(220, 220, 220)))
				g.FillRectangle(track, x, y, width, height);
			using (SolidBrush bar = new SolidBrush(Color.FromArgb(100, 100, 100)))
				g.FillRectangle(bar, x, top, width, thumb);
		}
	}
}

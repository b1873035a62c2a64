using System;
using System.Drawing;

namespace DVDVideoSoft.Utils
{
	public static class GraphicsUtils
	{
		/// <summary>
		/// The part of the bitmap at the given place, cut to its bounds; null without a bitmap.
		/// </summary>
		public static Bitmap GetBitmapClip(Bitmap source, int x, int y, int width, int height)
		{
			if (source == null)
				return null;
			var rect = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(Point.Empty, source.Size));
			return rect.Width > 0 && rect.Height > 0 ? source.Clone(rect, source.PixelFormat) : null;
		}
	}
}

using System;
using System.Drawing;

namespace MailClient.Common.UI
{
	public static class CommonPaintUtils
	{
		private const int ExifOrientation = 0x0112;

		/// <summary>
		/// The image size as shown: EXIF orientations 5 to 8 turn the image by 90 degrees, so width
		/// and height swap.
		/// </summary>
		public static Size GetImageSizeWithExifRotation(Image img)
		{
			if (Array.IndexOf(img.PropertyIdList, ExifOrientation) >= 0)
			{
				int orientation = BitConverter.ToUInt16(img.GetPropertyItem(ExifOrientation).Value, 0);
				if (orientation >= 5 && orientation <= 8)
					return new Size(img.Height, img.Width);
			}
			return img.Size;
		}

		/// <summary>
		/// The size scaled down to fit the box, keeping the ratio. A size that fits is not enlarged.
		/// </summary>
		public static Size GetScaledImageSize(Size size, Size box)
		{
			if (size.Width <= box.Width && size.Height <= box.Height)
				return size;
			double factor = Math.Min((double)box.Width / size.Width, (double)box.Height / size.Height);
			return new Size((int)Math.Round(size.Width * factor), (int)Math.Round(size.Height * factor));
		}
	}
}

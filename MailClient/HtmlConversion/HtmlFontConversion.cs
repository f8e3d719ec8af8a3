using System.Drawing;

namespace MailClient.HtmlConversion
{
	/// <summary>
	/// The legacy HTML font sizes (font size="1" to "7").
	/// </summary>
	public enum HtmlFontSize
	{
		XXSmall = 1,
		XSmall,
		Small,
		Medium,
		Large,
		XLarge,
		XXLarge
	}

	public static class HtmlFontConversion
	{
		// The point sizes of the legacy sizes 1 to 7.
		private static readonly float[] points = { 8, 10, 12, 14, 18, 24, 36 };

		/// <summary>
		/// The legacy size nearest to the size in points or pixels (a pixel is 3/4 of a point); a
		/// size halfway between two takes the larger.
		/// </summary>
		public static HtmlFontSize FontSizeToHtml(float size, GraphicsUnit unit)
		{
			float pt = unit == GraphicsUnit.Pixel ? size * 0.75f : size;
			int i = 0;
			while (i < points.Length - 1 && pt >= (points[i] + points[i + 1]) / 2)
				i++;
			return (HtmlFontSize)(i + 1);
		}
	}
}

using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	public static class ScaleUtils
	{
		/// <summary>
		/// The control's DPI over 96 (1.0 at 100 %), horizontally and vertically.
		/// </summary>
		public static SizeF GetScaleFactor(Control control)
		{
			using (Graphics g = control.CreateGraphics())
				return new SizeF(g.DpiX / 96f, g.DpiY / 96f);
		}

		/// <summary>
		/// Converts a value in 96-DPI units (e.g. CSS pixels) to the control's device pixels.
		/// </summary>
		public static int Scale(Control control, int value)
		{
			return (int)System.Math.Round(value * GetScaleFactor(control).Width);
		}
	}
}

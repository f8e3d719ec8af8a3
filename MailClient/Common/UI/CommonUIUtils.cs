using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	public static class CommonUIUtils
	{
		/// <summary>
		/// The unit in which the UI gives font sizes.
		/// </summary>
		public static GraphicsUnit UIFontUnit { get; set; } = GraphicsUnit.Point;

		/// <summary>
		/// The LCID of the current input language. The thread id is that of a thread whose input
		/// language is asked for; InputLanguage gives the calling thread's one (thread id 0).
		/// </summary>
		public static short GetCurrentInputLanguage(int threadId)
		{
			return unchecked((short)InputLanguage.CurrentInputLanguage.Culture.LCID);
		}
	}
}

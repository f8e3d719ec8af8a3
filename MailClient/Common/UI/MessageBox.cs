using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// The program's message box; it shows the system one.
	/// </summary>
	public static class MessageBox
	{
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
		}
	}
}

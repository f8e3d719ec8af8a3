using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// Shortcut tests on a key with its modifiers (KeyData).
	/// </summary>
	public static class KeysExtensions
	{
		public static bool IsCopy(this Keys keys)
		{
			return keys == (Keys.Control | Keys.C) || keys == (Keys.Control | Keys.Insert);
		}

		public static bool IsPaste(this Keys keys)
		{
			return keys == (Keys.Control | Keys.V) || keys == (Keys.Shift | Keys.Insert);
		}

		public static bool IsCut(this Keys keys)
		{
			return keys == (Keys.Control | Keys.X) || keys == (Keys.Shift | Keys.Delete);
		}

		public static bool IsUndo(this Keys keys)
		{
			return keys == (Keys.Control | Keys.Z);
		}

		public static bool IsRedo(this Keys keys)
		{
			return keys == (Keys.Control | Keys.Y) || keys == (Keys.Control | Keys.Shift | Keys.Z);
		}

		/// <summary>
		/// Control is held without Alt, so AltGr (Ctrl+Alt) is not taken for a shortcut.
		/// </summary>
		public static bool HasDisjointModifier(this Keys keys)
		{
			return (keys & (Keys.Control | Keys.Alt)) == Keys.Control;
		}
	}
}

using System;

namespace HtmlEditorControl
{
	public enum PasteMode
	{
		/// <summary>
		/// The system paste: the clipboard's HTML, else its text.
		/// </summary>
		System,
		Cancel,
		/// <summary>
		/// The PasteHtml that the BeforePaste handlers set.
		/// </summary>
		User,
		/// <summary>
		/// The system paste of the clipboard's text only.
		/// </summary>
		SystemNoFormat
	}

	public class PasteEventArgs : EventArgs
	{
		public string PasteHtml { get; set; }
	}

	public class PasteNeededEventArgs : PasteEventArgs
	{
		public PasteMode Mode { get; set; }
	}

	public class LinkUrlNeededEventArgs : EventArgs
	{
		public string Url { get; set; }

		public LinkUrlNeededEventArgs(string url)
		{
			Url = url;
		}
	}
}

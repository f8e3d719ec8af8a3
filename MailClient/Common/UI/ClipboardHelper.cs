using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// HTML on the clipboard and in drag and drop, in the Windows "HTML Format": a header with the
	/// UTF-8 byte offsets of the document and of the fragment, then the document with the fragment
	/// between comment markers.
	/// </summary>
	public static class ClipboardHelper
	{
		private const string StartMarker = "<!--StartFragment-->";
		private const string EndMarker = "<!--EndFragment-->";
		private const string Header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";

		public static void CopyToClipboard(string html, string text)
		{
			Clipboard.SetDataObject(CreateDataObject(html, text), true);
		}

		public static DataObject CreateDataObject(string html, string text)
		{
			DataObject obj = new DataObject();
			obj.SetData(DataFormats.Html, ToHtmlFormat(html));
			obj.SetData(DataFormats.UnicodeText, text);
			return obj;
		}

		/// <summary>
		/// The HTML fragment of the data's HTML Format (a string or a UTF-8 stream); data without
		/// fragment markers is returned whole.
		/// </summary>
		public static string GetHtmlFromDataObject(IDataObject obj)
		{
			object data = obj.GetData(DataFormats.Html);
			string html = data as string;
			if (data is Stream stream)
			{
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
					html = reader.ReadToEnd();
			}
			int start = html.IndexOf(StartMarker);
			if (start < 0)
				return html;
			start += StartMarker.Length;
			return html.Substring(start, html.IndexOf(EndMarker, start) - start);
		}

		private static string ToHtmlFormat(string html)
		{
			string prefix = "<html><body>\r\n" + StartMarker;
			string suffix = EndMarker + "\r\n</body></html>";
			int headerLength = string.Format(Header, 0, 0, 0, 0).Length;
			int startFragment = headerLength + Encoding.UTF8.GetByteCount(prefix);
			int endFragment = startFragment + Encoding.UTF8.GetByteCount(html);
			int endHtml = endFragment + Encoding.UTF8.GetByteCount(suffix);
			return string.Format(Header, headerLength, endHtml, startFragment, endFragment) + prefix + html + suffix;
		}
	}
}

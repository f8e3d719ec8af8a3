using MailClient.Common.UI.Controls.CefWebBrowserEx;

namespace HtmlEditorControl
{
	/// <summary>
	/// The editor's browser client; the base routes the page's messages to the editor.
	/// </summary>
	public class HtmlEditorCefClient : CefWebBrowserExClient
	{
		public HtmlEditorCefClient(HtmlEditorBrowser browser)
			: base(browser)
		{
		}
	}
}

// Example: a window holding the HTML editor control, started by the README's start command.
using System;
using System.Windows.Forms;
using HtmlEditorControl;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using Xilium.CefGlue;

namespace HtmlEditorExample
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// CEF is initialised on this STA thread before any browser control is created.
			CefRuntime.Initialize(new CefMainArgs(args), new CefSettings(), new CefWebBrowserExApp(), IntPtr.Zero);
			var form = new Form { Text = "HtmlEditorControl", Width = 800, Height = 600 };
			var editor = new HtmlEditorBrowser { Dock = DockStyle.Fill };
			editor.DocumentChange += (sender, e) =>
			{
				// The body is set only once the page reports Loaded.
				if (e.ChangeType == CefWebBrowserEx.DocumentChangeType.Loaded)
					editor.SetInnerHtml("<p>Hello from the <b>HTML editor</b>.</p>");
			};
			form.Controls.Add(editor);
			Application.Run(form);
		}
	}
}

// Example: a window holding the HTML editor control, started by the README's start command.
using System;
using System.Windows.Forms;
using HtmlEditorControl;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using Xilium.CefGlue;

namespace EditorExample
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			CefRuntime.Initialize(new CefMainArgs(args), new CefSettings(), new CefWebBrowserExApp(), IntPtr.Zero);
			var form = new Form { Text = "HtmlEditorControl", Width = 800, Height = 600 };
			form.Controls.Add(new HtmlEditorBrowser { Dock = DockStyle.Fill });
			Application.Run(form);
		}
	}
}

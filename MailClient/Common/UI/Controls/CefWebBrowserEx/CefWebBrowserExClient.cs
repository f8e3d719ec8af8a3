using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx
{
	/// <summary>
	/// The client of a CefWebBrowserEx: hands the renderer's messages to the control and carries
	/// out the drags that the page starts.
	/// </summary>
	public class CefWebBrowserExClient : CefWebClient
	{
		private readonly CefWebBrowserEx owner;
		private readonly DragHandler dragHandler;

		public CefWebBrowserExClient(CefWebBrowserEx browser)
			: base(browser)
		{
			owner = browser;
			dragHandler = new DragHandler(browser);
		}

		protected override bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
		{
			return owner.ProcessMessage(message, frame);
		}

		protected override CefRenderHandler GetRenderHandler()
		{
			return dragHandler;
		}

		private class DragHandler : CefRenderHandler
		{
			private readonly CefWebBrowserEx owner;

			public DragHandler(CefWebBrowserEx owner)
			{
				this.owner = owner;
			}

			protected override bool StartDragging(CefBrowser browser, CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y)
			{
				owner.StartDragging(dragData.FragmentHtml, dragData.FragmentText);
				return true;
			}
		}
	}
}

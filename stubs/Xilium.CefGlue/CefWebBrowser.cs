// Stand-in for the Chromium Embedded Framework .NET binding; it renders nothing and runs no JavaScript.
using System;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
	/// <summary>
	/// Makes its browser when its handle is created and loads about:blank. Each load raises
	/// LoadStarted, gives the frame a new V8 context (OnContextCreated) and raises LoadEnd.
	/// </summary>
	public class CefWebBrowser : Control
	{
		public CefBrowser Browser { get; private set; }

		public event EventHandler<LoadStartEventArgs> LoadStarted;
		public event EventHandler<LoadEndEventArgs> LoadEnd;

		protected virtual CefWebClient CreateWebClient()
		{
			return new CefWebClient(this);
		}

		protected virtual void OnBrowserAfterCreated(CefBrowser browser)
		{
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			Browser = new CefBrowser(this, CreateWebClient());
			OnBrowserAfterCreated(Browser);
			Load(Browser.GetMainFrame());
		}

		internal void Load(CefFrame frame)
		{
			LoadStarted?.Invoke(this, new LoadStartEventArgs(frame));
			frame.V8Context = new CefV8Context();
			CefRuntime.RenderProcessHandler?.OnContextCreated(Browser, frame, frame.V8Context);
			LoadEnd?.Invoke(this, new LoadEndEventArgs(frame));
		}
	}

	public class CefWebClient : CefClient
	{
		public CefWebClient(CefWebBrowser core)
		{
		}
	}

	public sealed class LoadStartEventArgs : EventArgs
	{
		internal LoadStartEventArgs(CefFrame frame)
		{
			Frame = frame;
		}

		public CefFrame Frame { get; }
	}

	public sealed class LoadEndEventArgs : EventArgs
	{
		internal LoadEndEventArgs(CefFrame frame)
		{
			Frame = frame;
		}

		public CefFrame Frame { get; }
	}
}

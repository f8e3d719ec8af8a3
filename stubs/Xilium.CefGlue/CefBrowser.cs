// Stand-in for the Chromium Embedded Framework .NET binding; it renders nothing and runs no JavaScript.
using System;
using System.Collections.Generic;
using Xilium.CefGlue.WindowsForms;

namespace Xilium.CefGlue
{
	/// <summary>
	/// A browser with one frame, the main one.
	/// </summary>
	public sealed class CefBrowser
	{
		internal readonly CefWebBrowser Control;
		internal readonly CefClient Client;
		private readonly CefFrame mainFrame;

		internal CefBrowser(CefWebBrowser control, CefClient client)
		{
			Control = control;
			Client = client;
			mainFrame = new CefFrame(this);
		}

		public CefFrame GetMainFrame()
		{
			return mainFrame;
		}

		public CefFrame GetFocusedFrame()
		{
			return mainFrame;
		}

		public CefFrame GetFrame(string name)
		{
			return name == mainFrame.Name ? mainFrame : null;
		}
	}

	public sealed class CefFrame
	{
		/// <summary>
		/// In order, each script given to ExecuteJavaScript and each command, as "Undo()" or
		/// "LoadUrl(url)".
		/// </summary>
		public readonly List<string> Received = new List<string>();
		private readonly CefBrowser browser;

		internal CefFrame(CefBrowser browser)
		{
			this.browser = browser;
		}

		public bool IsMain => true;

		public string Name => string.Empty;

		/// <summary>
		/// The context of the current page; each load makes a new one.
		/// </summary>
		public CefV8Context V8Context { get; internal set; }

		public void ExecuteJavaScript(string code, string url, int line)
		{
			Received.Add(code);
		}

		public void LoadUrl(string url)
		{
			Received.Add("LoadUrl(" + url + ")");
			browser.Control.Load(this);
		}

		public void Undo() => Received.Add("Undo()");

		public void Redo() => Received.Add("Redo()");

		public void Cut() => Received.Add("Cut()");

		public void Copy() => Received.Add("Copy()");

		public void Paste() => Received.Add("Paste()");

		public void SelectAll() => Received.Add("SelectAll()");

		/// <summary>
		/// Delivers at once: to the render-process handler of the runtime's application, or to the
		/// browser's client.
		/// </summary>
		public void SendProcessMessage(CefProcessId target, CefProcessMessage message)
		{
			if (target == CefProcessId.Renderer)
				CefRuntime.RenderProcessHandler?.OnProcessMessageReceived(browser, this, CefProcessId.Browser, message);
			else
				browser.Client.OnProcessMessageReceived(browser, this, CefProcessId.Renderer, message);
		}
	}

	public abstract class CefClient
	{
		protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
		{
			return false;
		}

		protected virtual CefRenderHandler GetRenderHandler()
		{
			return null;
		}
	}

	public abstract class CefRenderHandler
	{
		/// <summary>
		/// Called when the page starts a drag; true when the handler carries it out.
		/// </summary>
		protected virtual bool StartDragging(CefBrowser browser, CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y)
		{
			return false;
		}
	}

	public sealed class CefDragData
	{
		public string FragmentHtml { get; }

		public string FragmentText { get; }
	}

	[Flags]
	public enum CefDragOperationsMask : uint
	{
		None = 0
	}
}

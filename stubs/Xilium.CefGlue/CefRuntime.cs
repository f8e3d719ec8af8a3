// Stand-in for the Chromium Embedded Framework .NET binding; it renders nothing and runs no JavaScript.
using System;

namespace Xilium.CefGlue
{
	public static class CefRuntime
	{
		internal static CefRenderProcessHandler RenderProcessHandler;

		/// <summary>
		/// Keeps the application's render-process handler; frames hand it the renderer's messages and
		/// new V8 contexts.
		/// </summary>
		public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
		{
			RenderProcessHandler = application.GetRenderProcessHandler();
		}
	}

	public sealed class CefMainArgs
	{
		public CefMainArgs(string[] args)
		{
		}
	}

	public sealed class CefSettings
	{
	}

	public abstract class CefApp
	{
		protected internal virtual CefRenderProcessHandler GetRenderProcessHandler()
		{
			return null;
		}
	}

	public abstract class CefRenderProcessHandler
	{
		protected internal virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
		{
		}

		protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
		{
			return false;
		}
	}

	public enum CefProcessId
	{
		Browser,
		Renderer
	}
}

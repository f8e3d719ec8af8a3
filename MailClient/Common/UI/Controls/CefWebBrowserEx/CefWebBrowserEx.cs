using MailClient.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx
{
	/// <summary>
	/// A browser control that edits its page through scripts. Values are read back by evaluating
	/// scripts in the renderer (CefWebBrowserExApp), and page functions call back into handlers
	/// added with AddMessageReceiveDelegate.
	/// </summary>
	public class CefWebBrowserEx : CefWebBrowser
	{
		public delegate void MessageDelegate(CefProcessMessage message);
		public delegate void HtmlCallback(string html);

		public enum DocumentChangeType
		{
			Loaded,
			HtmlChanged,
			OnIdle
		}

		public class DocumentChangeEventArgs : EventArgs
		{
			public DocumentChangeEventArgs(DocumentChangeType changeType, CefFrame frame)
			{
				ChangeType = changeType;
				Frame = frame;
			}

			public DocumentChangeType ChangeType { get; }

			/// <summary>
			/// The frame that loaded, or the main frame.
			/// </summary>
			public CefFrame Frame { get; }
		}

		// Collects the selection's contents, as a fragment, in the element c.
		private const string selectionContainer = "var c = document.createElement('div'), s = document.getSelection(); for (var i = 0; i < s.rangeCount; i++) c.appendChild(s.getRangeAt(i).cloneContents()); ";
		private const string selectedTextScript = "document.getSelection().toString()";

		private readonly Dictionary<string, Action<CefProcessMessage, CefFrame>> messageDelegates = new Dictionary<string, Action<CefProcessMessage, CefFrame>>();
		// Replies come from the renderer, possibly on another thread, matched by request id.
		private readonly ConcurrentDictionary<int, MessageDelegate> evaluations = new ConcurrentDictionary<int, MessageDelegate>();
		private int lastRequestId;
		private bool editable;

		public event EventHandler<DocumentChangeEventArgs> DocumentChange;

		/// <summary>
		/// Ids of the elements that the cleaned HTML getters leave out.
		/// </summary>
		public List<string> CustomCleanupIds { get; } = new List<string>();

		/// <summary>
		/// Ids of the style elements that the cleaned HTML getters leave out.
		/// </summary>
		public List<string> CustomCleanupCssIds { get; } = new List<string>();

		/// <summary>
		/// Class names of the elements that the cleaned HTML getters leave out.
		/// </summary>
		public List<string> CustomCleanupClassNames { get; } = new List<string>();

		/// <summary>
		/// True while a drag that started in this control runs.
		/// </summary>
		public bool IsDragging { get; private set; }

		/// <summary>
		/// Sets the body's contentEditable.
		/// </summary>
		public bool Editable
		{
			get { return editable; }
			set
			{
				editable = value;
				ExecuteJavaScript("document.body.contentEditable = '" + (value ? "true" : "false") + "';");
			}
		}

		public CefWebBrowserEx()
		{
			LoadEnd += (sender, e) =>
			{
				if (e.Frame.IsMain)
					raiseDocumentChange(DocumentChangeType.Loaded, e.Frame);
			};
		}

		protected override CefWebClient CreateWebClient()
		{
			return new CefWebBrowserExClient(this);
		}

		protected override void Dispose(bool disposing)
		{
			Application.Idle -= application_Idle;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds a handler for the messages of the given name that the renderer sends.
		/// </summary>
		public void AddMessageReceiveDelegate(string name, Action<CefProcessMessage, CefFrame> handler)
		{
			messageDelegates.TryGetValue(name, out Action<CefProcessMessage, CefFrame> handlers);
			messageDelegates[name] = handlers + handler;
		}

		/// <summary>
		/// Defines the page function name(element). It sends a "FunctionCallback" message with the
		/// name, the given properties of the element, its client rect (left, top, right, bottom) and
		/// its href.
		/// </summary>
		public void RegisterFunctionCallback(string name, params string[] properties)
		{
			string values = string.Concat(properties.Select(p => "e ? e." + p + " : null, "));
			ExecuteJavaScript("window." + name + " = function (e) { var r = e ? e.getBoundingClientRect() : {}; "
				+ CefWebBrowserExApp.CallbackFunctionName + "('" + name + "', " + values
				+ "{ left: r.left, top: r.top, right: r.right, bottom: r.bottom }, e && e.href ? e.href : ''); };");
		}

		public void ExecuteJavaScript(string code)
		{
			ExecuteJavaScript(code, Browser?.GetMainFrame());
		}

		public void ExecuteJavaScript(string code, CefFrame frame)
		{
			frame?.ExecuteJavaScript(code, string.Empty, 0);
		}

		/// <summary>
		/// Runs the code in the frame of the given name, or in the main frame when there is none.
		/// </summary>
		public void ExecuteJavaScript(string code, string frameName)
		{
			if (Browser != null)
				ExecuteJavaScript(code, Browser.GetFrame(frameName) ?? Browser.GetMainFrame());
		}

		public void EvaluateJavaScript(string code, MessageDelegate callback)
		{
			EvaluateJavaScript(new[] { code }, callback);
		}

		/// <summary>
		/// Evaluates the scripts in order in the main frame and calls back with a message whose
		/// argument i is the value of script i. When a script throws, there is no callback.
		/// </summary>
		public void EvaluateJavaScript(string[] scripts, MessageDelegate callback)
		{
			if (Browser == null)
				return;

			int id = Interlocked.Increment(ref lastRequestId);
			evaluations[id] = callback;
			CefProcessMessage message = CefProcessMessage.Create(CefWebBrowserExApp.EvaluateMessage);
			message.Arguments.SetInt(0, id);
			for (int i = 0; i < scripts.Length; i++)
				message.Arguments.SetString(i + 1, scripts[i]);
			Browser.GetMainFrame().SendProcessMessage(CefProcessId.Renderer, message);
		}

		/// <summary>
		/// Routes a message from the renderer: an evaluation reply to its callback, any other name to
		/// the handlers added for it.
		/// </summary>
		internal bool ProcessMessage(CefProcessMessage message, CefFrame frame)
		{
			string name = message.Name;
			if (name.StartsWith(CefWebBrowserExApp.EvaluateMessage, StringComparison.Ordinal))
			{
				evaluations.TryRemove(int.Parse(name.Substring(name.IndexOf(':') + 1)), out MessageDelegate callback);
				if (name.StartsWith(CefWebBrowserExApp.ResultMessage, StringComparison.Ordinal))
					callback?.Invoke(message);
				return true;
			}

			if (!messageDelegates.TryGetValue(name, out Action<CefProcessMessage, CefFrame> handlers))
				return false;
			handlers(message, frame);
			return true;
		}

		public void Load(string url)
		{
			Browser?.GetMainFrame().LoadUrl(url);
		}

		/// <summary>
		/// Adds the style element of the given id, or replaces the rules of the existing one.
		/// </summary>
		public void InsertStyle(string css, string id)
		{
			ExecuteJavaScript("(function () { var id = '" + JsUtils.JavaScriptStringEncode(id) + "', style = document.getElementById(id); "
				+ "if (!style) { style = document.createElement('style'); style.id = id; document.head.appendChild(style); } "
				+ "style.textContent = '" + JsUtils.JavaScriptStringEncode(css) + "'; })();");
		}

		public void SetSelectedText(string text)
		{
			ExecuteJavaScript("document.execCommand('insertText', false, '" + JsUtils.JavaScriptStringEncode(text) + "');");
		}

		public void SetSelectedHtml(string html)
		{
			ExecuteJavaScript("document.execCommand('insertHTML', false, '" + JsUtils.JavaScriptStringEncode(html) + "');");
		}

		public void SetInnerHtml(string html)
		{
			ExecuteJavaScript("document.body.innerHTML = '" + JsUtils.JavaScriptStringEncode(html) + "';");
			raiseDocumentChange(DocumentChangeType.HtmlChanged, Browser?.GetMainFrame());
		}

		public void GetSelectedText(HtmlCallback callback)
		{
			EvaluateJavaScript(selectedTextScript, message => callback(message.Arguments.GetString(0)));
		}

		public void GetSelectedHtmlAndText(Action<string, string> callback)
		{
			EvaluateJavaScript(new[] { "(function () { " + selectionContainer + "return c.innerHTML; })()", selectedTextScript },
				message => callback(message.Arguments.GetString(0), message.Arguments.GetString(1)));
		}

		public void GetCleanedInnerHtml(HtmlCallback callback)
		{
			evaluateCleanedHtml("var c = document.body.cloneNode(true); ", callback);
		}

		public void GetCleanedSelectedHtml(HtmlCallback callback)
		{
			evaluateCleanedHtml(selectionContainer, callback);
		}

		/// <summary>
		/// The inner HTML of the container c that the script makes, without the elements of the
		/// cleanup ids and class names, nor the style elements of the cleanup style ids.
		/// </summary>
		private void evaluateCleanedHtml(string container, HtmlCallback callback)
		{
			string selector = string.Join(", ", CustomCleanupIds.Select(id => "#" + id)
				.Concat(CustomCleanupClassNames.Select(name => "." + name))
				.Concat(CustomCleanupCssIds.Select(id => "style#" + id)));
			EvaluateJavaScript("(function () { " + container + "var selector = '" + JsUtils.JavaScriptStringEncode(selector) + "'; "
				+ "if (selector) c.querySelectorAll(selector).forEach(function (e) { e.remove(); }); return c.innerHTML; })()",
				message => callback(message.Arguments.GetString(0)));
		}

		/// <summary>
		/// Puts the selection's HTML and text on the clipboard; an empty selection leaves it as it is.
		/// </summary>
		public void Copy()
		{
			GetSelectedHtmlAndText((html, text) =>
			{
				if (!string.IsNullOrEmpty(html))
					BeginInvoke((MethodInvoker)(() => ClipboardHelper.CopyToClipboard(html, text)));
			});
		}

		/// <summary>
		/// Carries out a drag that the page starts, with the dragged HTML and text.
		/// </summary>
		internal void StartDragging(string html, string text)
		{
			BeginInvoke((MethodInvoker)delegate
			{
				IsDragging = true;
				try
				{
					DoDragDrop(ClipboardHelper.CreateDataObject(html, text), DragDropEffects.Copy | DragDropEffects.Move);
				}
				finally
				{
					IsDragging = false;
				}
			});
		}

		protected virtual void OnDocumentChange(DocumentChangeEventArgs e)
		{
			DocumentChange?.Invoke(this, e);
		}

		private void raiseDocumentChange(DocumentChangeType changeType, CefFrame frame)
		{
			// OnIdle follows at the first idle, once however many changes come before it.
			Application.Idle -= application_Idle;
			Application.Idle += application_Idle;
			OnDocumentChange(new DocumentChangeEventArgs(changeType, frame));
		}

		private void application_Idle(object sender, EventArgs e)
		{
			Application.Idle -= application_Idle;
			OnDocumentChange(new DocumentChangeEventArgs(DocumentChangeType.OnIdle, Browser?.GetMainFrame()));
		}

		/// <summary>
		/// Keeps runs of spaces visible in HTML: each space followed by another becomes &amp;nbsp;,
		/// so the run can still wrap at its last space.
		/// </summary>
		public static string ReplaceMultipleSpaces(string html)
		{
			return Regex.Replace(html, " (?= )", "&nbsp;");
		}

		private static readonly Regex rgbRegex = new Regex(@"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(?:,\s*([\d.]+)\s*)?\)$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Reads rgb(), rgba(), #rgb, #rrggbb and colour names; Color.Empty for an empty or unknown
		/// string.
		/// </summary>
		public static Color GetColorFromString(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return Color.Empty;

			value = value.Trim();
			try
			{
				Match match = rgbRegex.Match(value);
				if (!match.Success)
					return ColorTranslator.FromHtml(value);

				int alpha = match.Groups[4].Success ? (int)Math.Round(double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) * 255) : 255;
				return Color.FromArgb(alpha, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
			}
			catch (Exception)
			{
				return Color.Empty;
			}
		}
	}
}

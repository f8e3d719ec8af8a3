using MailClient.Common.UI.Controls.CefWebBrowserEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xunit;

namespace HtmlEditor.Tests
{
	public class CefWebBrowserExTests : IDisposable
	{
		private readonly Form form = new Form();
		private readonly CefWebBrowserEx browser = new CefWebBrowserEx();

		/// <summary>
		/// The static constructor initialises the CEF runtime once, before any browser in this
		/// class exists.
		/// </summary>
		static CefWebBrowserExTests()
		{
			CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new CefWebBrowserExApp(), IntPtr.Zero);
		}

		public CefWebBrowserExTests()
		{
			form.Controls.Add(browser);
			form.Show();
		}

		public void Dispose()
		{
			// Evaluator is static. Clearing it keeps one test's fake page from reaching the next.
			CefV8Context.Evaluator = null;
			form.Dispose();
		}

		[Fact]
		public void EvaluationHandsEachConvertedValueToTheCallback()
		{
			CefV8Value array = CefV8Value.CreateArray(2);
			array.SetValue(0, CefV8Value.CreateInt(1));
			array.SetValue(1, CefV8Value.CreateString("a"));
			CefV8Value rect = CefV8Value.CreateObject();
			rect.SetValue("left", CefV8Value.CreateDouble(1.5));
			var page = new Dictionary<string, CefV8Value>
			{
				["bool"] = CefV8Value.CreateBool(true),
				["int"] = CefV8Value.CreateInt(7),
				["double"] = CefV8Value.CreateDouble(2.5),
				["string"] = CefV8Value.CreateString("s"),
				["null"] = CefV8Value.CreateNull(),
				["array"] = array,
				["object"] = rect
			};
			// Each script's text is a key, so each script evaluates to its matching value.
			CefV8Context.Evaluator = code => page[code];
			CefListValue result = null;

			// The keys are sent as scripts in enumeration order, and the asserts index the results
			// in that order.
			browser.EvaluateJavaScript(page.Keys.ToArray(), message => result = message.Arguments);

			Assert.Equal(7, result.Count);
			Assert.True(result.GetBool(0));
			Assert.Equal(7, result.GetInt(1));
			Assert.Equal(2.5, result.GetDouble(2));
			Assert.Equal("s", result.GetString(3));
			// A JavaScript null arrives as a null string.
			Assert.Null(result.GetString(4));
			CefListValue list = result.GetList(5);
			Assert.Equal(1, list.GetInt(0));
			Assert.Equal("a", list.GetString(1));
			Assert.Equal(1.5, result.GetDictionary(6).GetDouble("left"));
		}

		[Fact]
		public void ThrowingScriptCallsNoCallback()
		{
			// The second script throws, so not even the first result reaches the callback.
			CefV8Context.Evaluator = code => code == "throw" ? throw new InvalidOperationException("thrown") : CefV8Value.CreateInt(1);
			bool called = false;

			browser.EvaluateJavaScript(new[] { "1", "throw" }, message => called = true);

			Assert.False(called);
		}

		[Fact]
		public void PageFunctionCallReachesTheFunctionCallbackDelegate()
		{
			CefListValue args = null;
			browser.AddMessageReceiveDelegate("FunctionCallback", (message, frame) => args = message.Arguments);
			CefV8Value rect = CefV8Value.CreateObject();
			rect.SetValue("left", CefV8Value.CreateInt(10));
			rect.SetValue("bottom", CefV8Value.CreateDouble(20.5));
			// Calls the native function the page sees, as page script would.
			CefV8Value native = browser.Browser.GetMainFrame().V8Context.GetGlobal().GetValue(CefWebBrowserExApp.CallbackFunctionName);

			native.ExecuteFunction(null, new[] { CefV8Value.CreateString("linkMouseEnter"), CefV8Value.CreateString("<b>x</b>"),
				CefV8Value.CreateString("x"), rect, CefV8Value.CreateString("http://example.com/") });

			Assert.Equal("linkMouseEnter", args.GetString(0));
			Assert.Equal("<b>x</b>", args.GetString(1));
			Assert.Equal("x", args.GetString(2));
			CefDictionaryValue linkRect = args.GetDictionary(3);
			Assert.Equal(10, linkRect.GetDouble("left"));
			Assert.Equal(20.5, linkRect.GetDouble("bottom"));
			Assert.Equal("http://example.com/", args.GetString(4));
		}

		[Fact]
		public void SetInnerHtmlReplacesTheBodyAndRaisesHtmlChanged()
		{
			var changes = new List<CefWebBrowserEx.DocumentChangeType>();
			browser.DocumentChange += (sender, e) => changes.Add(e.ChangeType);

			browser.SetInnerHtml("<p>a</p>");

			// Received records the scripts sent to the frame; the last one assigns the body.
			Assert.StartsWith("document.body.innerHTML = ", browser.Browser.GetMainFrame().Received.Last());
			Assert.Equal(CefWebBrowserEx.DocumentChangeType.HtmlChanged, Assert.Single(changes));
		}

		/// <summary>
		/// Colors are compared as ARGB hex. They are opaque unless rgba gives an alpha, and 0.5
		/// becomes 0x80. Empty, null and unknown input give Color.Empty.
		/// </summary>
		[Theory]
		[InlineData("rgb(1, 2, 3)", "FF010203")]
		[InlineData("rgba(1, 2, 3, 0.5)", "80010203")]
		[InlineData("#abc", "FFAABBCC")]
		[InlineData("#0a0b0c", "FF0A0B0C")]
		[InlineData("red", "FFFF0000")]
		[InlineData("", "")]
		[InlineData(null, "")]
		[InlineData("nonsense", "")]
		public void GetColorFromStringReadsTheCssForms(string value, string argb)
		{
			var color = CefWebBrowserEx.GetColorFromString(value);

			Assert.Equal(argb, color.IsEmpty ? "" : color.ToArgb().ToString("X8"));
		}

		[Fact]
		public void ReplaceMultipleSpacesKeepsRunsOfSpaces()
		{
			// A single space is kept. In the run of three, the first two become &nbsp; and the
			// last stays a plain space.
			Assert.Equal("a b&nbsp;&nbsp; c", CefWebBrowserEx.ReplaceMultipleSpaces("a b   c"));
		}
	}
}

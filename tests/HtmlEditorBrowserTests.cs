/*
 * Drives an HtmlEditorBrowser hosted in a real form and checks both the scripts it sends to the
 * page and the values it builds from page replies. Load shows the form, pumps messages and clears
 * the frame's Received log, so assertions see only the test's own scripts. Page makes every
 * evaluated script return a fixed value, and PageCalls invokes the page callback. Dispose clears
 * the evaluator so a reply cannot leak into the next test.
 */
using HtmlEditorControl;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using MailClient.HtmlConversion;
using MailClient.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xunit;

namespace HtmlEditor.Tests
{
	public class HtmlEditorBrowserTests : IDisposable
	{
		/// <summary>
		/// Exposes the protected key handlers. Key runs ProcessCmdKey with an empty Message and
		/// returns whether the editor handled the shortcut.
		/// </summary>
		private class Editor : HtmlEditorBrowser
		{
			public void Press(char c) => OnKeyPress(new KeyPressEventArgs(c));

			public bool Key(Keys keys)
			{
				var m = new Message();
				return ProcessCmdKey(ref m, keys);
			}
		}

		private readonly Form form = new Form();
		private readonly Editor editor = new Editor();

		static HtmlEditorBrowserTests()
		{
			// Runs once for the class, before the first test instance is created.
			CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new CefWebBrowserExApp(), IntPtr.Zero);
		}

		public HtmlEditorBrowserTests()
		{
			form.Controls.Add(editor);
		}

		public void Dispose()
		{
			// Cleared before the form is disposed, so the next test starts with no fixed page
			// reply.
			CefV8Context.Evaluator = null;
			form.Dispose();
		}

		private CefFrame Frame => editor.Browser.GetMainFrame();

		private List<string> Sent => Frame.Received;

		private string Last => Sent.Last();

		/// <summary>
		/// Show creates the browser and DoEvents lets the load-time scripts go out; the clear then
		/// drops those scripts.
		/// </summary>
		private void Load()
		{
			form.Show();
			Application.DoEvents();
			Sent.Clear();
		}

		// Plays the page: every script evaluates to the value.
		private static void Page(object value) => CefV8Context.Evaluator = code => V8(value);

		/// <summary>
		/// Converts recursively: bool, int and string map directly, and object[] becomes an array
		/// of converted items. Anything else, including null, becomes an empty object.
		/// </summary>
		private static CefV8Value V8(object value)
		{
			switch (value)
			{
				case bool b: return CefV8Value.CreateBool(b);
				case int n: return CefV8Value.CreateInt(n);
				case string s: return CefV8Value.CreateString(s);
				case object[] items:
					var array = CefV8Value.CreateArray(items.Length);
					for (int i = 0; i < items.Length; i++)
						array.SetValue(i, V8(items[i]));
					return array;
			}
			return CefV8Value.CreateObject();
		}

		// The page calls back: name, element properties, rect, href.
		private void PageCalls(params object[] args)
		{
			// Finds the callback function on the global object and runs it with the converted
			// arguments; DoEvents lets the editor handle the result.
			Frame.V8Context.GetGlobal().GetValue(CefWebBrowserExApp.CallbackFunctionName).ExecuteFunction(null, args.Select(V8).ToArray());
			Application.DoEvents();
		}

		/// <summary>
		/// The exact execCommand line the editor sends for insertions, with the value
		/// JavaScript-string-encoded.
		/// </summary>
		private static string Inserted(string command, string value) => $"document.execCommand('{command}', false, '{JsUtils.JavaScriptStringEncode(value)}');";

		private static object[] Font(string alignment, bool image) =>
			new object[] { "'Arial', sans", "3", true, false, true, "13.5px", alignment, image, true, false, true, false, true };

		[Fact]
		public void FirstLoadInjectsScriptsStyleAndEarlyKeys()
		{
			// Characters typed before the page loads are buffered and sent as one insertText,
			// followed by re-enabling modify events.
			editor.Press('h');
			editor.Press('i');
			form.Show();

			// Exactly one sent script carries the injected bundle, and each embedded script file's
			// full text must appear in it.
			string scripts = Sent.Single(s => s.Contains("fontUnits = 'pt';"));
			foreach (var name in new[] { "table", "main", "image" })
			{
				using (var reader = new StreamReader(typeof(HtmlEditorBrowser).Assembly.GetManifestResourceStream($"HtmlEditorControl.HtmlEditorBrowser_{name}.js")))
					Assert.Contains(reader.ReadToEnd(), scripts);
			}
			Assert.Contains(Sent, s => s.Contains("'tableDesignStyle'") && s.Contains("border-collapse"));
			Assert.Equal(new[] { Inserted("insertText", "hi"), "allowModify = true; " }, Sent.Skip(Sent.Count - 2));
		}

		[Fact]
		public void FormatBoldSendsCommand()
		{
			Load();
			int raised = 0;
			editor.TextFormatChanged += (s, e) => raised++;
			editor.FormatBold();
			// Each command is guarded by isLoaded so it does nothing before the page scripts
			// exist; TextFormatChanged fires once per format call.
			Assert.Equal("if (typeof(isLoaded) !== 'undefined') { execCommandText('bold', null) }", Last);
			Assert.Equal(1, raised);
			editor.InsertLine();
			Assert.Equal("document.execCommand(\"InsertHorizontalRule\", false, '')", Last);
		}

		[Theory]
		[InlineData(false, "justifyCenter", HtmlTextAlignment.Center)]
		[InlineData(true, "", HtmlTextAlignment.Left)]
		public void GetFontAttributesReadsPage(bool image, string alignment, HtmlTextAlignment expected)
		{
			Load();
			// In the image case the alignment command is empty and reads back as Left.
			Page(Font(alignment, image));
			HtmlFontProperty font = null;
			editor.GetFontAttributes(f => font = f);
			// A selected image clears the styles.
			Assert.Equal($"Arial Small 13.5 Pixel {expected} RightToLeft {!image} False {!image} {!image} False {!image}", string.Join(" ", font.Name, font.Size,
				font.RealSize, font.RealSizeUnit, font.TextAlignment, font.TextDirection, font.Bold, font.Italic, font.Underline, font.Strikeout, font.Subscript, font.Superscript));
		}

		[Theory]
		[InlineData(true, 640, 400, 700, 300, ImageSize.Medium, ImageSize.Medium)]
		[InlineData(false, 200, 100, 200, 100, ImageSize.Default, ImageSize.Custom)]
		[InlineData(true, 500, 768, 1024, 10, ImageSize.Large, ImageSize.Large)]
		public void GetImageAttributesPicksPresets(bool sizeSet, int width, int height, int naturalWidth, int naturalHeight, ImageSize size, ImageSize smaller)
		{
			Load();
			Page(new object[] { sizeSet, sizeSet, width, height, naturalWidth, naturalHeight, "a.png", "" });
			HtmlImageProperty image = null;
			editor.GetImageAttributes(i => image = i);
			Assert.Equal((size, smaller, new Size(width, height)), (image.Size, image.SmallerSize, image.RealSize));
		}

		[Fact]
		public void ImagePropertiesOpenOnUiThread()
		{
			Load();
			Page(new object[] { true, true, 640, 400, 700, 300, "a.png", "" });
			bool? crossThread = null;
			// A 50 ms timer polls for the dialog, records whether it needs Invoke, and then
			// accepts it through BeginInvoke. The loop pumps messages for at most five seconds.
			using (var timer = new Timer { Interval = 50, Enabled = true })
			{
				timer.Tick += (s, e) =>
				{
					var dialog = Application.OpenForms.OfType<FormImageProperties>().FirstOrDefault();
					if (dialog == null)
						return;
					timer.Stop();
					crossThread = dialog.InvokeRequired;
					dialog.BeginInvoke((MethodInvoker)(() => dialog.AcceptButton.PerformClick()));
				};
				// The page's reply comes back on another thread than the control's.
				var worker = Task.Run(editor.ShowImageProperties);
				var until = DateTime.Now.AddSeconds(5);
				while ((!worker.IsCompleted || crossThread == null) && DateTime.Now < until)
					Application.DoEvents();
			}
			// False means the dialog lives on the UI thread even though ShowImageProperties ran on
			// a worker. Accepting then sends setImageSize with the page's 640 by 400.
			Assert.False(crossThread);
			Assert.Equal("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, 640, 400, true, true);", Last);
		}

		[Fact]
		public void InsertTableTakesCaretAlignment()
		{
			Load();
			Page(Font("justifyRight", false));
			editor.InsertTable(2, 5);
			// Whitespace is collapsed so only tokens are compared. The defaults give border 1,
			// padding 2, spacing 0 and width 100%, and justifyRight at the caret becomes align
			// right.
			Assert.Equal("var table = document.createElement('table');table.border = 1; editTableRowColumns(table, 2, 5); table.align = \"right\" "
				+ "table.cellPadding = \"2\"; table.cellSpacing = \"0\"; table.title = \"\"; table.summary = \"\" table.width = \"100%\"; table.style.width = ''; "
				+ "table.createTFoot();document.execCommand('InsertHTML', false, table.outerHTML);", Regex.Replace(Last, @"\s+", " "));
		}

		[Theory]
		[InlineData(PasteMode.System, true, "<b>h</b>")]
		[InlineData(PasteMode.System, false, "t&nbsp; &lt;u&gt;")]
		[InlineData(PasteMode.SystemNoFormat, true, "t&nbsp; &lt;u&gt;")]
		[InlineData(PasteMode.User, true, "user")]
		[InlineData(PasteMode.Cancel, true, null)]
		public void PasteInEachMode(PasteMode mode, bool html, string expected)
		{
			Load();
			// CopyToClipboard puts both HTML and text; SetText leaves text only. System mode then
			// inserts that text HTML-escaped, with a non-breaking space for the double space.
			if (html)
				ClipboardHelper.CopyToClipboard("<b>h</b>", "t  <u>");
			else
				Clipboard.SetText("t  <u>");
			string seen = null;
			// PasteNeeded chooses the mode and offers user HTML. BeforePaste records what will be
			// inserted, and it stays null when Cancel skips the insert.
			editor.PasteNeeded += (s, e) => { e.Mode = mode; e.PasteHtml = "user"; };
			editor.BeforePaste += (s, e) => seen = e.PasteHtml;
			editor.Paste();
			Assert.Equal(expected, seen);
			// Cancel inserts nothing, but the links are still refreshed.
			Assert.Equal((expected == null ? "" : Inserted("insertHTML", expected) + "|") + "if (typeof(isLoaded) !== 'undefined') { setLinksCallbacks() }", string.Join("|", Sent));
		}

		[Theory]
		[InlineData(null, "insertText", "t  <u>")]
		[InlineData("<i>x</i>", "insertHTML", "<i>x</i>")]
		public void PastePlainInsertsText(string change, string command, string value)
		{
			Load();
			ClipboardHelper.CopyToClipboard("<b>h</b>", "t  <u>");
			// A null change keeps the clipboard text, which goes in through insertText; any
			// replacement switches the command to insertHTML.
			editor.BeforePaste += (s, e) => e.PasteHtml = change ?? e.PasteHtml;
			editor.PastePlain();
			Assert.Equal(Inserted(command, value), Last);
		}

		[Theory]
		[InlineData(Keys.Control | Keys.I, false, false, true, "execCommandText('italic', null)")]
		[InlineData(Keys.Control | Keys.U, true, true, false, null)]
		[InlineData(Keys.Control | Keys.V, true, false, true, "Paste()")]
		[InlineData(Keys.Control | Keys.Z, true, false, true, "Undo()")]
		[InlineData(Keys.Control | Keys.Z, false, false, true, null)]
		[InlineData(Keys.Control | Keys.Shift | Keys.V, true, false, true, "insertText")]
		public void ProcessCmdKeyRunsShortcuts(Keys keys, bool shortcuts, bool readOnly, bool handled, string expected)
		{
			editor.ShortcutsEnabled = shortcuts;
			editor.ReadOnly = readOnly;
			Load();
			Clipboard.SetText("t");
			Assert.Equal(handled, editor.Key(keys));
			// When expected is null, Contains("") would match any script, so this assertion
			// requires Sent to be empty.
			Assert.Equal(expected != null, Sent.Any(s => s.Contains(expected ?? "")));
		}

		/// <summary>
		/// With tooltips on, the percent escape is decoded (%7E becomes ~) before LinkUrlNeeded is
		/// raised; with tooltips off, the event never fires.
		/// </summary>
		[Theory]
		[InlineData("http://a.b/%7Ex", true, "http://a.b/~x")]
		[InlineData("http://a.b/", false, null)]
		public void LinkHoverAsksLinkUrl(string href, bool showToolTip, string expected)
		{
			Load();
			string url = null;
			editor.ShowLinkToolTip = showToolTip;
			editor.LinkUrlNeeded += (s, e) => url = e.Url;
			PageCalls("linkMouseEnter", "a", "a", null, href);
			Assert.Equal(expected, url);
		}

		[Fact]
		public void PageCallbacksRaiseEvents()
		{
			Load();
			int modified = 0, selection = 0;
			editor.Modified += (s, e) => modified++;
			editor.SelectionChanged += (s, e) => selection++;
			PageCalls("textModified", null, "");
			Assert.Equal((1, 0), (modified, selection));
			PageCalls("selectionChange", null, "");
			Assert.Equal((1, 1), (modified, selection));
		}

		[Fact]
		public void NestedSuspendSendsOuterPair()
		{
			Load();
			editor.SuspendModifyEvents(Frame);
			editor.SuspendModifyEvents(Frame);
			editor.ResumeModifyEvents(Frame);
			editor.ResumeModifyEvents(Frame);
			// Suspends nest: only the outermost pair sends allowModify, so two suspends and two
			// resumes produce exactly two scripts.
			Assert.Equal(new[] { "allowModify = false; ", "allowModify = true; " }, Sent);
		}

		[Theory]
		[InlineData(false, true)]
		[InlineData(true, true)]
		[InlineData(true, false)]
		public void InsertImageScaledToPreset(bool base64, bool exists)
		{
			Load();
			// The space and hash check URL escaping: file links get %20 and %23, while base64
			// embeds the file bytes. A missing file inserts empty HTML.
			string path = Path.Combine(Path.GetTempPath(), "image #1.png");
			new Bitmap(600, 400).Save(path);
			if (!exists)
				File.Delete(path);
			editor.InsertImagesAsBase64Encoded = base64;
			editor.InsertImage(path);
			string src = !exists ? null : base64 ? "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(path)) : "file://" + path.Replace(" ", "%20").Replace("#", "%23");
			// The 600x400 bitmap is inserted at 300x200, half its size.
			Assert.Equal(Inserted("insertHTML", exists ? $"<img src=\"{src}\" border=\"0\" width=\"300\" height=\"200\"/>" : ""), Last);
		}

		// Enters the values in the dialog's fields, in order, and confirms.
		private static DialogResult Enter(Form dialog, params object[] values)
		{
			dialog.Shown += (s, e) =>
			{
				// Takes the non-label children of the first container in creation order. An int
				// selects a combo index unless the field is numeric, and any other value is set as
				// text.
				var fields = dialog.Controls[0].Controls.Cast<Control>().Where(c => !(c is Label)).ToList();
				for (int i = 0; i < values.Length; i++)
				{
					if (fields[i] is NumericUpDown number)
						number.Value = (int)values[i];
					else if (fields[i] is CheckBox check)
						check.Checked = (bool)values[i];
					else if (values[i] is int index)
						((ComboBox)fields[i]).SelectedIndex = index;
					else
						fields[i].Text = (string)values[i];
				}
				dialog.AcceptButton.PerformClick();
			};
			// Blocks until the Shown handler's accept click closes the dialog, then returns that
			// button's result.
			return dialog.ShowDialog();
		}

		[Fact]
		public void SimpleDialogsHandBackInput()
		{
			var href = new FormEnterHref("a", "b");
			// These two dialogs return Yes on accept; the others return OK.
			Assert.Equal("Yes T l", string.Join(" ", Enter(href, "T", "l"), href.HrefText, href.HrefLink));
			var imageLink = new FormEnterImageAsLink { HrefLink = "x" };
			Assert.Equal("Yes i alt", string.Join(" ", Enter(imageLink, "i", "alt"), imageLink.HrefLink, imageLink.AltText));
			var image = new FormImageProperties();
			Assert.Equal("OK 10 20 False True", string.Join(" ", Enter(image, 10, 20, false, true), image.ImageWidth, image.ImageHeight, image.PreserveProportions, image.EnlargeSmaller));
			var html = new FormEditHtml();
			// Added before Enter's handler, so it runs first and the text box holds the text
			// before OK is clicked.
			html.Shown += (s, e) => html.Controls[0].Text = "<p>";
			Assert.Equal("OK <p>", string.Join(" ", Enter(html), html.HTML));
		}

		[Fact]
		public void TableAndFontDialogsHandBackInput()
		{
			var table = new FormTableProperties { TableProperties = new HtmlTableProperty(true) };
			// Values follow field order: rows 4, columns 6, width 50, unit 0 (Pixel), alignment 2
			// (Center), border 0, padding 3, spacing 1, caption, caption alignment 1 (Right),
			// location 2 (Bottom), title and summary.
			Enter(table, 4, 6, 50, 0, 2, 0, 3, 1, "cap", 1, 2, "t", "s");
			var t = table.TableProperties;
			Assert.Equal("4 6 50 Pixel Center 0 3 1 cap Right Bottom t s", string.Join(" ", t.TableRows, t.TableColumns, t.TableWidth, t.TableWidthMeasurement,
				t.TableAlignment, t.BorderSize, t.CellPadding, t.CellSpacing, t.CaptionText, t.CaptionAlignment, t.CaptionLocation, t.Title, t.Summary));
			var font = new FormFontAttribute
			{
				HtmlFont = new HtmlFontProperty("Arial", HtmlFontSize.Small, true, false, false, false, false, false, 9.5f, GraphicsUnit.Point, HtmlTextAlignment.Left, HtmlTextDirection.Unspecified)
			};
			// Combo index 5 is size 6, which reads back as XLarge. RealSize 9.5 survives because
			// the getter copies it from the font that was set.
			Assert.Equal(DialogResult.OK, Enter(font, "Serif", 5, false, true, true, true, true, true));
			var f = font.HtmlFont;
			Assert.Equal("Serif XLarge False True True True True True 9.5",
				string.Join(" ", f.Name, f.Size, f.Bold, f.Italic, f.Underline, f.Strikeout, f.Subscript, f.Superscript, f.RealSize));
		}

		[Fact]
		public void FindAndSymbolDialogsCallBack()
		{
			string log = "";
			using (var find = new FormFindAndReplace("a", () => log += "reset ", (t, c) => log += t + c,
				(t, r, c) => log += "one" + t + r + c, (t, r, c) => log += "all" + t + r + c, true))
			{
				find.Show();
				// The last text box is the replace field. Clicking every button logs in the order
				// they were added: Close, Replace All, Replace, Find Next.
				find.Controls[0].Controls.OfType<TextBox>().Last().Text = "b";
				find.Controls[0].Controls.OfType<CheckBox>().Single().Checked = true;
				foreach (Button button in find.Controls[1].Controls)
					button.PerformClick();
			}
			Assert.Equal("reset allabTrueoneabTrueaTrue", log);
			using (var symbols = new FormInsertSymbol(FontFamily.GenericSansSerif))
			{
				string symbol = null;
				symbols.SymbolSelected += (s, e) => symbol = e.SelectedSymbol;
				symbols.Show();
				var grid = (DataGridView)symbols.Controls[0];
				// Selecting column 2 of row 0 and accepting reports that cell's symbol.
				grid.CurrentCell = grid[2, 0];
				symbols.AcceptButton.PerformClick();
				Assert.Equal("#", symbol);
			}
		}
	}
}

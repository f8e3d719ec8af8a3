/*
 * Hosts a WYSIWYG HTML editor inside an embedded Chromium browser control and drives all editing
 * by building JavaScript strings and running them in the page. Queries for font, color, selection,
 * image, list and table state go through EvaluateJavaScript; their callbacks unpack CEF list
 * values into property objects and hand them to caller delegates, and UI work is usually
 * marshalled back with BeginInvoke. Page events come back to .NET through the "FunctionCallback"
 * message and are dispatched by name to raise SelectionChanged and Modified, show link tooltips
 * and apply format painting. After a load starts, the first non-idle document change injects the
 * embedded scripts and settings, settles the loaded flag and the modify-suspension counter, and
 * replays keystrokes typed before load. Clipboard messages, keyboard shortcuts and drag-and-drop
 * are intercepted and routed to the same command methods.
 */
using HtmlEditorControl.Resources;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using MailClient.HtmlConversion;
using MailClient.HtmlOperations;
using MailClient.Utils;
using MailClient.Utils.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WinApi;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using MessageBox = MailClient.Common.UI.MessageBox;

namespace HtmlEditorControl
{
	public class HtmlEditorBrowser : CefWebBrowserEx
	{
		private ToolTip toolTipLink;
		/// <summary>
		/// Preset bounding boxes for the named ImageSize values. GetImageAttributes classifies
		/// existing images against them, and SetImageSize and CreateInsertImageHtml size images
		/// from them. Custom and Default have no entry, so indexing with either would throw
		/// KeyNotFoundException; SetImageSize(ImageSize) and CreateInsertImageHtml rule both out
		/// before indexing. The loops over this dictionary take the first entry that matches as
		/// enumerated, so entry order affects the result.
		/// </summary>
		private Dictionary<ImageSize, Size> imageSizes = new Dictionary<ImageSize, Size>()
		{
			{ ImageSize.Large, new Size(1024, 768) },
			{ ImageSize.Medium, new Size(640, 480) },
			{ ImageSize.Small, new Size(300, 200) }
		};

		/// <summary>
		/// Id of a style element the page scripts use for selection styling. It is handed to the
		/// page at injection and registered in the constructor for cleanup.
		/// </summary>
		public readonly string TransparentSelectionStyleName = "transparentSelection";
		/// <summary>
		/// Id of the style element that holds tableStyle. InsertStyle creates it after the scripts
		/// are injected, and the constructor registers it for cleanup.
		/// </summary>
		public readonly string TableDesignStyleName = "tableDesignStyle";
		/// <summary>
		/// Set by PaintFormat together with paintFormatInfo. The next "mouseUp" callback applies
		/// the captured format to the new selection, and cancelPaintFormat then clears both.
		/// </summary>
		private bool formatPainting;
		private bool readOnly;
		private bool showLinkToolTip = true;
		private bool capitalizeFirstLetter = false;
		private bool autoDetectURL = true;
		/// <summary>
		/// Mirrors the page's allowModify global. It starts false and is only flipped by the
		/// outermost Suspend/ResumeModifyEvents pair. Its current value is written into the
		/// injected script, so the page starts in the same state as .NET.
		/// </summary>
		private bool allowModifyEvent = false;
		private bool shortcutsEnabled = true;
		private ImageSize defaultImageInsertSize = ImageSize.Small;
		/// <summary>
		/// Editing-only CSS. It gives tables with border="0" a dashed light-gray outline so they
		/// stay visible while editing, collapses the borders of borderless tables with zero
		/// cellspacing, and styles the resize bars.
		/// </summary>
		private string tableStyle = @"

			.resize_bar_dragging { background-color: #83A9EA; opacity: 0.8}
			.table_resize_bar { -webkit-user-select: none; }
			table[border=""0""], table[border=""0""] td { border: 1px dashed lightgray }
			table[border=""0""][cellspacing=""0""] { border-collapse : collapse }";

		/// <summary>
		/// False from the moment the main frame starts loading until the first non-idle
		/// OnDocumentChange has injected the page scripts. While it is false, OnKeyPress buffers
		/// typed characters and OnDocumentChange takes the injection branch.
		/// </summary>
		private bool loaded;
		/// <summary>
		/// Characters typed while loaded is false. They are inserted once as plain text after the
		/// caret is placed on load, and the builder is then dropped.
		/// </summary>
		private StringBuilder beforeLoadTextBuilder;
		/// <summary>
		/// Nesting depth of SuspendModifyEvents calls. The page is only told at the 0→1 and 1→0
		/// transitions. For example, two suspends followed by one resume leave modify events still
		/// suspended.
		/// </summary>
		private int suspendModifyCounter;
		/// <summary>
		/// Set in ProcessCmdKey when Ctrl+Shift is held on the left Shift with no other key down.
		/// OnKeyUp consumes it and always clears it, so pressing any other key in between cancels
		/// the direction switch.
		/// </summary>
		private bool formatLtr;
		/// <summary>
		/// Right-Shift counterpart of formatLtr, with the same lifecycle between ProcessCmdKey and
		/// OnKeyUp.
		/// </summary>
		private bool formatRtl;
		/// <summary>
		/// Snapshot of font and colors taken by PaintFormat. It is only meaningful while
		/// formatPainting is true.
		/// </summary>
		private TextFormatInfo paintFormatInfo;
		/// <summary>
		/// The single modeless symbol picker. InsertSymbol creates it or restores the existing one,
		/// and InsertSymbolForm_FormClosed disposes it and sets this back to null.
		/// </summary>
		private FormInsertSymbol insertSymbolForm;

		/// <summary>
		/// Class name the page scripts give to table resize bars. It is injected as
		/// RESIZE_BAR_CLASS and registered for cleanup, so the bars can be stripped.
		/// </summary>
		private const string tableResizeBarsClassName = "table_resize_bar";
		/// <summary>
		/// Id of the temporary element that marks the drop position during drag-over. OnDragLeave
		/// and OnDragDrop both delete it by this id.
		/// </summary>
		private const string dragDropSelectionId = "dragDropSelection";

		/// <summary>
		/// Returns this instance. Calls made through WebBrowser and calls made directly on the
		/// control reach the same browser.
		/// </summary>
		public CefWebBrowserEx WebBrowser
		{
			get { return this; }
		}

		/// <summary>
		/// When false, Ctrl+B/I/U are still swallowed by ProcessCmdKey but do nothing.
		/// Ctrl+K/Shift+I/M are not intercepted, and PasteInternal switches to plain-text paste.
		/// </summary>
		[DefaultValue(true)]
		public bool ShortcutsFormattingEnabled { get; set; } = true;

		/// <summary>
		/// TRUE if tooltips are to be shown
		/// </summary>
		[DefaultValue(true)]
		public bool ShowLinkToolTip
		{
			get { return showLinkToolTip; }
			set { showLinkToolTip = value; }
		}

		/// <summary>
		/// Indicates whether or not the first letter should be capitalized after a sentence (onkeypress)
		/// </summary>
		[DefaultValue(false)]
		public bool CapitalizeFirstLetter
		{
			get { return capitalizeFirstLetter; }
			set { capitalizeFirstLetter = value; }
		}

		/// <summary>
		/// Indicates whether or not links should be detected (onkeypress)
		/// </summary>
		[DefaultValue(true)]
		public bool AutoDetectURL
		{
			get { return autoDetectURL; }
			// Pushes the new value to the page only when it actually changes and a browser exists.
			// Before that, the value is applied by refreshKeyPressEvents during document
			// injection.
			set
			{
				if (autoDetectURL != value)
				{
					autoDetectURL = value;
					if (this.Browser != null)
						refreshKeyPressEvents();
				}
			}
		}

		/// <summary>
		/// Indicates whether or not the text in the editor is read only
		/// </summary>
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return readOnly; }
			// Applies immediately through the base Editable property. ReadOnly also changes
			// IsInputKey and makes ProcessCmdKey skip every editing shortcut after copy.
			set { readOnly = value; refreshContentEditable(); }
		}

		/// <summary>
		/// Indicates whether or not a shortcut is enabled or disabled.
		/// </summary>
		[DefaultValue(true)]
		public bool ShortcutsEnabled
		{
			get { return shortcutsEnabled; }
			set { shortcutsEnabled = value; }
		}

		[DefaultValue(false)]
		public bool InsertImagesAsBase64Encoded { get; set; } = false;

		/// <summary>
		/// Preset used to size newly inserted images. Custom and Default make CreateInsertImageHtml
		/// write no width or height attributes.
		/// </summary>
		[DefaultValue(ImageSize.Small)]
		public ImageSize DefaultImageInsertSize
		{
			get { return defaultImageInsertSize; }
			set { defaultImageInsertSize = value; }
		}

		/// <summary>
		/// Occurs when the paste operation is needed.
		/// </summary>
		public event EventHandler<PasteNeededEventArgs> PasteNeeded;
		/// <summary>
		/// Handlers may rewrite PasteEventArgs.PasteHtml before it is inserted. Whether a handler
		/// is attached also decides whether Paste reads the clipboard itself or uses native browser
		/// paste.
		/// </summary>
		public event EventHandler<PasteEventArgs> BeforePaste;

		/// <summary>
		/// Raised on the UI thread, through BeginInvoke, whenever the page reports "textModified".
		/// </summary>
		public event EventHandler Modified;
		public event EventHandler SelectionChanged;
		public event EventHandler PaintFormatCancelled;
		public event EventHandler TextFormatChanged;

		protected virtual void OnTextFormatChanged(EventArgs e)
		{
			TextFormatChanged?.Invoke(this, e);
		}

		public event EventHandler<LinkUrlNeededEventArgs> LinkUrlNeeded;

		protected virtual void OnLinkUrlNeeded(LinkUrlNeededEventArgs e)
		{
			LinkUrlNeeded?.Invoke(this, e);
		}

		/// <summary>
		/// Wires the control before any browser exists. It registers the receiver for page
		/// callbacks, registers the editor-only markup with the base cleanup lists, and hooks
		/// LoadStarted so that every load suspends modify events until injection resumes them.
		/// </summary>
		public HtmlEditorBrowser()
			: base()
		{
			toolTipLink = new ToolTip();
			// add a receiver for the function callback
			AddMessageReceiveDelegate("FunctionCallback", webBrowser_JsFunctionCallback);
			this.AllowDrop = true;

			// Registers the ids, style ids and class names that only the editor adds, so that the
			// base cleanup removes them.
			CustomCleanupIds.Add(dragDropSelectionId);

			CustomCleanupCssIds.Add(this.TransparentSelectionStyleName);
			CustomCleanupCssIds.Add(this.TableDesignStyleName);

			CustomCleanupClassNames.Add(tableResizeBarsClassName);

			// Every frame load suspends modify events here. OnDocumentChange resumes them once the
			// scripts are injected.
			WebBrowser.LoadStarted += WebBrowser_LoadStarted;
		}

		/// <summary>
		/// Supplies the editor-specific CEF client in place of the base one.
		/// </summary>
		protected override CefWebClient CreateWebClient()
		{
			return new HtmlEditorCefClient(this);
		}

		/// <summary>
		/// Reapplies ReadOnly once the native browser exists, because a value set earlier could not
		/// reach a browser that did not yet exist.
		/// </summary>
		protected override void OnBrowserAfterCreated(CefBrowser browser)
		{
			base.OnBrowserAfterCreated(browser);

			refreshContentEditable();
		}

		/// <summary>
		/// Assigns JS client-side function calls to given events
		/// </summary>
		private void assignJSCallbacks()
		{
			RegisterFunctionCallback("selectionChange");
			RegisterFunctionCallback("textModified");
			RegisterFunctionCallback("linkMouseEnter", "innerHTML", "innerText");
			RegisterFunctionCallback("linkMouseLeave");
			RegisterFunctionCallback("linkClick", "innerHTML", "innerText");
			RegisterFunctionCallback("windowScroll");
			RegisterFunctionCallback("mouseUp");
		}

		#region Dispose

		/// <summary>
		/// Disposes the tooltip only on explicit disposal, then lets the base release the browser.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				toolTipLink.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Static functions

		// Replaces all combinations of \r and \n to \r\n
		private static string unifyNewLines(string str)
		{
			if (string.IsNullOrEmpty(str)) return str;
			return str.Replace('\r', '\n').Replace("\r\n", "\n").Replace("\n", "\r\n");
		}

		/// <summary>
		/// Escapes plain text by using the HTML entities and by escaping multiple consecutive spaces.
		/// </summary>
		/// <param name="str">String to escape</param>
		public static string HtmlEscapePlain(string str)
		{
			string result = HtmlConversion.HtmlEscape(str);
			// Also escape multiple consecutive spaces
			return ReplaceMultipleSpaces(result);
		}

		/// <summary>
		/// Case-insensitive. Matches a data URI whose media type starts with svg, such as
		/// "data:image/svg+xml;...", or a path ending in ".svg". Any other extension returns false.
		/// </summary>
		public static bool IsSvgImage(string path)
		{
			return path.StartsWith("data:image/svg", StringComparison.OrdinalIgnoreCase)
				|| Path.GetExtension(path).Equals(".svg", StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		public void SetCaretOnStart()
		{
			// Off macOS, and whenever focus is outside this control, the selection is only
			// cleared. Only on macOS with focus inside the control is a collapsed range placed at
			// offset 0 of the body.
			string javascript = !this.IsRunningOnMac() || !Contains(Control.FromChildHandle(Win32.GetFocus())) ?
				"window.getSelection().removeAllRanges();" : //avoid evaluating blurred content on macOS single Wkwebview (which steals focus) when multiple CefHtmlEditors are in dialog
				@"if (document.body)
				{
					var range = document.createRange(); 
					var selection = document.getSelection();
					range.setStart(document.body, 0);
					range.setEnd(document.body, 0); 
					selection.removeAllRanges(); 
					selection.addRange(range);
				}";

			WebBrowser.ExecuteJavaScript(javascript);
		}

		/// <summary>
		/// Gets the context in which the paste operation is about to occur.
		/// </summary>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetPasteContext(HtmlCallback callback)
		{
			// Returns the tag name of the element that contains the start of the first selection
			// range, or an empty string when there is no range.
			string javaScript = @"var selection = document.getSelection(); if (selection.rangeCount > 0 && selection.getRangeAt(0).startContainer.parentNode) selection.getRangeAt(0).startContainer.parentNode.tagName; else """";";
			EvaluateJavaScript(javaScript, (message) =>
			{
				using (var result = message.Arguments)
				{
					callback(result.GetString(0));
				}
			});
		}

		/// <summary>
		/// Retrieves font attributes at the caret position.
		/// </summary>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetFontAttributes(FontAttributesCallback callback)
		{
			// Builds a 13-entry array. The order of the entries is the index contract for the
			// reader below, so any change here must be mirrored there.
			const string javaScript = @"
				var arr = new Array();

				var selection = document.getSelection();
				var focusNode = selection.focusNode;
				var anchorNode = selection.anchorNode;

				var node = focusNode;
				if (node && node.nodeType != Node.ELEMENT_NODE)	// take the parent element if this is text node
					node = node.parentNode;


				var boldCommands = typeof(countCommands) != 'undefined' ? countCommands('bold') : 0;
				var italicCommands = typeof(countCommands) != 'undefined' ? countCommands('italic') : 0;
				var underlineCommands = typeof(countCommands) != 'undefined' ? countCommands('underline') : 0;
				var strikethroughCommands = typeof(countCommands) != 'undefined' ? countCommands('strikethrough') : 0;

				var fontName = document.queryCommandValue('fontName');

				if (typeof(trim) !== 'undefined')
					arr.push(trim(fontName, '""'));
				else
					arr.push(fontName);
				arr.push(document.queryCommandValue('fontsize'));
				arr.push(document.queryCommandState('bold') ? boldCommands % 2 == 0 : boldCommands % 2 == 1);
				arr.push(document.queryCommandState('italic') ? italicCommands % 2 == 0 : italicCommands % 2 == 1);
				arr.push(document.queryCommandState('underline') ? underlineCommands % 2 == 0 : underlineCommands % 2 == 1);
				arr.push(node != null ? window.getComputedStyle(node).getPropertyValue('font-size') : null);
				arr.push(typeof(getAlignment) != 'undefined' ? getAlignment() : '');
				arr.push(typeof(getImage) != 'undefined' ? getImage() != null : false);
				arr.push(document.queryCommandState('strikethrough') ? strikethroughCommands % 2 == 0 : strikethroughCommands % 2 == 1);
				arr.push(document.queryCommandState('subscript'));
				arr.push(document.queryCommandState('superscript'));
				arr.push(typeof(isLtr) != 'undefined' ? isLtr() : '');
				arr.push(typeof(isRtl) != 'undefined' ? isRtl() : '');

				// return
				arr;";

			EvaluateJavaScript(javaScript, (message) =>
			{
				using (var result = message.Arguments)
				{
					using (var resultList = result.GetList(0))
					{
						// Reads index 7 first, because a selected image forces every text-style
						// flag below to false.
						bool imageSelected = resultList.GetBool(7);

						string fontName = resultList.GetString(0) ?? string.Empty;
						string fontSize = resultList.GetString(1) ?? string.Empty;

						bool bold = !imageSelected && resultList.GetBool(2);
						bool italic = !imageSelected && resultList.GetBool(3);
						bool underline = !imageSelected && resultList.GetBool(4);

						// Computed CSS size such as "13.5px" or "10pt". It feeds realSize and
						// fontUnit.
						string fontSizeWithMeasurement = resultList.GetString(5) ?? string.Empty;
						var fontUnit = GraphicsUnit.Point;

						bool strikeout = !imageSelected && resultList.GetBool(8);
						bool subscript = !imageSelected && resultList.GetBool(9);
						bool superscript = !imageSelected && resultList.GetBool(10);

						float realSize = 0;
						// Parses with the invariant culture so the decimal point is always '.'.
						// For example, "13.5px" gives 13.5 Pixel and "10pt" gives 10 Point. Any
						// other unit, such as "em", leaves realSize at 0 with the unit Point.
						if (!string.IsNullOrEmpty(fontSizeWithMeasurement))
						{
							if (fontSizeWithMeasurement.EndsWith("px", StringComparison.InvariantCultureIgnoreCase))
							{
								fontSizeWithMeasurement = fontSizeWithMeasurement.Substring(0, fontSizeWithMeasurement.Length - 2).Trim();
								float.TryParse(fontSizeWithMeasurement, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out realSize);
								fontUnit = GraphicsUnit.Pixel;
							}
							else if (fontSizeWithMeasurement.EndsWith("pt", StringComparison.InvariantCultureIgnoreCase))
							{
								fontSizeWithMeasurement = fontSizeWithMeasurement.Substring(0, fontSizeWithMeasurement.Length - 2).Trim();
								float.TryParse(fontSizeWithMeasurement, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out realSize);
								fontUnit = GraphicsUnit.Point;
							}
						}

						int fontSizeNum;
						// The fontsize command value is an HTML size step. An empty or non-numeric
						// value leaves 0, which is cast to HtmlFontSize unchanged.
						int.TryParse(fontSize, out fontSizeNum);

						HtmlTextAlignment justification;

						//Cef3 js-inserted text due to a missing root-block often results in a duplicate 'font' tag with some additional inline styles.
						//The first 'font' tag has the quotation marks around the font name replaced with single quotes.
						//The second 'font' tag has no such change.
						//Here we extract the first duplicate 'font' tag single quoted font name,
						//as JS code returned font name with no single quotes, which in turn matched the second duplicate 'font' tag which takes precedence in Cef3
						//(results in requested but ignored text change on styling buttons click)
						if (fontName.Length > 0 && fontName[0] == '\'')
						{
							int lastIndexOfSingleQuote = fontName.IndexOf('\'', 1);
							if (lastIndexOfSingleQuote > 1)
							{
								fontName = fontName.Substring(1, lastIndexOfSingleQuote - 1);
							}
						}

						// The default is Left, so justifyLeft, an empty value and unknown values
						// all map to Left.
						justification = HtmlTextAlignment.Left;
						switch (resultList.GetString(6))
						{
							case "justifyRight":
								justification = HtmlTextAlignment.Right;
								break;
							case "justifyCenter":
								justification = HtmlTextAlignment.Center;
								break;
							case "justifyFull":
								justification = HtmlTextAlignment.Justify;
								break;
						}

						// When both flags are true, left-to-right wins.
						bool isLtr = resultList.GetBool(11);
						bool isRtl = resultList.GetBool(12);

						var textDirection = HtmlTextDirection.Unspecified;
						if (isLtr)
							textDirection = HtmlTextDirection.LeftToRight;
						else if (isRtl)
							textDirection = HtmlTextDirection.RightToLeft;


						callback(new HtmlFontProperty(fontName, (HtmlFontSize)fontSizeNum,
							bold, italic, underline, strikeout, superscript, subscript,
							realSize, fontUnit, justification, textDirection));
					}
				}
			});
		}

		/// <summary>
		/// Retrieves font colors
		/// </summary>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetFontColor(FontColorCallback callback)
		{
			// Evaluates both scripts in one round trip; their results arrive at argument indexes 0
			// and 1. The background walk starts at the focus node's parent and climbs until the
			// body. Inside one element, style.backgroundColor overrides the older color attributes
			// because it is checked last.
			EvaluateJavaScript(new string[]
			{
				"document.queryCommandValue('ForeColor')",
				@"
					var selection = document.getSelection();
					var node = selection ? selection.focusNode : null; 
					if (node)
						node = node.parentNode;
					var ret = '';
					if (node && node.nodeType == Node.ELEMENT_NODE)
					{
						do {
								if (node.bgColor)
									ret = node.bgColor;
								if (node.backColor)
									ret = node.backColor;
								if (node.backgroundColor)
									ret = node.backgroundColor;
								if (node.style.backgroundColor)
									ret = node.style.backgroundColor;

								if (ret)
									break;

								node = node.parentElement;
							} while (node && node != document.body);
					}
					ret;"
			}, (message) =>
			{
				using (var result = message.Arguments)
				{
					Color textColor = GetColorFromString(result.GetString(0));
					// An unparsable or empty text color falls back to black. The background color
					// is passed on even when empty, so callers must handle Color.Empty.
					if (textColor.IsEmpty) textColor = Color.Black;

					Color backColor = GetColorFromString(result.GetString(1));

					callback(textColor, backColor);
				}
			});
		}


		/// <summary>
		/// Retrieves the word at the pint
		/// </summary>
		/// <param name="p">Location to check</param>
		/// <param name="moveCaret">Determines whether or not the caret should be moved to the given position</param>
		/// <param name="selectWord">Determines whether or not the word at the position should be selected</param>
		/// <param name="preserveSelectionAtPoint">Determines whether or not the selected text (if any) at the position should not be modified</param>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetWordAt(Point p, bool moveCaret, bool selectWord, bool preserveSelectionAtPoint, StringDelegate callback)
		{
			// Page coordinates are embedded as JS literals. exists is true only when the point
			// lies inside a non-empty current selection, and then neither moveCaret nor selectWord
			// changes the selection. A word is produced only when the point lands in a text node;
			// otherwise the script yields null.
			var javascript = $@"
			var word = null;
			var selection = document.getSelection();
			var range = document.caretRangeFromPoint({p.X.ToJS()}, {p.Y.ToJS()});

			var exists = false;
			if ({preserveSelectionAtPoint.ToJS()} && selection.rangeCount > 0) {{
				var current = selection.getRangeAt(0);
				var beg = range.compareBoundaryPoints(Range.START_TO_START, current);
				var end = range.compareBoundaryPoints(Range.END_TO_END, current);
				var len = current.compareBoundaryPoints(Range.START_TO_END, current);
				exists = (beg >= 0) && (end <= 0) && (len != 0);
			}}

			if (range.startContainer.nodeType === Node.TEXT_NODE) {{
				if ({moveCaret.ToJS()} && !exists) {{
					selection.removeAllRanges();
					selection.addRange(range);
				}}
				range.expand('word');
				word = range.toString().trim();
				if ({selectWord.ToJS()} && !exists) {{
					var selection = document.getSelection();
					selection.removeAllRanges();
					selection.addRange(range);
				}}
			}}
			word;
			";

			MessageDelegate action = (message) =>
			{
				using (var result = message.Arguments)
				{
					callback(result.GetString(0));
				}
			};

			EvaluateJavaScript(javascript, action);
		}

		/// <summary>
		/// Retrieves attributes of current selection
		/// </summary>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetSelectionAttributes(SelectionAttributesCallback callback)
		{
			// Three scripts run in one evaluation, and their results map to indexes 0, 1 and 2.
			// The second and third scripts move the selection temporarily and restore the original
			// range, so the user's selection is unchanged afterwards.
			string js1 = "typeof(getTable) !== 'undefined' ? getTable() != null : false;";
			string js2 = @"	
					var selection = document.getSelection();
					if (selection.rangeCount > 0)
					{
						var originalRange = selection.getRangeAt(0);
					
						selection.modify('move', 'backward', 'word');
						selection.modify('extend', 'forward', 'word');
					
						var word = selection.toString().trim();

						selection.removeAllRanges();
						selection.addRange(originalRange);

						word;
					}";
			// Counts the characters between the caret and the start of its word. For example, with
			// the caret after "hel" in "hello", extending backward selects "hel", giving 3. A
			// caret at a word start gives 0.
			string js3 = @"	
					var selection = document.getSelection();
					if (selection.rangeCount > 0)
					{
						var originalRange = selection.getRangeAt(0);
					
						// determine the position inside the current word
						selection.modify('extend', 'backward', 'word');
						var position = 0;
						if (selection.toString())
							position = selection.toString().length;

						selection.removeAllRanges();
						selection.addRange(originalRange);

						position;
					}";
			EvaluateJavaScript(new string[] { js1, js2, js3 }, (message) =>
			{
				using (var result = message.Arguments)
				{
					callback(new HtmlSelectionProperty()
					{
						TableSelected = result.GetBool(0),
						CurrentWord = result.GetString(1) ?? string.Empty,
						PositionInsideWord = result.GetInt(2)
					});
				}
			});
		}

		/// <summary>
		/// Retrieves attributes of current image
		/// </summary>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetImageAttributes(ImageAttributesCallback callback)
		{
			// Data URIs are cut at the first comma. For example, "data:image/png;base64,iVBOR..."
			// is reported as "data:image/png;base64", and a data URI without a comma is reported
			// as "". Without a selected image the array stays empty.
			var javascript = @"
				var image = getImage();
				var arr = new Array();
				if (image)
				{
					arr.push(image.hasAttribute('width'));
					arr.push(image.hasAttribute('height'));
					arr.push(image.width);
					arr.push(image.height);
					arr.push(image.naturalWidth);
					arr.push(image.naturalHeight);
					var src = image.src;
					if (src.startsWith('data:')) {
						var i = src.indexOf(',');
						if (i > 0) {
							src = src.substr(0, i);
						}
						else {
							src = '';
						}
					}
					arr.push(src);
					arr.push(image.alt);
				}

				// return
				arr;";

			EvaluateJavaScript(javascript, message =>
			{
				using (var result = message.Arguments)
				{
					using (var resultList = result.GetList(0))
					{
						// Exactly 8 entries means an image was found. Otherwise sizes become -1
						// and strings empty, and both classifications below end up Custom.
						bool correct = resultList.Count == 8;
						bool bWidthSet = correct && resultList.GetBool(0);
						bool bHeightSet = correct && resultList.GetBool(1);
						int imageWidth = correct ? resultList.GetInt(2) : -1;
						int imageHeight = correct ? resultList.GetInt(3) : -1;
						int imageOriginalWidth = correct ? resultList.GetInt(4) : -1;
						int imageOriginalHeight = correct ? resultList.GetInt(5) : -1;
						string imageSrc = correct ? resultList.GetString(6) : string.Empty;
						string imageAlt = correct ? resultList.GetString(7) : string.Empty;

						ImageSize original = ImageSize.Custom;
						// An image with neither a width nor a height attribute starts as Default.
						// The loop below still overrides this when the displayed size fits a
						// preset.
						if (!bWidthSet && !bHeightSet)
							original = ImageSize.Default;

						foreach (var kvp in imageSizes)
						{
							// A preset matches when one displayed dimension equals the preset
							// exactly and the other fits within it. For example, 640x400 matches
							// Medium because the width equals 640 and 400 ≤ 480.
							if (imageWidth == kvp.Value.Width && imageHeight <= kvp.Value.Height || imageHeight == kvp.Value.Height && imageWidth <= kvp.Value.Width)
							{
								original = kvp.Key;
								break;
							}
						}

						ImageSize sizeSmaller = ImageSize.Custom;
						foreach (var kvp in imageSizes)
						{
							// Picks the first preset that the natural size reaches in either
							// dimension. For example, 800x600 fails Large (1024x768) but reaches
							// Medium because 800 ≥ 640. An image smaller than every preset stays
							// Custom.
							if (imageOriginalWidth >= kvp.Value.Width || imageOriginalHeight >= kvp.Value.Height)
							{
								sizeSmaller = kvp.Key;
								break;
							}
						}

						callback(new HtmlImageProperty(original, new Size(imageWidth, imageHeight),
							new Size(imageOriginalWidth, imageOriginalHeight),
							sizeSmaller, imageSrc, imageAlt));
					}

				}
			});
		}

		/// <summary>
		/// Retrieves current list type
		/// </summary>
		/// <param name="callback">Method to call when the value is returned</param>
		public void GetListAttributes(HtmlCallback callback)
		{
			// Yields null when the page helper getListType is not loaded.
			EvaluateJavaScript("typeof(getListType) != 'undefined' ? getListType() : null", message =>
			{
				using (var result = message.Arguments)
				{
					callback(result.GetString(0));
				}
			});
		}

		/// <summary>
		/// Suspends the firing of modify events.
		/// </summary>
		public void SuspendModifyEvents(CefFrame frame)
		{
			// Only the outermost suspend changes state. Nested calls just raise the counter, so
			// each call needs a matching ResumeModifyEvents.
			if (suspendModifyCounter == 0)
			{
				allowModifyEvent = false;
				string script = "allowModify = false; ";
				WebBrowser.ExecuteJavaScript(script, frame);
			}
			suspendModifyCounter++;
		}

		/// <summary>
		/// Resumes the firing of modify events
		/// </summary>
		public void ResumeModifyEvents(CefFrame frame)
		{
			// Re-enables page modify notifications only when the counter returns to exactly 0.
			suspendModifyCounter--;

			if (suspendModifyCounter == 0)
			{
				allowModifyEvent = true;
				string script = "allowModify = true; ";
				WebBrowser.ExecuteJavaScript(script, frame);
			}
		}

		/// <summary>
		/// Keeps the page editable state as the inverse of ReadOnly.
		/// </summary>
		private void refreshContentEditable()
		{
			WebBrowser.Editable = !readOnly;
		}

		/// <summary>
		/// Refreshes the keydetect event
		/// </summary>
		private void refreshKeyPressEvents()
		{
			// bool.ToString gives "True" or "False", and ToLower turns that into valid JS
			// literals, for example "allowLinksDetect = true; capitalizeFirstLetter = false; ".
			string script = string.Format("allowLinksDetect = {0}; capitalizeFirstLetter = {1}; ",
				autoDetectURL.ToString().ToLower(), capitalizeFirstLetter.ToString().ToLower());
			WebBrowser.ExecuteJavaScript(script);
		}

		/// <summary>
		/// Called whenever a JavaScript function call is captured
		/// This is considered a way to call .NET methods from within JavaScript
		/// </summary>
		private void webBrowser_JsFunctionCallback(CefProcessMessage message, CefFrame frame)
		{
			// Argument 0 is the callback name. The link events also carry a rectangle dictionary
			// at index 3 and the href at index 4. SelectionChanged is raised on the delivering
			// thread, while every other branch posts its UI work with BeginInvoke.
			using (var jsargs = message.Arguments)
			{
				string funcName = jsargs.GetString(0);
				if (funcName == "selectionChange")
				{
					if (SelectionChanged != null)
						SelectionChanged(this, EventArgs.Empty);
				}
				else if (funcName == "linkMouseEnter")
				{
					Rectangle linkRect;
					string href = jsargs.GetString(4);

					// Nothing is shown for links without an href or when tooltips are turned off.
					if (string.IsNullOrEmpty(href) || !showLinkToolTip)
						return;

					using (CefDictionaryValue rectDictionary = jsargs.GetDictionary(3))
					{
						linkRect = getRectFromJSRect(rectDictionary);
					}

					// The tooltip is skipped while exactly Ctrl is held. Otherwise the href is
					// unescaped, passed through LinkUrlNeeded for rewriting and cut to 128
					// characters plus an ellipsis (a 200-character URL becomes 129 characters). It
					// is then placed below the link in scaled coordinates, with X clamped to at
					// least 0 and Y to at most the control height.
					BeginInvoke((MethodInvoker)delegate
					{
						if (Control.ModifierKeys != Keys.Control)
						{
							try
							{
								href = Uri.UnescapeDataString(href);
							}
							catch (UriFormatException)
							{
							}
							LinkUrlNeededEventArgs e = new LinkUrlNeededEventArgs(href);
							OnLinkUrlNeeded(e);
							href = e.Url;
							if (href.Length > 128)
								href = href.Substring(0, 128) + "…";
							string copy = Resources.htmleditorcontrol_base.CtrlClickToFollowLink;
							// On macOS the hint text says Shift instead of Ctrl.
							if (this.IsRunningOnMac()) copy = copy.Replace("Ctrl+", "Shift+");
							toolTipLink.Show(string.Format("{0}\r\n{1}", href, copy), this,
								        Math.Max(0, ScaleUtils.Scale(this, linkRect.X)),
										Math.Min(ScaleUtils.Scale(this, linkRect.Bottom), Height));
						}
					});
				}
				else if (funcName == "linkMouseLeave")
				{
					BeginInvoke((MethodInvoker)delegate
					{
						toolTipLink.Hide(this);
					});
				}
				else if (funcName == "linkClick")
				{
					string href = jsargs.GetString(4);
					// Navigates only on a click with exactly Ctrl held, by loading the href into
					// this browser.
					if (Control.ModifierKeys == Keys.Control)
					{
						if (!string.IsNullOrEmpty(href))
						{
							Load(href);
						}
					}
				}
				else if (funcName == "windowScroll")
				{
					// Hides the link tooltip on scroll, because its position no longer matches the
					// link.
					BeginInvoke((MethodInvoker)delegate
					{
                        toolTipLink.Hide(this);
					});
				}
				else if (funcName == "mouseUp")
				{
					// The captured info survives cancelPaintFormat below, which nulls
					// paintFormatInfo before the asynchronous GetFontAttributes answer arrives.
					// Style flags are toggled only where the new selection differs. The size is
					// rounded to one decimal, so 10.56 becomes 10.6. The highlight is always set,
					// and an empty back color becomes transparent.
					BeginInvoke((MethodInvoker)delegate
					{
						// if painting the format, apply it and disable painting
						if (formatPainting && paintFormatInfo != null)
						{
							var info = paintFormatInfo;
							GetFontAttributes(prop =>
							{
								if (prop.Bold != info.FontStyle.Bold) FormatBold();
								if (prop.Italic != info.FontStyle.Italic) FormatItalic();
								if (prop.Underline != info.FontStyle.Underline) FormatUnderline();
								if (prop.Strikeout != info.FontStyle.Strikeout) FormatStrikeout();
								if (prop.Subscript != info.FontStyle.Subscript) FormatSubscript();
								if (prop.Superscript != info.FontStyle.Superscript) FormatSuperscript();
								SetFont(info.FontStyle.Name);
								SetFontSize((int)Math.Round(info.FontStyle.RealSize * 10) / 10f, info.FontStyle.RealSizeUnit);
								if (!info.TextColor.IsEmpty) SetFontColor(info.TextColor);
								SetHighlightColor(info.BackColor);
							});
						}
						cancelPaintFormat();
					});
				}
				else if (funcName == "textModified")
				{
					BeginInvoke((MethodInvoker)delegate
					{
						if (Modified != null)
							Modified(this, EventArgs.Empty);
					});
				}

			}
		}

		/// <summary>
		/// Only a main-frame load resets loaded, but every frame load suspends modify events until
		/// OnDocumentChange resumes them.
		/// </summary>
		private void WebBrowser_LoadStarted(object sender, LoadStartEventArgs e)
		{
			if (e.Frame.IsMain) loaded = false;
			SuspendModifyEvents(e.Frame);
		}

		/// <summary>
		/// Three paths. The first non-idle change after a load injects scripts and styles and
		/// returns through base at the end. Later non-idle changes call base first, refresh
		/// editability and key settings on HTML or load changes, rebind page events on HTML
		/// changes, and return early. Idle changes only rebind link callbacks before base.
		/// </summary>
		protected override void OnDocumentChange(CefWebBrowserEx.DocumentChangeEventArgs e)
		{
			if (e.ChangeType != CefWebBrowserEx.DocumentChangeType.OnIdle)
			{
				if (!loaded)
				{
					assignJSCallbacks();

					// The three embedded scripts run together in a single call with the editor
					// globals appended. A missing resource stream would fail when the StreamReader
					// is constructed.
					using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_table.js"))
					using (StreamReader sr1 = new StreamReader(s))
					using (Stream s2 = Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_main.js"))
					using (StreamReader sr2 = new StreamReader(s2))
					using (Stream s3 = Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_image.js"))
					using (StreamReader sr3 = new StreamReader(s3))
					{
						string unit = CommonUIUtils.UIFontUnit == GraphicsUnit.Pixel ? "px" : "pt";
						string javaScript = $@"{sr1.ReadToEnd()} {sr2.ReadToEnd()} {sr3.ReadToEnd()} 
								transparentSelectionStyleName = '{TransparentSelectionStyleName}'; 
								allowModify = {allowModifyEvent.ToString().ToLower()};	
								dragDropSelectionId = '{dragDropSelectionId}';
								tableDesignStyleName = '{TableDesignStyleName}';
								RESIZE_BAR_CLASS = '{tableResizeBarsClassName}';
								regex = /{HtmlConversion.LinkOnlyRegularExpression.Replace("/", "\\/")}/i;
								fontUnits = '{unit}';";
						ExecuteJavaScript(javaScript, "editor");
					}

					// Added after the scripts run, as the style element with the id
					// TableDesignStyleName.
					InsertStyle(tableStyle, TableDesignStyleName);

					// refresh the editability since we just refreshed the document
					refreshContentEditable();
					// same with the keypress values
					refreshKeyPressEvents();

					if (!loaded)
					{
						SetCaretOnStart();
						loaded = true;
						// Buffered keystrokes are inserted as plain text after the caret has been
						// placed, and the buffer is then dropped.
						if (beforeLoadTextBuilder != null) WebBrowser.SetSelectedText(beforeLoadTextBuilder.ToString()); //poor man's memoization of pre-load entered text
						beforeLoadTextBuilder = null;
					}

					// Balances the SuspendModifyEvents call from WebBrowser_LoadStarted for this
					// frame.
					ResumeModifyEvents(e.Frame);
					// If the current input language's culture is written right to left, the
					// paragraph is switched to RTL on load. An unknown culture id is ignored.
					short lcid = CommonUIUtils.GetCurrentInputLanguage(0);
					try
					{
						CultureInfo ci = CultureInfo.GetCultureInfo(lcid);
						if (ci.TextInfo.IsRightToLeft)
							FormatRtL();
					}
					catch (CultureNotFoundException)
					{
					}
				}
				else
				{
					base.OnDocumentChange(e);

					if (e.ChangeType == CefWebBrowserEx.DocumentChangeType.HtmlChanged || e.ChangeType == CefWebBrowserEx.DocumentChangeType.Loaded)
					{
						refreshContentEditable();
						refreshKeyPressEvents();
					}

					if (e.ChangeType == CefWebBrowserEx.DocumentChangeType.HtmlChanged)
						WebBrowser.ExecuteJavaScript("assignEvents()");

					return;
				}
			}
			else
			{
				// update links
				ExecuteJavaScriptWithTest("setLinksCallbacks()");
			}

			base.OnDocumentChange(e);
		}

		#region Overridings
		/// <summary>
		/// While editable, every key counts as input, so Tab and the arrow keys reach the editor
		/// instead of moving focus between controls.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			if (ReadOnly)
				return base.IsInputKey(keyData);
			else
				return true;
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 0x300: // WM_CUT:
					// Cut and copy always go through this control's own implementations and never
					// reach the base handler.
					Cut();
					return;

				case 0x301: // WM_COPY
					Copy();
					return;

				case 0x302:// WM_PASTE
					// Paste stops here whenever PasteInternal reports it handled the message. An
					// override that returns false lets the base handle it.
					if (PasteInternal())
						return;
					break;

				case 0x404:
					// This message selects all content and still passes on to the base handler.
					SelectAll();
					break;
			}

			base.WndProc(ref m);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			KeyEventArgs e = new KeyEventArgs(keyData);

			// Copy is checked before ReadOnly, so copying also works in read-only mode. With
			// shortcuts disabled, only the C chord goes to base; other copy chords still call
			// Copy.
			if (e.KeyData.IsCopy())
			{
				if (!ShortcutsEnabled && e.KeyCode == Keys.C)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				Copy();
				return true;
			}

			// In read-only mode, every other key skips the editing shortcuts below.
			if (ReadOnly)
				return base.ProcessCmdKey(ref msg, keyData);

			if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.V)
			{
				// GetKeyState is negative while a key is down. Plain paste runs unless Right Shift
				// is held without Right Ctrl; that combination falls through to the Ctrl+Shift
				// direction handling below.
				if (Win32.GetKeyState((int)Keys.RShiftKey) >= 0 || Win32.GetKeyState((int)Keys.RControlKey) < 0)
				{
					// With shortcuts disabled, the key goes to base, but true is still returned,
					// so no other handler sees it. The same pattern repeats for paste, find, cut,
					// undo and redo below.
					if (!ShortcutsEnabled)
					{
						base.ProcessCmdKey(ref msg, keyData);
						return true;
					}

					// need to remove rtl-marks
					PastePlain();
					return true;
				}
			}
			else
			{
				if (e.KeyData.IsPaste())
				{
					if (!ShortcutsEnabled && e.KeyCode == Keys.V)
					{
						base.ProcessCmdKey(ref msg, keyData);
						return true;
					}

					// Whatever PasteInternal reports becomes the ProcessCmdKey result, so an
					// override returning false lets the key continue to normal processing.
					return PasteInternal();
				}

				if (e.Modifiers == Keys.Control)
				{
					if (e.KeyCode == Keys.F)
					{
						if (!ShortcutsEnabled)
						{
							base.ProcessCmdKey(ref msg, keyData);
							return true;
						}

						ShowFindReplaceDialog(false);
						return true;
					}
				}

				if (e.KeyData.IsCut())
				{
					if (!ShortcutsEnabled)
					{
						base.ProcessCmdKey(ref msg, keyData);
						return true;
					}

					Cut();
					return true;
				}

				if (e.KeyData.IsUndo())
				{
					if (!ShortcutsEnabled)
					{
						base.ProcessCmdKey(ref msg, keyData);
						return true;
					}

					Undo();
					return true;
				}

				if (e.KeyData.IsRedo())
				{
					if (!ShortcutsEnabled)
					{
						base.ProcessCmdKey(ref msg, keyData);
						return true;
					}

					Redo();
					return true;
				}
			}

			// italic
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.I)
			{
				if (ShortcutsFormattingEnabled) FormatItalic();
				return true;
			}
			// underline
			else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.U)
			{
				if (ShortcutsFormattingEnabled) FormatUnderline();
				return true;
			}
			// bold
			else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.B)
			{
				if (ShortcutsFormattingEnabled) FormatBold();
				return true;
			}
			// reverse tab
			else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
			{
				// In a list the text is outdented. Otherwise, with no selected text, the four
				// characters before the caret within the same node are deleted when they are all
				// whitespace; for example, the caret at offset 6 after "ab    " removes offsets
				// 2–6. If nothing was removed, the selection is collapsed to its end.
				string javaScript = @"
									var ret = false;
									if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) 
									{ 
										document.execCommand('outdent', false, null);
										ret = true;
									}
									else
									{
										var selection = document.getSelection();
										
										if (selection.toString().length == 0 && selection.rangeCount > 0)
										{
											var rng = selection.getRangeAt(0);
											if (rng.startOffset >=4)
											{
												rng.setStart(rng.startContainer, rng.startOffset - 4);
												if (rng.toString().trim() == '')
												{
													rng.deleteContents();
													ret = true;
												}
											}

											if (!ret)
												selection.collapseToEnd();
										}
									}

									ret; ";
				EvaluateJavaScript(javaScript, message =>
				{
					using (var result = message.Arguments)
					{
						bool handled = result.GetBool(0);
						// Reports the result as a synthetic Shift+Tab KeyDown whose Handled flag
						// tells listeners whether the page consumed it.
						BeginInvoke((MethodInvoker)delegate
						{
							OnKeyDown(new KeyEventArgs(Keys.Shift | Keys.Tab) { Handled = handled });
						});
					}
				});

				return true;
			}
			// tab
			else if (e.KeyCode == Keys.Tab && !ImmHasMarkedText())
			{
				string javaScript = @"if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) 
									{ document.execCommand('indent', false, null); }
									else
									{ document.execCommand('InsertText', false, '    '); }";
				ExecuteJavaScript(javaScript);

				return true;
			}
			else if (e.KeyCode == Keys.Space && e.Modifiers == Keys.Control)
			{
				// Ctrl+Space strips formatting from the selection.
				FormatRemove();
				return true;
			}

			// The insert shortcuts for link, image and image-as-link need both shortcut switches
			// on. When they are off, these keys fall through to the direction checks and then to
			// base.
			if (ShortcutsEnabled && ShortcutsFormattingEnabled)
			{
				if (e.Modifiers == Keys.Control && e.KeyCode == Keys.K)
				{
					InsertLink();
					return true;
				}
				else if (e.KeyData.HasDisjointModifier() && e.Shift && e.KeyCode == Keys.I)
				{
					InsertImage();
					return true;
				}
				else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.M)
				{
					InsertImageAsLink();
					return true;
				}
			}

			// Ctrl+Shift with Right Shift marks RTL and with Left Shift marks LTR,
			// but only when no other key is down. The switch itself happens on key release in
			// OnKeyUp.
			if (e.KeyData.HasDisjointModifier() && ((Win32.GetKeyState((int)Keys.RShiftKey) & 0x8000) == 0x8000))
			{
				if (countPressedKeysWithoutCtrlShift() == 0)
				{
					formatRtl = true;
					return true;
				}
			}
			else if (e.KeyData.HasDisjointModifier() && ((Win32.GetKeyState((int)Keys.LShiftKey) & 0x8000) == 0x8000))
			{
				if (countPressedKeysWithoutCtrlShift() == 0)
				{
					formatLtr = true;
					return true;
				}
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Always false, so the IME check in the Tab branch never blocks Tab.
		/// </summary>
		private bool ImmHasMarkedText()
		{
			return false;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Fires when Shift is released while Ctrl is held, or Ctrl while Shift is held. The
			// switch applies only when RtlTextUtils finds right-to-left ranges in the input
			// language's native name, so with a left-to-right layout the chord does nothing.
			if (e.KeyData == (Keys.ShiftKey | Keys.Control) || e.KeyData == (Keys.ControlKey | Keys.Shift))
			{
				if (formatLtr || formatRtl)
				{
					short lcidSource = CommonUIUtils.GetCurrentInputLanguage(0);
					try
					{
						CultureInfo cs = CultureInfo.GetCultureInfo(lcidSource);
						List<TextRange> ranges = new List<TextRange>(RtlTextUtils.GetRtlRanges(cs.NativeName));
						if (ranges.Count > 0)
						{
							if (formatRtl)
							{
								FormatRtL();
								e.Handled = true;
							}
							else if (formatLtr)
							{
								FormatLtR();
								e.Handled = true;
							}
						}
					}
					catch (CultureNotFoundException)
					{
					}
				}
			}
			// Cleared on every key release, so the direction flags never outlive a single chord.
			formatRtl = formatLtr = false;
			base.OnKeyUp(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);

			// Keys typed before the page scripts exist are kept and replayed by OnDocumentChange.
			if (!loaded)
			{
				if (beforeLoadTextBuilder == null)
					beforeLoadTextBuilder = new StringBuilder();
				beforeLoadTextBuilder.Append(e.KeyChar);
			}
		}

		#endregion

		#region Public functions

		public void Cut()
		{
			if (Browser == null)
				return;

			CefFrame frame = Browser.GetFocusedFrame();
			// Reads the selection asynchronously, copies both HTML and text formats, and only then
			// empties the selection. A clipboard ExternalException skips the delete as well, so
			// content is never removed without being copied.
			GetSelectedHtmlAndText((selectedHtml, selectedText) =>
			{
				if (!string.IsNullOrEmpty(selectedHtml))
				{
					try
					{
						// copy to clipboard
						ClipboardHelper.CopyToClipboard(selectedHtml, selectedText);

						// delete selection
						WebBrowser.SetSelectedText(string.Empty);
					}
					catch (ExternalException)
					{
					}
				}
			});
		}

		protected virtual bool PasteInternal()
		{
			// Always reports the paste as handled. With formatting shortcuts off, only plain text
			// is pasted.
			if (!ShortcutsFormattingEnabled)
				PastePlain(); 
			else
				Paste();
			
			return true;
		}

		public void Paste()
		{
			// A PasteNeeded handler chooses the mode. Cancel inserts nothing. User inserts the
			// handler's PasteHtml after BeforePaste. Every other mode uses native browser paste
			// when no BeforePaste handler is attached, and otherwise reads the clipboard itself so
			// BeforePaste can rewrite the content.
			PasteNeededEventArgs e = new PasteNeededEventArgs();

			if (PasteNeeded != null)
			{
				PasteNeeded(this, e);
			}

			if (e.Mode == PasteMode.Cancel)
			{
				// DO NOT PASTE
			}
			else if (e.Mode == PasteMode.User)
			{
				if (BeforePaste != null)
					BeforePaste(this, e);

				// show user inserted content
				WebBrowser.SetSelectedHtml(e.PasteHtml);
			}
			else
			{
				if (BeforePaste == null)
				{
					if (Browser != null)
						Browser.GetMainFrame().Paste();
					return;
				}

				try
				{
					PasteEventArgs e2 = null;
					IDataObject obj = Clipboard.GetDataObject();
					// SystemNoFormat skips the HTML format even when it is present, so the text
					// path is taken and the text is entity-escaped.
					if (e.Mode != PasteMode.SystemNoFormat && obj?.GetDataPresent(DataFormats.Html) == true)
					{
						string html = ClipboardHelper.GetHtmlFromDataObject(obj);
						e2 = new PasteEventArgs();
						e2.PasteHtml = html ?? string.Empty;
					}
					else if (obj?.GetDataPresent(DataFormats.Text) == true)
					{
						e2 = new PasteEventArgs();
						e2.PasteHtml = HtmlEscapePlain(Clipboard.GetText());
					}
					
					if (e2 != null)
					{
						BeforePaste(this, e2);

						// show user inserted content
						WebBrowser.SetSelectedHtml(e2.PasteHtml);
						ExecuteJavaScriptWithTest("setLinksCallbacks()");
						return;
					}
				}
				catch (ExternalException)
				{
				}

				// Reached when the clipboard has neither HTML nor text or could not be read. The
				// browser's native paste then runs as a fallback.
				if (Browser != null)
				Browser.GetMainFrame().Paste();
			}

			// update links
			ExecuteJavaScriptWithTest("setLinksCallbacks()");
		}

		public void PastePlain()
		{
			try
			{
				if (Clipboard.ContainsText())
				{
					string txt = Clipboard.GetText();
					if (BeforePaste != null)
					{
						// The escaped text is wrapped in a span only to offer it to BeforePaste.
						// If the handler leaves it unchanged, the raw text is inserted instead, so
						// it takes on the formatting at the caret.
						string source = string.Format("<span>{0}</span>", HtmlEscapePlain(txt));

						PasteEventArgs e = new PasteEventArgs();
						e.PasteHtml = source;
						BeforePaste(this, e);
						if (e.PasteHtml == source)
							WebBrowser.SetSelectedText(txt);
						else
							WebBrowser.SetSelectedHtml(e.PasteHtml);
					}
					else
						WebBrowser.SetSelectedText(txt);
				}
			}
			catch (ExternalException)
			{
				// Clipboard access failures are reported to the user instead of being thrown.
				MessageBox.Show(Resources.htmleditorcontrol_base.PasteOperationFailed, Resources.htmleditorcontrol_base.PasteFailed, MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Does nothing before the browser exists. The history step runs on the main frame.
		/// </summary>
		public void Undo()
		{
			if (Browser != null)
			{
				Browser.GetMainFrame().Undo();

				// on undo, the image selection is lost
				ExecuteJavaScript("scrollToSelectionElement();");
			}
		}

		public void Redo()
		{
			if (Browser != null)
			{
				Browser.GetMainFrame().Redo();

				// on redo, the image selection is lost
				ExecuteJavaScript("scrollToSelectionElement();");
			}
		}

		public void SelectAll()
		{
			// Selects everything in the main frame.
			Browser.GetMainFrame().SelectAll();
		}

		/// <summary>
		/// Inserts a horizontal row at the caret position.
		/// </summary>
		public void InsertLine()
		{
			// Runs a native editing command with an empty value, through execCommand.
			execCommand("InsertHorizontalRule");
		}

		public void InsertSymbol()
		{
			// The font at the caret picks the initial family of the symbol picker. When the name
			// is not an installed family, the control's own font is used. If no synchronization
			// context is current, no picker is shown.
			GetFontAttributes(prop =>
			{
				this.BeginInvoke((MethodInvoker)delegate
				// Synchronization context must also be obtained from GetFontAttributes lambda,
				// as it can be executed on another thread.
				{
					FontFamily fontFamily = null;
					try
					{
						// Unfortunately, there seems to be no way to determine if
						// a specific FontFamily could be used to display an unicode symbol.
						// For some fonts, FontFamily.IsStyleAvailable(FontStyle.Regular)
						// returns True even if the font doesn't support the symbols range.
						fontFamily = new FontFamily(prop.Name);
					}
					catch (ArgumentException)
					{
						// Fallback to default control font on error.
						fontFamily = this.Font.FontFamily;
					}

					SynchronizationContext.Current?.Post(c =>
					{
						if (insertSymbolForm == null)
						{
							// Only one picker exists at a time. Calling again restores the open
							// one instead of creating a second.
							insertSymbolForm = new FormInsertSymbol(fontFamily);
							insertSymbolForm.SymbolSelected += FormInsertSymbol_SymbolSelected;

							insertSymbolForm.FormClosed += InsertSymbolForm_FormClosed;
							insertSymbolForm.Show(this);
						}
						else
							insertSymbolForm.Restore();
					}, null);
				});
			});
		}

		public void ShowFindReplaceDialog(bool replace)
		{
			// The current selected text seeds the search field. The dialog is modal and calls back
			// into FindReplaceReset, FindNext, FindReplaceOne and FindReplaceAll.
			GetSelectedText(text =>
			{
				BeginInvoke((MethodInvoker)delegate
				{
					using (var form = new FormFindAndReplace(text, FindReplaceReset, FindNext, FindReplaceOne, FindReplaceAll, replace))
					{
						form.ShowDialog(this);
					}
				});
			});
		}

		/// <summary>
		/// Resets the search start through SetCaretOnStart; off macOS this only clears the
		/// selection.
		/// </summary>
		public void FindReplaceReset()
		{
			SetCaretOnStart();
		}

		public void FindNext(string findText, bool matchCase)
		{
			// The search text is encoded as a JS string literal. window.find continues from the
			// current selection and returns false when nothing more is found, which triggers the
			// message and reset.
			string script = "window.find('" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(findText,false) + "', " + matchCase.ToString().ToLower() + "); ";
			EvaluateJavaScript(script, message =>
			{
				using (var result = message.Arguments)
				{
					if (!result.GetBool(0))
					{
						BeginInvoke((MethodInvoker)delegate
						{
							MessageBox.Show(Resources.htmleditorcontrol_base.NoMoreOccurrencesFound, Resources.htmleditorcontrol_base.FindAndReplace3,
								MessageBoxButtons.OK, MessageBoxIcon.Information);

							// cleanup
							FindReplaceReset();
						});
					}
				}
			});
		}


		public void FindReplaceOne(string findText, string replaceText, bool matchCase)
		{
			// If the current selection already equals the search text it is replaced directly;
			// otherwise the next match is found and replaced. The script returns false when
			// nothing was replaced.
			string script = "var sel = document.getSelection().toString(); var findText = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(findText,false) + "'; var success = false;if (sel == findText)\tsuccess = true;else\tsuccess = window.find(findText, " + matchCase.ToString().ToLower() + "); if (success) document.execCommand('InsertText', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(replaceText,false) + "'); success;";
			EvaluateJavaScript(script, message =>
			{
				using (var result = message.Arguments)
				{
					if (!result.GetBool(0))
					{
						BeginInvoke((MethodInvoker)delegate
						{
							MessageBox.Show(Resources.htmleditorcontrol_base.AllOccurrencesHaveBeen, Resources.htmleditorcontrol_base.FindAndReplace,
								MessageBoxButtons.OK, MessageBoxIcon.Information);

							// cleanup
							FindReplaceReset();
						});
					}
				}
			});
		}

		public void FindReplaceAll(string findText, string replaceText, bool matchCase)
		{
			// Repeats find-and-replace until window.find fails, counting each replacement, and
			// reports the count. Each InsertText leaves the caret after the inserted text, so the
			// next search starts after it.
			string script = "var count = 0;var replace = '" + JsUtils.JavaScriptStringEncode(replaceText) + "';while(window.find('" + JsUtils.JavaScriptStringEncode(findText) +
				"', " + matchCase.ToString().ToLower() + ")) {\tcount++;\tdocument.execCommand('InsertText', false, replace); }count;";
			EvaluateJavaScript(script, message =>
			{
				using (var result = message.Arguments)
				{
					int found = result.GetInt(0);
					BeginInvoke((MethodInvoker)delegate
					{
						MessageBox.Show(string.Format(Resources.htmleditorcontrol_base.OccurrencesReplaced, found),
							Resources.htmleditorcontrol_base.FindAndReplace2, MessageBoxButtons.OK, MessageBoxIcon.Information);

						// cleanup
						FindReplaceReset();
					});
				}
			});
		}

		/// <summary>
		/// Inserts user-entered text at the caret position via dialog.
		/// </summary>
		public void ShowInsertTextDialog()
		{
			// Whatever the dialog returns is inserted as literal text, never parsed as HTML.
			using (var form = new FormEditHtml())
			{
				form.HTML = "";
				form.ReadOnly = false;
				form.SetCaption(Resources.htmleditorcontrol_base.EnterText);
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					WebBrowser.SetSelectedText(form.HTML);
				}
			}
		}

		/// <summary>
		/// Inserts user-specified HTML at the caret position via dialog.
		/// </summary>
		public void ShowInsertHtmlDialog()
		{
			// The dialog's content is inserted as HTML at the caret.
			using (var form = new FormEditHtml())
			{
				form.HTML = "";
				form.ReadOnly = false;
				form.SetCaption(Resources.htmleditorcontrol_base.EnterHtml);
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					WebBrowser.SetSelectedHtml(form.HTML);
				}
			}
		}

		/// <summary>
		/// Shows an edit window that allows to view and modify selected or entire HTML content.
		/// </summary>
		public void EditHtml()
		{
			// With no selected text the whole document is edited; otherwise only the selection is.
			GetSelectedText(text =>
			{
				if (string.IsNullOrEmpty(text))
					HtmlContentsEdit();
				else
					HtmlSelectedContentsEdit();
			});
		}

		/// <summary>
		/// Gets or sets the inner HTML view.
		/// </summary>
		public void HtmlContentsEdit()
		{
			// Uses the cleaned inner HTML, without the registered editor-only markup,
			// pretty-printed for the dialog. OK replaces the whole body content.
			GetCleanedInnerHtml(html =>
			{
				BeginInvoke((MethodInvoker)delegate
				{
					using (var form = new FormEditHtml())
					{
						form.HTML = HtmlUtils.FormatHtml(html);
						form.ReadOnly = false;
						form.SetCaption( Resources.htmleditorcontrol_base.EditHtml);
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							WebBrowser.SetInnerHtml(form.HTML);
						}
					}
				});
			});
		}

		/// <summary>
		/// Gets or sets the selected HTML view.
		/// </summary>
		public void HtmlSelectedContentsEdit()
		{
			// Same flow as HtmlContentsEdit, but limited to the selection, which OK replaces.
			GetCleanedSelectedHtml(html =>
			{
				BeginInvoke((MethodInvoker)delegate
				{
					using (var form = new FormEditHtml())
					{
						form.HTML = HtmlUtils.FormatHtml(html);
						form.ReadOnly = false;
						form.SetCaption(Resources.htmleditorcontrol_base.EditHtml);
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							WebBrowser.SetSelectedHtml(form.HTML);
						}
					}
				});
			});
		}

		/// <summary>
		/// Inserts the date and time at the caret position.
		/// </summary>
		public void InsertDateTime()
		{
			// Uses one DateTime.Now reading for both parts, so the date and time match, formatted
			// by DateTimeUtils and joined with a space.
			DateTime now = DateTime.Now;
			WebBrowser.SetSelectedText(DateTimeUtils.ToLongDateString(now) + " " + DateTimeUtils.ToLongTimeString(now));
		}


		/// <summary>
		/// Allows inserting or editing a table at the caret position.
		/// </summary>
		public void InsertOrEditTable()
		{
			// Edits the table that contains the caret if there is one; otherwise asks for a new
			// table.
			EvaluateJavaScript("typeof(getTable) !== 'undefined' ? getTable() != null : false;", message =>
			{
				using (var result = message.Arguments)
				{
					if (result.GetBool(0))
						TableEdit();
					else
						InsertTablePrompt();
				}
			});
		}

		/// <summary>
		/// Performs any client-side clean up (removes all resize bars).
		/// </summary>
		public void Cleanup()
		{
			// Skipped until the page scripts are loaded.
			ExecuteJavaScriptWithTest("clearBars();");
		}

		private void TableEdit()
		{
			// Array order is the index contract for the reader below. The width falls back to the
			// computed CSS width when there is no width attribute.
			string javaScript = @"
				var table = getTable();
				var arr = new Array();
				if (table)
				{
					arr.push(table.caption != null ? table.caption.innerText : '');
					arr.push(table.caption != null ? table.caption.align : '');
					arr.push(table.align);
					arr.push(table.border);
					arr.push(table.rows[0].cells.length);
					arr.push(table.rows.length);
					arr.push(table.cellPadding);
					arr.push(table.cellSpacing);
					arr.push(table.width ? table.width : window.getComputedStyle(table).width);
					arr.push(table.title);
					arr.push(table.summary);
				}

				// return
				arr;";

			EvaluateJavaScript(javaScript, message =>
			{
				HtmlTableProperty prop = new HtmlTableProperty(true);
				using (var result = message.Arguments)
				{
					using (var resultList = result.GetList(0))
					{
						prop.CaptionText = resultList.GetString(0) ?? string.Empty;
						// A caption align value fills either the horizontal alignment or the
						// vertical location, depending on which words it matches. Unmatched values
						// keep the defaults of HtmlTableProperty.
						switch ((resultList.GetString(1) ?? string.Empty).ToLower())
						{
							case "left":
								prop.CaptionAlignment = HorizontalAlignOption.Left;
								break;
							case "right":
								prop.CaptionAlignment = HorizontalAlignOption.Right;
								break;
							case "center":
								prop.CaptionAlignment = HorizontalAlignOption.Center;
								break;
							case "top":
								prop.CaptionLocation = VerticalAlignOption.Top;
								break;
							case "bottom":
								prop.CaptionLocation = VerticalAlignOption.Bottom;
								break;
						}
						switch ((resultList.GetString(2) ?? string.Empty).ToLower())
						{
							case "left":
								prop.TableAlignment = HorizontalAlignOption.Left;
								break;
							case "right":
								prop.TableAlignment = HorizontalAlignOption.Right;
								break;
							case "center":
								prop.TableAlignment = HorizontalAlignOption.Center;
								break;
						}
						byte temp;
						// Border, padding and spacing are parsed as bytes, and values that do not
						// parse keep their defaults.
						if (byte.TryParse(resultList.GetString(3) ?? string.Empty, out temp)) prop.BorderSize = temp;
						prop.TableColumns = (byte)resultList.GetInt(4);
						prop.TableRows = (byte)resultList.GetInt(5);
						if (byte.TryParse(resultList.GetString(6) ?? string.Empty, out temp)) prop.CellPadding = temp;
						if (byte.TryParse(resultList.GetString(7) ?? string.Empty, out temp)) prop.CellSpacing = temp;

						string width = resultList.GetString(8);
						if (!string.IsNullOrEmpty(width))
						{
							// "50%" becomes 50 Percent, and "320px" becomes 320 Pixel. A value
							// that does not parse, such as "320.5px", keeps the default width but
							// still sets the measurement. An empty width becomes 0 pixels.
							if (width.TrimEnd().EndsWith("%"))
							{
								ushort w;
								if (ushort.TryParse(width.Remove(width.LastIndexOf("%"), 1), out w))
									prop.TableWidth = w;

								prop.TableWidthMeasurement = MeasurementOption.Percent;
							}
							else
							{
								ushort w;
								if (ushort.TryParse(width.Replace("px", "").Trim(), out w))
									prop.TableWidth = w;

								prop.TableWidthMeasurement = MeasurementOption.Pixel;
							}
						}
						else
						{
							prop.TableWidth = 0;
							prop.TableWidthMeasurement = MeasurementOption.Pixel;
						}

						prop.Title = resultList.GetString(9) ?? string.Empty;
						prop.Summary = resultList.GetString(10) ?? string.Empty;
					}
				}

				// The dialog is shown on the UI thread. OK edits the existing table in place
				// instead of creating one.
				BeginInvoke((MethodInvoker)delegate
				{
					using (FormTableProperties form = new FormTableProperties())
					{
						form.TableProperties = prop;
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							CreateOrEditTable(false, form.TableProperties);
						}
					}
				});

			});
		}

		/// <summary>
		/// Inserts a table at the caret position
		/// </summary>
		/// <param name="rowCount">Number of rows</param>
		/// <param name="columnCount">Number of columns</param>
		public void InsertTable(int rowCount, int columnCount)
		{
			// Inherits the current paragraph alignment: Right and Center carry over, and anything
			// else, including Justify, becomes Left.
			GetFontAttributes(font =>
			{
				HtmlTableProperty props = new HtmlTableProperty(true);
				props.TableRows = (byte)rowCount;
				props.TableColumns = (byte)columnCount;
				HorizontalAlignOption align;
				switch (font.TextAlignment)
				{
					case HtmlTextAlignment.Right:
						align = HorizontalAlignOption.Right;
						break;
					case HtmlTextAlignment.Center:
						align = HorizontalAlignOption.Center;
						break;
					default:
						align = HorizontalAlignOption.Left;
						break;
				}
				props.TableAlignment = align;
				InsertTable(props);
			});
		}

		/// <summary>
		/// Inserts a customized table at the caret position.
		/// </summary>
		private void InsertTable(HtmlTableProperty tableProp)
		{
			CreateOrEditTable(true, tableProp);
		}

		/// <summary>
		/// Creates or edits a table
		/// </summary>
		/// <param name="create">True to create, false to edit,  uses getTable() to retrieve reference to the current table</param>
		private void CreateOrEditTable(bool create, HtmlTableProperty tableProp)
		{
			// undocumented: tables should still apply width and height attributes in HTML 5 (Chrome does it)
			string width = string.Empty;
			// A width is written only when it is positive. Clearing style.width lets the width
			// attribute take effect. For example, 50 Percent produces table.width = "50%".
			if (tableProp.TableWidth > 0)
			{
				string unit = tableProp.TableWidthMeasurement == MeasurementOption.Percent ? "%" : string.Empty;
				width = $"table.width = \"{tableProp.TableWidth}{unit}\"; table.style.width = ''; ";
			}

			string caption = string.Empty;
			// create caption
			if (!string.IsNullOrEmpty(tableProp.CaptionText) || tableProp.CaptionLocation != VerticalAlignOption.Unspecified)
			{
				caption = "var caption = (table.caption != null) ? table.caption : table.createCaption(); caption.innerText = '" +
					JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.CaptionText,false) + "'; ";

				if (tableProp.CaptionLocation != VerticalAlignOption.Unspecified)
					caption += "caption.align = \"" + tableProp.CaptionLocation.ToString() + "\"; ";
			}
			// delete caption on edit
			else if (!create)
			{
				caption = "if (table.caption != null) table.deleteCaption();";
			}

			// Create builds a detached table element; edit changes the table returned by
			// getTable() in place. Title, summary and caption text are JS-encoded, while the
			// numeric and enum values are inserted directly.
			string javaScript = (create ? "var table = document.createElement('table');" : "var table = getTable();") +
				$@"table.border = {tableProp.BorderSize};
								editTableRowColumns(table, {tableProp.TableRows}, {tableProp.TableColumns});
								table.align = ""{tableProp.TableAlignment.ToString().ToLower()}""
								table.cellPadding = ""{tableProp.CellPadding}"";
								table.cellSpacing = ""{tableProp.CellSpacing}"";
								table.title = ""{JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.Title,false)}"";
								table.summary = ""{JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.Summary,false)}""
								{width}
								{caption}";

			// A new table gets a tfoot and is inserted at the caret as HTML through the InsertHTML
			// command.
			if (create)
			{
				// some JS and CSS setup for the table
				javaScript += "table.createTFoot();document.execCommand('InsertHTML', false, table.outerHTML);";
			}

			ExecuteJavaScript(javaScript);
		}

		/// <summary>
		/// Prompts the user for table properties.
		/// </summary>
		public void InsertTablePrompt()
		{
			// The dialog is prefilled with the current paragraph alignment. A table is inserted
			// only when rows and columns are both above zero.
			GetFontAttributes(font =>
			{
				this.BeginInvoke((MethodInvoker)delegate
				{
					using FormTableProperties form = new FormTableProperties();
					HorizontalAlignOption align;

					switch (font.TextAlignment)
					{
						case HtmlTextAlignment.Right:
							align = HorizontalAlignOption.Right;
							break;
						case HtmlTextAlignment.Center:
							align = HorizontalAlignOption.Center;
							break;
						default:
							align = HorizontalAlignOption.Left;
							break;
					}
					form.TableProperties = new HtmlTableProperty(true) { TableAlignment = align };
					if (form.ShowDialog(this) == DialogResult.OK)
					{
						if (form.TableProperties.TableRows > 0 && form.TableProperties.TableColumns > 0)
						{
							InsertTable(form.TableProperties);
						}
					}
				});
			});
		}

		/// <summary>
		/// Inserts table row
		/// </summary>
		public void InsertTableRow()
		{
			// Each table operation also redraws the resize bars for the current table. The four
			// row and column methods differ only in the page helper they call.
			ExecuteJavaScriptWithTest
			(
				"insertTableRow(); " +
				"updateResizeRect(getTable()); "
			);
		}

		/// <summary>
		/// Deletes table row
		/// </summary>
		public void DeleteTableRow()
		{
			ExecuteJavaScriptWithTest
			(
				"deleteTableRow(); " +
				"updateResizeRect(getTable()); "
			);
		}

		/// <summary>
		/// Inserts table column
		/// </summary>
		public void InsertTableColumn()
		{
			ExecuteJavaScriptWithTest
			(
				"insertTableColumn(); " +
				"updateResizeRect(getTable()); "
			);
		}

		/// <summary>
		/// Deletes table column
		/// </summary>
		public void DeleteTableColumn()
		{
			ExecuteJavaScriptWithTest
			(
				"deleteTableColumn(); " +
				"updateResizeRect(getTable()); "
			);
		}

		/// <summary>
		/// Allows addition of an image.
		/// </summary>
		public void InsertImage()
		{
			// Several files can be picked. Each file's markup is followed by a line break, and
			// everything is inserted with one SetSelectedHtml call.
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.RestoreDirectory = true;
				ofd.Filter = string.Format("{0} (*.jpg, *.jpeg, *.gif, *.png, *.bmp, *.webp)|*.jpg;*.jpeg;*.gif;*.png;*.bmp;*.webp",
					Resources.htmleditorcontrol_base.Images);
				ofd.Multiselect = true;

				if (ofd.ShowDialog() == DialogResult.OK)
				{
					StringBuilder sb = StringBuilderCache.Acquire(16);

					foreach (string file in ofd.FileNames)
					{
						CreateInsertImageHtml(sb, file);
						sb.AppendLine();
					}

					if (sb.Length > 0)
						WebBrowser.SetSelectedHtml(sb.ToString());

					StringBuilderCache.Release(sb);
				}
			}
		}

		public void InsertImage(string location)
		{
			// Inserts a single image from a path, with the same sizing and encoding rules as the
			// dialog version.
			StringBuilder sb = StringBuilderCache.Acquire(16);

			CreateInsertImageHtml(sb, location);
			WebBrowser.SetSelectedHtml(StringBuilderCache.GetStringAndRelease(sb));
		}

		/// <summary>
		/// Inserts a link at the caret position (prompts the user for the URL).
		/// </summary>
		/// <param name="link">Optional value to permit link typing</param>
		/// <param name="text">Optional value to permit link typing</param>
		/// <param name="newLineAfter">Inserts a new line after the link</param>
		public void InsertLink(Uri link = null, string text = null, bool newLineAfter = false)
		{
			// gets the selected anchor elements
			string js = "typeof(getLink) === 'function'";
			// Each of the three scripts repeats the anchor lookup because the scripts are
			// evaluated separately. All four results, starting with whether getLink exists, come
			// back in one message.
			string jsBase = "var anchor = typeof(getLink) === 'function' ? getLink(true) : null;";
			string js1 = jsBase + "anchor ? anchor.getAttribute('href') : '';";
			string js2 = jsBase + "document.getSelection().toString();";
			string js3 = jsBase + "anchor ? isFullySelected(anchor) : false;";

			EvaluateJavaScript(new string[] { js, js1, js2, js3 }, message =>
			{
				using (var result = message.Arguments)
				{
					bool enabled = result.GetBool(0);

					// Does nothing until the page helpers are loaded.
					if (!enabled)
						return;

					string hrefLink = result.GetString(1) ?? string.Empty;
					string hrefText = result.GetString(2) ?? string.Empty;
					bool insideLink = result.GetBool(3);

					try
					{
						hrefLink = Uri.UnescapeDataString(hrefLink);
					}
					catch (UriFormatException)
					{
					}
					LinkUrlNeededEventArgs e = new LinkUrlNeededEventArgs(hrefLink);
					OnLinkUrlNeeded(e);
					hrefLink = e.Url;

					// inside link and the link is not empty
					bool isLink = !string.IsNullOrEmpty(hrefLink) && insideLink;

					if (string.IsNullOrWhiteSpace(hrefLink))
						hrefLink = hrefText;

					BeginInvoke((MethodInvoker)delegate
					{
						bool ok = false;
						// A link passed by the caller skips the dialog. The text defaults to the
						// URL string.
						if (link != null)
						{
							hrefLink = link.ToString();
							hrefText = text ?? hrefLink;
							ok = true;
						}
						else
						{
							using (FormEnterHref form = new FormEnterHref(hrefText, hrefLink))
							{
								if (form.ShowDialog(this) == DialogResult.Yes)
								{
									hrefLink = form.HrefLink;
									hrefText = form.HrefText;
									ok = true;
								}
							}
						}

						if (ok)
						{
							// create link
							string js5 = "var href = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(hrefLink,false) + "';" +
										"var text = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(hrefText,false) + "';" +
										"var imgSelected = (selectedElm != null && selectedElm.tagName.toLowerCase() == 'img');";

							// A new link is created only when the URL is not empty. Its text
							// replaces the anchor content unless an image is selected. Afterwards
							// the caret is collapsed at the anchor so typing continues outside the
							// link.
							if (!isLink) // if there is no link in the selection
							{
								if (!string.IsNullOrEmpty(hrefLink))
								{
									js5 += @"	
										if (imgSelected)
										{
											var rng = document.createRange();
											rng.selectNode(selectedElm);
										}

										document.execCommand('createLink', false, href);";

									js5 += jsBase + @"
										if (!imgSelected && text && anchor)
											anchor.textContent = text;
										else if (imgSelected)
											resetResizeRectOnSelectionChange = true;
										
										setEventsToLink(anchor);

										//set the selection
										var range = document.createRange();
										range.selectNode(anchor);
										range.collapse();
										selection.removeAllRanges();
										selection.addRange(range);
										";

									// execute the javascript
									ExecuteJavaScript(js5);

									if (newLineAfter)
										WebBrowser.SetSelectedHtml("<br/><br/>");
								}

							}
							else
							{ // inside link
								// When editing an existing link, an empty href unwraps the anchor
								// and keeps its inner HTML; otherwise only the href, and the text
								// unless an image is selected, change.
								js5 += jsBase + @"
									if (anchor) {
										if (!imgSelected)
											anchor.textContent = text;
										if (!href)
										{
											// remove the link
											anchor.outerHTML = anchor.innerHTML;
										}
										else
										{
											anchor.href = href;
										}
									}
									";

								// execute the javascript
								ExecuteJavaScript(js5);

								if (newLineAfter)
									WebBrowser.SetSelectedHtml("<br/><br/>");
							}
						}
					});
				}
			});
		}

		/// <summary>
		/// Changes the selected image's source to selected link
		/// </summary>
		public void InsertImageAsLink()
		{
			string javascript = @"if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.src; } else { '' };";
			string javascript2 = @"if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.alt; } else { '' };";

			EvaluateJavaScript(new[] { javascript, javascript2 }, message =>
			{
				using (var result = message.Arguments)
				{
					string imageSource = result.GetString(0) ?? string.Empty;
					string imageAlt = result.GetString(1) ?? string.Empty;

					bool imageSelected = false;
					string imageHref = "http://";
					if (!string.IsNullOrEmpty(imageSource))
					{
						imageHref = imageSource;
						imageSelected = true;
					}

					BeginInvoke((MethodInvoker)delegate
					{
						using (var form = new FormEnterImageAsLink())
						{
							form.HrefLink = imageHref;
							form.AltText = imageAlt;
							if (form.ShowDialog(this) == DialogResult.Yes)
							{
								if (!imageSelected)
								{
									var alt = string.IsNullOrEmpty(form.AltText) ? "" : "alt=\"" + 
										HtmlConversion.HtmlAttributeValueEscape(form.AltText) +"\"";
									WebBrowser.SetSelectedHtml(
										$@"<IMG src=""{HtmlConversion.HtmlAttributeValueEscape(form.HrefLink)}"" border=""0"" {alt}/>");
								}
								else
								{
									javascript = "var newSrc = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.HrefLink,false) + "';" +
										"var newAlt = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.AltText,false) + "';" +
										"if (selectedElm != null && selectedElm.tagName == 'IMG') {" +
										"	selectedElm.src = newSrc; selectedElm.alt = newAlt; };";
									ExecuteJavaScript(javascript);
								}
							}
						}
					});
				}
			});
		}

		/// <summary>
		/// Removes link text at the caret position.
		/// </summary>
		public void RemoveLink()
		{
			ExecuteJavaScript("removeLink();");
		}

		#region Output management
		/// <summary>
		/// Displays a form with image properties.
		/// </summary>
		public void ShowImageProperties()
		{
			// Enlarge is preselected when the displayed size already exceeds the natural size in
			// either dimension. For example, showing a 400x300 image at 800x600 sets it.
			GetImageAttributes(imageProp =>
			{
				BeginInvoke((MethodInvoker)delegate
				{
					using (var form = new FormImageProperties())
					{
						form.ImageWidth = imageProp.RealSize.Width;
						form.ImageHeight = imageProp.RealSize.Height;
						form.EnlargeSmaller = imageProp.RealSize.Width > imageProp.OriginalSize.Width || imageProp.RealSize.Height > imageProp.OriginalSize.Height;
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							SetImageSize(new Size(form.ImageWidth, form.ImageHeight), form.PreserveProportions, form.EnlargeSmaller);
						}
					}
				});
			});
		}

		/// <summary>
		/// Sets the source of the selected image.
		/// </summary>
		public void SetImageSrc(string src)
		{
			// The source is JS-encoded. The resize bars are redrawn because the image size may
			// change.
			string script = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.src = '" +
				JsUtils.JavaScriptStringEncodeNoXmlEmbed(src,false) + "'; updateResizeRect(img); }";
			ExecuteJavaScript(script);
		}

		/// <summary>
		/// The callback writes straight between the single quotes of a JS string literal and
		/// nothing here encodes it, so it must append text that is already JS-string-safe.
		/// </summary>
		public void SetImageSrcNoValidation(Action<StringBuilder> srcCallback)
		{
			StringBuilder script = StringBuilderCache.Acquire(16);
			script.Append("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.src = '");
			srcCallback(script);
			script.Append("'; updateResizeRect(img); }");
			ExecuteJavaScript(StringBuilderCache.GetStringAndRelease(script));
		}

		/// <summary>
		/// Sets the alt text of the selected image.
		/// </summary>
		public void SetImageAlt(string alt)
		{
			string script = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.alt = '" +
				JsUtils.JavaScriptStringEncodeNoXmlEmbed(alt,false) + "'; }";
			ExecuteJavaScript(script);
		}

		/// <summary>
		/// Sets the size of the selected image.
		/// </summary>
		/// <param name="size"></param>
		public void SetImageSize(ImageSize size)
		{
			// Custom has no preset size and is rejected with an ArgumentException.
			if (size == ImageSize.Custom)
				throw new ArgumentException();

			if (size == ImageSize.Default)
			{
				// original size
				string script = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, -1, -1);";
				// Passes -1 for both dimensions, which the page helper treats as the original
				// size.
				ExecuteJavaScript(script);
			}
			else
			{
				SetImageSize(imageSizes[size]);
			}
		}

		/// <summary>
		/// Sets the size of the selected image.
		/// </summary>
		public void SetImageSize(Size size)
		{
			string script = $"var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, {size.Width}, {size.Height});";
			ExecuteJavaScript(script);
		}

		/// <summary>
		/// Sets the size of the selected image.
		/// </summary>
		public void SetImageSize(Size size, bool keepProportions, bool enlargeSmall)
		{
			// Booleans become JS literals, such as "true" and "false", through ToLower.
			string script = $"var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, {size.Width}, {size.Height}, {keepProportions.ToString().ToLower()}, {enlargeSmall.ToString().ToLower()});";
			ExecuteJavaScript(script);
		}

		/// <summary>
		/// Make the selected text or text at the caret position bold.
		/// </summary>
		public void FormatBold()
		{
			// TextFormatChanged is raised right after the command is sent, without waiting for the
			// page to apply it. The other style toggles below follow the same pattern.
			execCommandText("bold");
			OnTextFormatChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Italizes the selected text or text at the caret position.
		/// </summary>
		public void FormatItalic()
		{
			execCommandText("italic");
			OnTextFormatChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Underlines the selected text or text at the caret position.
		/// </summary>
		public void FormatUnderline()
		{
			execCommandText("underline");
			OnTextFormatChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Strikes out the selected text or text at the caret position.
		/// </summary>
		public void FormatStrikeout()
		{
			execCommandText("strikethrough");
			OnTextFormatChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Inserts the subscript formatting at the caret position.
		/// </summary>
		public void FormatSubscript()
		{
			execCommandText("subscript");
			OnTextFormatChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Inserts the superscript formatting at the caret position.
		/// </summary>
		public void FormatSuperscript()
		{
			execCommandText("superscript");
			OnTextFormatChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Removes all formatting of the selected text.
		/// </summary>
		public void FormatRemove()
		{
			// Runs the page helper removeFormatting, skipped until the page scripts are loaded.
			ExecuteJavaScriptWithTest("removeFormatting();");
		}

		/// <summary>
		/// Aligns the text at the caret position to the left.
		/// </summary>
		public void JustifyLeft()
		{
			// The four justify commands are native editing commands. GetFontAttributes reads the
			// result back as justifyLeft, justifyRight, justifyCenter or justifyFull.
			execCommand("justifyLeft");
		}

		/// <summary>
		/// Aligns the text at the caret position to the right.
		/// </summary>
		public void JustifyRight()
		{
			execCommand("justifyRight");
		}

		/// <summary>
		/// Centers the text at the caret position.
		/// </summary>
		public void JustifyCenter()
		{
			execCommand("justifyCenter");
		}

		/// <summary>
		/// Equalizes the text at the caret position.
		/// </summary>
		public void JustifyBoth()
		{
			execCommand("justifyFull");
		}

		/// <summary>
		/// Inserts an ordered list at the caret position.
		/// </summary>
		public void InsertOrderedList(string type)
		{
			// The list type is placed directly inside the quoted JS argument.
			ExecuteJavaScriptWithTest("insertOrderedList('" + type + "')");
		}

		/// <summary>
		/// Inserts an unordered list at the caret position.
		/// </summary>
		public void InsertUnorderedList(string type)
		{
			ExecuteJavaScriptWithTest("insertUnorderedList('" + type + "')");
		}

		/// <summary>
		/// Outdents the text at the caret position.
		/// </summary>
		public void Outdent()
		{
			// Native outdent and indent commands; ProcessCmdKey uses the same commands for Tab
			// inside lists.
			execCommand("outdent");
		}

		/// <summary>
		/// Indents the text at the caret position.
		/// </summary>
		public void Indent()
		{
			execCommand("indent");
		}

		public void FormatLtR()
		{
			// Switches the text direction through a page helper and then notifies listeners.
			// OnKeyUp and the load-time input-language check also call FormatRtL.
			ExecuteJavaScriptWithTest("formatLtr();");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatRtL()
		{
			ExecuteJavaScriptWithTest("formatRtl();");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void PaintFormat()
		{
			// Font and colors are read in two nested asynchronous steps, and painting is armed
			// only after both have arrived. The next mouse-up applies the captured format.
			GetFontAttributes(prop =>
			{
				GetFontColor((textClr, backClr) =>
				{
					paintFormatInfo = new TextFormatInfo(prop, textClr, backClr);
					formatPainting = true;
				});
			});
		}
		#endregion

		#region Font formatting
		/// <summary>
		/// Sets the font for the selected text or for the text at the caret position.
		/// </summary>
		/// <param name="fontName">Name of a visible true font</param>
		public void SetFont(string fontName)
		{
			// The name is JS-encoded here, because execCommandText places the data unencoded
			// inside quotes.
			execCommandText("FontName", JsUtils.JavaScriptStringEncodeNoXmlEmbed(fontName, false));
		}

		/// <summary>
		/// Sets the font size for the selected text or for the text at the caret position.
		/// </summary>
		/// <param name="size">Size</param>
		public void SetFontSize(HtmlFontSize size)
		{
			// Passes the HTML size step as a number.
			execCommandText("FontSize", (int)(size));
		}

		/// <summary>
		/// Sets the font size for the selected text or for the text at the caret position.
		/// </summary>
		public void SetFontSize(float emSize, GraphicsUnit unit)
		{
			var size = HtmlFontConversion.FontSizeToHtml(emSize, unit);
			// Sends both the HTML size step and the exact size with its unit. The invariant
			// culture keeps the decimal point as '.', so 10.5 pt becomes setFontSize(n, 10.5,
			// 'pt').
			ExecuteJavaScriptWithTest(string.Format(CultureInfo.InvariantCulture, "setFontSize({0}, {1}, '{2}'); ",
				(int)size, emSize, unit == GraphicsUnit.Pixel ? "px" : "pt"));
		}

		/// <summary>
		/// Sets the font color for the selected text or for the text at the caret position.
		/// </summary>
		/// <param name="color">Color</param>
		public Color SetFontColor(Color color)
		{
			string html = string.Empty;
			// Color.Empty sends an empty value instead of an HTML color.
			if (color != Color.Empty)
				html = ColorTranslator.ToHtml(color);

			execCommandText("ForeColor", html);

			return color;
		}

		/// <summary>
		/// Sets the font highlight color for the selected text or for the text at the caret position.
		/// </summary>
		/// <param name="color">Color</param>
		public Color SetHighlightColor(Color color)
		{
			// Empty maps to transparent.
			string html = string.Empty;
			if (color != Color.Empty)
			{
				html = ColorTranslator.ToHtml(color);
			}
			else
				html = "transparent";

			// If the new highlight equals the computed background of the selection's parent (other
			// than the body), the highlight is reset to transparent so that it does not repeat the
			// background.
			ExecuteJavaScriptWithTest(@"
				var targetClr =  '" + html + @"';
				var selectionParent = getSelectionParentElement();
				var parentBack = getComputedStyle(selectionParent).getPropertyValue('background-color');

				execCommandText('HiliteColor', targetClr);

				if (selectionParent != document.body && ColorArraysEqual(ColorToColorArray(targetClr), ColorToColorArray(parentBack)))
					execCommandText('HiliteColor', 'transparent');");

			return color;
		}

		/// <summary>
		/// Increases or decreases the font size by the specified value of the selected text or text at the caret.
		/// </summary>
		/// <param name="increment">The size increment which can be positive or negative.</param>
		public void ChangeFontSize(int increment)
		{
			// Steps the HTML size and clamps it to 1–7. For example, 6 + 3 gives 7, and 1 − 2
			// gives 1.
			GetFontAttributes(font =>
			{
				// determine the current font and change the size in "steps"
				SetFontSize((HtmlFontSize)Math.Min(Math.Max((int)font.Size + increment, 1), 7));
			});
		}

		public void ShowFontDialog()
		{
			// Only the style flags that changed are toggled, the font name is set only if it
			// differs, and the size is always reapplied.
			GetFontAttributes(font =>
			{
				BeginInvoke((MethodInvoker)delegate
				{
					using (var frmFont = new FormFontAttribute())
					{
						frmFont.HtmlFont = font;
						if (frmFont.ShowDialog(this) == DialogResult.OK)
						{
							HtmlFontProperty f = frmFont.HtmlFont;
							// apply changes
							if (font.Bold != f.Bold) FormatBold();
							if (font.Italic != f.Italic) FormatItalic();
							if (font.Underline != f.Underline) FormatUnderline();
							if (font.Strikeout != f.Strikeout) FormatStrikeout();
							if (font.Subscript != f.Subscript) FormatSubscript();
							if (font.Superscript != f.Superscript) FormatSuperscript();
							// set FontName and FontSize
							if (font.Name != f.Name) SetFont(f.Name);
							SetFontSize(f.Size);
						}
					}
				});
			});
		}
		#endregion

		#region Other
		/// <summary>
		/// PaintFormatCancelled is raised only if painting was actually active.
		/// </summary>
		private void cancelPaintFormat()
		{
			// if painting the format, cancel it
			if (formatPainting)
			{
				// cancel painting
				paintFormatInfo = null;
				formatPainting = false;
				if (PaintFormatCancelled != null) PaintFormatCancelled(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Immutable snapshot of font properties and colors held between PaintFormat and the next
		/// mouse-up.
		/// </summary>
		private class TextFormatInfo
		{
			private HtmlFontProperty fontStyle;
			private Color textColor;
			private Color backColor;

			public HtmlFontProperty FontStyle
			{
				get { return fontStyle; }
			}

			public Color TextColor
			{
				get { return textColor; }
			}

			public Color BackColor
			{
				get { return backColor; }
			}

			public TextFormatInfo(HtmlFontProperty fontStyle, Color textColor, Color backColor)
			{
				this.fontStyle = fontStyle;
				this.textColor = textColor;
				this.backColor = backColor;
			}
		}

		/// <summary>
		/// Escapes a path for use in a file URL, including the '#' character
		/// </summary>
		private string encodePath(string path)
		{
			// EscapeUriString leaves '#' unescaped, and a '#' would start a URL fragment, so it is
			// replaced separately. For example, "C:/img#1.png" becomes "C:/img%231.png".
			return Uri.EscapeUriString(path).Replace("#", "%23");
		}

		/// <summary>
		/// Appends an opening img tag and its src, then closes it with the border and optional size
		/// attributes. In base64 mode a missing or unreadable file appends nothing at all. Raster
		/// images are decoded once, and that instance is reused for sizing and disposed at the end.
		/// </summary>
		private void CreateInsertImageHtml(StringBuilder sb, string location)
		{
			Image img = null;
			Size newSize = Size.Empty;

			if (InsertImagesAsBase64Encoded)
			{
				if (!File.Exists(location)) return;
				if (!IsSvgImage(location))
				{
					long fileSize = 0;
					try
					{
						fileSize = new FileInfo(location).Length;
						img = Image.FromFile(location);
					}
					catch (Exception ex1)
					{
						// An OutOfMemoryException from Image.FromFile is treated as an unreadable
						// image. The large object heap is compacted once, and the raw message is
						// replaced with the UnknownImage text.
						if (ex1 is OutOfMemoryException)
						{
							GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
							GC.Collect();
							ex1 = new Exception(string.Format(Resources.htmleditorcontrol_base.UnknownImage, location));
						}
						MessageBox.Show(ex1.Message, Resources.htmleditorcontrol_base.ImageError, MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						return;
					}
					sb.Append("<img src=\"");
					ImageExtensions.GetBase64EncodedImageSource(sb, img, location, fileSize);
				}
				else
				{
					try
					{
						using (var stream = File.OpenRead(location))
						{
							sb.Append("<img src=\"");
							ImageExtensions.GetBase64EncodedSvgSource(sb, stream);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, Resources.htmleditorcontrol_base.ImageError, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}
			}
			else
			{
				// webkit for some reason requires file:// prefix to load an image (unlike iframes)
				sb.Append("<img src=\"file://");
				sb.Append(encodePath(location.Replace("\\", "/")));
			}

			// SVG files get the preset box as is. Raster images are scaled into the preset with
			// their EXIF rotation taken into account, and the size is written only when it differs
			// from the stored image size. Sizing failures are ignored, and the tag then has no
			// size attributes.
			if (defaultImageInsertSize != ImageSize.Custom && defaultImageInsertSize != ImageSize.Default)
			{
				if (IsSvgImage(location))
				{
					newSize = imageSizes[defaultImageInsertSize];
				}
				else
				{
					try
					{
						if (img == null) img = Image.FromFile(location);
						Size fsize = CommonPaintUtils.GetImageSizeWithExifRotation(img);
						var size = CommonPaintUtils.GetScaledImageSize(fsize, imageSizes[defaultImageInsertSize]);
						if (size != img.Size) newSize = size;
					}
					catch
					{}
				}
			}

			if (img != null)
				img.Dispose();

			if (!newSize.IsEmpty)
			{
				sb.Append("\" border=\"0\" width=\"");
				sb.Append(newSize.Width);
				sb.Append("\" height=\"");
				sb.Append(newSize.Height);
				sb.Append("\"/>");
			}
			else
			{
				sb.Append("\" border=\"0\" />");
			}
		}

		private int countPressedKeysWithoutCtrlShift()
		{
			// The high bit of each byte from GetKeyboardState marks a key as down. Clearing every
			// Ctrl and Shift entry leaves a count of other keys only; for example, Ctrl+Shift+A
			// gives 1.
			var allKeysDown = new byte[256];
			Win32.GetKeyboardState(allKeysDown);
			allKeysDown[(int)Keys.ShiftKey] = 0;
			allKeysDown[(int)Keys.ControlKey] = 0;
			allKeysDown[(int)Keys.LShiftKey] = 0;
			allKeysDown[(int)Keys.RShiftKey] = 0;
			allKeysDown[(int)Keys.LControlKey] = 0;
			allKeysDown[(int)Keys.RControlKey] = 0;

			return allKeysDown.Count(kk => (kk & 0x80) == 0x80);
		}

		private void FormInsertSymbol_SymbolSelected(object sender, FormInsertSymbol.SymbolSelectedEventArgs e)
		{
			// Uses the family chosen in the picker, not the one it was opened with. Without a
			// family nothing is inserted.
			var family = (sender as FormInsertSymbol)?.FontFamily;
			if (family == null)
				return;

			GetFontAttributes(font =>
			{
				// When command "InsertText" is executed on empty selection range, 
				// the default font will be applied, thus make sure any selected text is removed first. 
				WebBrowser.SetSelectedText("");

				// Prepare JavaScript command to select the required font family.
				string javaScript = null;
				string sourceName = family.Name;
				// Switches the font only when it differs from the font at the caret, ignoring
				// case. The symbol is then inserted as text in that font.
				if (!font.Name.Equals(sourceName, StringComparison.CurrentCultureIgnoreCase))
				{
					javaScript = "document.execCommand('FontName', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(sourceName,false) + "');";
					ExecuteJavaScript(javaScript);
				}

				// Insert the unicode symbol at the caret position, keep the user selected font.
				ExecuteJavaScript("document.execCommand('InsertText', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(e.SelectedSymbol,false) + "');");
			});
		}

		/// <summary>
		/// Disposes the closed picker and clears the reference, so the next InsertSymbol creates a
		/// fresh one.
		/// </summary>
		private void InsertSymbolForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			insertSymbolForm?.Dispose();
			insertSymbolForm = null;
		}

		private Rectangle getRectFromJSRect(CefDictionaryValue rectDictionary)
		{
			// Page coordinates arrive as doubles and are truncated. For example, left 10.7 and
			// right 50.2 give X 10 and width 40.
			int leftPos = (int)rectDictionary.GetDouble("left");
			int topPos = (int)rectDictionary.GetDouble("top");
			int right = (int)rectDictionary.GetDouble("right");
			int bottom = (int)rectDictionary.GetDouble("bottom");

			return new Rectangle(leftPos, topPos, right - leftPos, bottom - topPos);
		}
		#endregion

		#region Executing overloads
		/// <summary>
		/// Executes a formatting command
		/// </summary>
		private void execCommand(string command)
		{
			// Sends an empty value; the command name itself is not encoded.
			string script = "document.execCommand(\"" + command + "\", false, '')";
			ExecuteJavaScript(script);
		}

		/// <summary>
		/// Executes a formatting command that require additional data
		/// </summary>
		private void execCommand(string command, object data)
		{
			// The data is JS-encoded, which makes it safe to place inside the quoted value.
			string script = "document.execCommand(\"" + command + "\", false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(data.ToString(),false) + "')";
			ExecuteJavaScript(script);
		}

		/// <summary>
		/// Executes a formatting command that doesn't call initTRange advance and require additional null data.
		/// </summary>
		/// <param name="command">Name of command</param>
		private void execCommandText(string command)
		{
			// Sends a null value to the page helper.
			execCommandText(command, null);
		}

		/// <summary>
		/// Executes a formatting command that doesn't call initTRange advance and require additional data
		/// </summary>
		private void execCommandText(string command, object data)
		{
			// Routed through the page helper execCommandText and skipped until the page scripts
			// are loaded. The data is placed between quotes without encoding, so callers must
			// encode it first, as SetFont does.
			ExecuteJavaScriptWithTest(string.Format("execCommandText('{0}', {1})", command, (data == null ? "null" : "'" + data.ToString() + "'")));
		}
		#endregion
		#endregion

		#region Drag and Drop
		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);

			// Removes the drop-position marker when a drag leaves the control.
			string js = "id = 'dragDropSelection'; ";
			js += @"
					var span = document.getElementById(id);

					if (span) 
						span.outerHTML = '';
					";

			ExecuteJavaScript(js);
		}

		/// <summary>
		/// Only Copy or Move drops with data are handled. The Effect is set to None at the end, so
		/// the native drop does not insert the content a second time.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);

			// avoid dropping a file and link
			// but allow text and image
			if ((drgevent.Effect == DragDropEffects.Copy || drgevent.Effect == DragDropEffects.Move) && drgevent.Data != null)
			{
				StringBuilder sb = StringBuilderCache.Acquire(16);
				bool cancel = false;

				sb.Append("var html, text, deleteSelected, x, y; ");

				// Image support
				if (drgevent.Data.GetDataPresent(DataFormats.Bitmap) && this.IsRunningOnMac())
				{
					if (drgevent.Data.GetData(DataFormats.Bitmap) is Image img && img.SaveToTemporaryFile() is string file && !String.IsNullOrEmpty(file))
					{
						StringBuilder imageHtmlBuilder = new StringBuilder();
						CreateInsertImageHtml(imageHtmlBuilder, file);
						sb.Append("html = '", JsUtils.JavaScriptStringEncodeNoXmlEmbed(imageHtmlBuilder.ToString(), false), "'; ");
					}
				}
				// HTML support
				else if (drgevent.Data.GetDataPresent(DataFormats.Html))
				{
					string html = ClipboardHelper.GetHtmlFromDataObject(drgevent.Data);

					sb.Append("html = '", JsUtils.JavaScriptStringEncodeNoXmlEmbed(html,false), "'; ");
				}
				// Text support
				else if (drgevent.Data.GetDataPresent(DataFormats.Text))
				{
					string txt = drgevent.Data.GetData(DataFormats.Text) as string ?? string.Empty;

					sb.Append("text = '", JsUtils.JavaScriptStringEncodeNoXmlEmbed(txt,false), "'; ");
				}
				else
				{
					cancel = true;
				}

				// NOTE: This must be the last JS part, do not move this code
				// from here because JS source will be executed asynchroniously.

				if (!cancel)
				{
					// Converts screen coordinates to page coordinates by dividing by the
					// horizontal scale factor. For example, client point 300,150 at factor 1.5
					// becomes 200,100.
					Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
					var factor = ScaleUtils.GetScaleFactor(this).Width;
					p = new Point((int)(p.X / factor), (int)(p.Y / factor));

					// A move within this control's own drag deletes the original selection before
					// the content is inserted at the drop point.
					sb.Append("deleteSelected = ", IsDragging && drgevent.Effect == DragDropEffects.Move ? "true" : "false", "; ");
					sb.Append("x = ", p.X.ToString(), "; ");
					sb.Append("y = ", p.Y.ToString(), "; ");
					sb.Append("id = '", dragDropSelectionId, "'; ");

					sb.Append(@"

					var span = document.getElementById(id);

					if (span) 
						span.outerHTML = '';

					var rng = document.caretRangeFromPoint(x, y);

					if (rng) {

						if (deleteSelected)
							document.execCommand('InsertText', false, '');

						var selection = document.getSelection();
						selection.removeAllRanges();
						selection.addRange(rng);
}
						if (html)
							document.execCommand('InsertHTML', false, html);
						else
							document.execCommand('InsertText', false, text);
					");

					ExecuteJavaScript(sb.ToString());
				}

				StringBuilderCache.Release(sb);

				drgevent.Effect = DragDropEffects.None;
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			if (drgevent.Data != null)
			{
				if (drgevent.Data.GetDataPresent(DataFormats.Html))
				{
					// HTML drags use Copy only while bit 8 of KeyState is set and the drag started
					// here; otherwise they use Move. Plain text always uses Move. Other formats
					// keep the effect they came with.
					drgevent.Effect = (drgevent.KeyState & 8) != 0 && IsDragging ? DragDropEffects.Copy : DragDropEffects.Move;
				}
				else if (drgevent.Data.GetDataPresent(DataFormats.Text))
				{
					drgevent.Effect = DragDropEffects.Move;
				}
			}

			base.OnDragEnter(drgevent);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// Bitmap data is also accepted here. While dragging, the page shows a caret at the
			// scaled drop position.
			if (drgevent.Data != null && (drgevent.Data.GetDataPresent(DataFormats.Html) || drgevent.Data.GetDataPresent(DataFormats.Text) || drgevent.Data.GetDataPresent(DataFormats.Bitmap)))
			{
				drgevent.Effect = (drgevent.KeyState & 8) != 0 && IsDragging ? DragDropEffects.Copy : DragDropEffects.Move;

				Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
				var factor = ScaleUtils.GetScaleFactor(this).Width;
				p = new Point((int)(p.X / factor), (int)(p.Y / factor));

				ExecuteJavaScriptWithTest(string.Format("showDragCaretOnPosition({0}, {1})", p.X.ToString(), p.Y.ToString()));
			}

			base.OnDragOver(drgevent);
		}

		private void ExecuteJavaScriptWithTest(string javaScript)
		{
			// Wraps the script in a guard. For example, "clearBars();" becomes "if
			// (typeof(isLoaded) !== 'undefined') { clearBars(); }", so the call is skipped until a
			// page script defines isLoaded.
			ExecuteJavaScript(string.Format("if (typeof(isLoaded) !== 'undefined') {{ {0} }}", javaScript));
		}
		#endregion

		#region Callbacks
		/// <summary>
		/// Result delegates for the asynchronous getters. They may be called on the thread that
		/// delivers the browser message, so UI work inside them must be marshalled.
		/// </summary>
		public delegate void FontAttributesCallback(HtmlFontProperty font);
		public delegate void SelectionAttributesCallback(HtmlSelectionProperty selection);
		public delegate void ImageAttributesCallback(HtmlImageProperty imageProp);
		public delegate void FontColorCallback(Color textClr, Color backClr);
		public delegate void StringDelegate(string word);
		#endregion
	}
}

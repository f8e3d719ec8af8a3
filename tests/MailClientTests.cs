/*
 * Unit tests pin down the mail client's HTML and text helpers by feeding fixed inputs and
 * comparing exact outputs. Clipboard tests write through the helper, read the result back, and
 * check the CF_HTML header offsets byte by byte. Theory cases sit on the edges of each rule:
 * font-size thresholds, scaling ratios, EXIF orientation groups, right-to-left runs, shortcut
 * keys, link matching and HTML indentation. Only the first test uses the process-wide system
 * clipboard.
 */
using MailClient.Common.UI;
using MailClient.HtmlConversion;
using MailClient.HtmlOperations;
using MailClient.Utils;
using MailClient.Utils.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace HtmlEditor.Tests
{
	public class MailClientTests
	{
		[Fact]
		public void ClipboardRoundTripKeepsNonAsciiFragmentAndText()
		{
			string html = "<p>Grüße – 東京 <b>€</b></p>";
			ClipboardHelper.CopyToClipboard(html, "Grüße – 東京 €");
			// The data is read back from the system clipboard, so the check covers what was stored
			// there and not just what was built.
			IDataObject obj = Clipboard.GetDataObject();

			Assert.Equal(html, ClipboardHelper.GetHtmlFromDataObject(obj));
			Assert.Equal("Grüße – 東京 €", obj.GetData(DataFormats.UnicodeText));
		}

		[Fact]
		public void HtmlFormatHasUtf8ByteOffsetsAndIsReadFromAStream()
		{
			string html = "<i>Ångström ✓</i>";
			string raw = (string)ClipboardHelper.CreateDataObject(html, "x").GetData(DataFormats.Html);
			byte[] bytes = Encoding.UTF8.GetBytes(raw);
			// Pulls the decimal value that follows a header name such as StartFragment: out of the
			// CF_HTML text.
			int Offset(string name) => int.Parse(Regex.Match(raw, name + @":(\d+)").Groups[1].Value);

			// Slicing bytes rather than chars proves the offsets count UTF-8 bytes: Å takes two
			// bytes and ✓ three, so a char count would put EndFragment three too low.
			Assert.Equal(html, Encoding.UTF8.GetString(bytes, Offset("StartFragment"), Offset("EndFragment") - Offset("StartFragment")));
			Assert.StartsWith("<html>", Encoding.UTF8.GetString(bytes, Offset("StartHTML"), Offset("EndHTML") - Offset("StartHTML")));
			// EndHTML must equal the full byte length, so nothing may trail the document.
			Assert.Equal(bytes.Length, Offset("EndHTML"));
			// The same bytes wrapped in a MemoryStream must also yield the fragment, so the reader
			// handles stream payloads as well as strings.
			Assert.Equal(html, ClipboardHelper.GetHtmlFromDataObject(new DataObject(DataFormats.Html, new MemoryStream(bytes))));
		}

		[Theory]
		[InlineData("it's \"a\\b\"", false, @"it\'s \""a\\b\""", @"it\u0027s \""a\\b\""")]
		[InlineData("<i>&\r\n\t\u0001\u2028\u2029", false, "<i>&\\r\\n\\t\\u0001\\u2028\\u2029", @"\u003ci\u003e\u0026\r\n\t\u0001\u2028\u2029")]
		[InlineData("x", true, "\"x\"", "x")]
		public void JavaScriptEncodings(string value, bool quotes, string noXmlEmbed, string full)
		{
			// This form uses backslash escapes and leaves <, > and & as they are, and the quotes
			// flag wraps its result in double quotes.
			Assert.Equal(noXmlEmbed, JsUtils.JavaScriptStringEncodeNoXmlEmbed(value, quotes));
			Assert.Equal(full, JsUtils.JavaScriptStringEncode(value));
		}

		[Theory]
		[InlineData(8.99f, GraphicsUnit.Point, HtmlFontSize.XXSmall)]
		[InlineData(9f, GraphicsUnit.Point, HtmlFontSize.XSmall)]
		[InlineData(29.99f, GraphicsUnit.Point, HtmlFontSize.XLarge)]
		[InlineData(30f, GraphicsUnit.Point, HtmlFontSize.XXLarge)]
		[InlineData(11.9f, GraphicsUnit.Pixel, HtmlFontSize.XXSmall)]
		[InlineData(12f, GraphicsUnit.Pixel, HtmlFontSize.XSmall)]
		[InlineData(39.9f, GraphicsUnit.Pixel, HtmlFontSize.XLarge)]
		[InlineData(40f, GraphicsUnit.Pixel, HtmlFontSize.XXLarge)]
		public void FontSizeToHtmlBoundaries(float size, GraphicsUnit unit, HtmlFontSize expected)
		{
			// Each pixel threshold is the point threshold times 4/3 (9pt = 12px, 30pt = 40px), so
			// both units switch class at the same physical size.
			Assert.Equal(expected, HtmlFontConversion.FontSizeToHtml(size, unit));
		}

		[Theory]
		[InlineData(100, 50, 40, 40, 40, 20)]
		[InlineData(50, 200, 100, 100, 25, 100)]
		[InlineData(30, 10, 40, 40, 30, 10)]
		public void ScaledImageSizeFitsKeepsRatioNeverEnlarges(int w, int h, int boxW, int boxH, int expW, int expH)
		{
			// 100x50 into 40x40 scales by 0.4 to 40x20, 50x200 into 100x100 scales by 0.5 to
			// 25x100, and 30x10 already fits and stays as is.
			Assert.Equal(new Size(expW, expH), CommonPaintUtils.GetScaledImageSize(new Size(w, h), new Size(boxW, boxH)));
		}

		[Theory]
		[InlineData(1, 40, 20)]
		[InlineData(4, 40, 20)]
		[InlineData(5, 20, 40)]
		[InlineData(8, 20, 40)]
		public void ExifOrientationFiveToEightSwaps(short orientation, int w, int h)
		{
			using (MemoryStream jpeg = new MemoryStream())
			{
				using (Bitmap source = new Bitmap(40, 20))
					source.Save(jpeg, ImageFormat.Jpeg);
				using Image bmp = Image.FromStream(jpeg);
				// PropertyItem has no public constructor, so an uninitialised instance is created
				// and then filled in.
				PropertyItem item = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
				// 0x0112 is the EXIF Orientation tag, and type 3 is a two-byte unsigned SHORT.
				item.Id = 0x0112;
				item.Type = 3;
				item.Len = 2;
				item.Value = System.BitConverter.GetBytes(orientation);
				bmp.SetPropertyItem(item);
				// Orientations 5 to 8 involve a quarter turn, so width and height swap and 40x20
				// reports 20x40.
				Assert.Equal(new Size(w, h), CommonPaintUtils.GetImageSizeWithExifRotation(bmp));
			}
		}

		[Theory]
		[InlineData("ab שלום cd مرحبا", "3:4 11:5")]
		[InlineData("x\U00010900y", "1:2")]
		[InlineData("plain text", "")]
		public void RtlRangesInMixedText(string text, string expected)
		{
			// Ranges count UTF-16 units and exclude the spaces between runs: Hebrew starts at 3
			// for 4 and Arabic at 11 for 5, while U+10900 is a surrogate pair of length 2.
			Assert.Equal(expected, string.Join(" ", RtlTextUtils.GetRtlRanges(text).Select(r => r.Start + ":" + r.Length)));
		}

		[Theory]
		[InlineData(Keys.Control | Keys.C, "Copy Disjoint")]
		[InlineData(Keys.Control | Keys.Insert, "Copy Disjoint")]
		[InlineData(Keys.Control | Keys.V, "Paste Disjoint")]
		[InlineData(Keys.Shift | Keys.Insert, "Paste")]
		[InlineData(Keys.Control | Keys.X, "Cut Disjoint")]
		[InlineData(Keys.Shift | Keys.Delete, "Cut")]
		[InlineData(Keys.Control | Keys.Z, "Undo Disjoint")]
		[InlineData(Keys.Control | Keys.Y, "Redo Disjoint")]
		[InlineData(Keys.Control | Keys.Shift | Keys.Z, "Redo Disjoint")]
		[InlineData(Keys.Control | Keys.Alt | Keys.C, "")]
		public void ShortcutPairs(Keys keys, string expected)
		{
			// Each predicate is checked on its own, so one key can match several; the Shift forms
			// report no Disjoint, and Ctrl+Alt+C matches nothing.
			var names = new[] { keys.IsCopy() ? "Copy" : null, keys.IsPaste() ? "Paste" : null, keys.IsCut() ? "Cut" : null,
				keys.IsUndo() ? "Undo" : null, keys.IsRedo() ? "Redo" : null, keys.HasDisjointModifier() ? "Disjoint" : null };
			Assert.Equal(expected, string.Join(" ", names.Where(n => n != null)));
		}

		[Theory]
		[InlineData("HTTPS://example.com/a?b=1&c=2", true)]
		[InlineData("www.example.org", true)]
		[InlineData("mailto:someone@example.com", true)]
		[InlineData("See https://example.com for details", false)]
		public void LinkPatternMatchesOnlyAUrlAlone(string text, bool expected)
		{
			Assert.Equal(expected, new Regex(HtmlConversion.LinkOnlyRegularExpression, RegexOptions.IgnoreCase).IsMatch(text));
		}

		[Fact]
		public void FormatHtmlPutsTagsOnIndentedLines()
		{
			// Each tag and text run gets its own CRLF line, indented one tab per open element;
			// <br> opens no level, and the newline before </div> is dropped.
			Assert.Equal("<div>\r\n\t<p>\r\n\t\tHello\r\n\t\t<b>\r\n\t\t\tworld\r\n\t\t</b>\r\n\t\t<br>\r\n\t</p>\r\n</div>\r\n",
				HtmlUtils.FormatHtml("<div><p>Hello <b>world</b><br></p>\n</div>"));
		}
	}
}

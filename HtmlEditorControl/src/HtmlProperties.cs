/*
 * Holds the values the editor and its dialogs exchange: enums for image presets, alignment,
 * direction and width units, plus property bags for the caret font, the selection, the selected
 * image and a table. Font and image properties cannot be changed after construction, so a dialog
 * hands back a new instance. Selection and table properties are mutable. Several enums are also
 * used by position, because the table dialog stores them as combo box indexes.
 */
using MailClient.HtmlConversion;
using System.Drawing;

namespace HtmlEditorControl
{
	public enum ImageSize { Large, Medium, Small, Custom, Default }

	public enum HtmlTextAlignment { Left, Right, Center, Justify }

	public enum HtmlTextDirection { Unspecified, LeftToRight, RightToLeft }

	/// <summary>
	/// The table dialog stores this as a combo index, so reordering members changes what each index
	/// means.
	/// </summary>
	public enum HorizontalAlignOption { Left, Right, Center }

	/// <summary>
	/// Unspecified is 0, the entry the table dialog shows as the default caption location.
	/// </summary>
	public enum VerticalAlignOption { Unspecified, Top, Bottom }

	public enum MeasurementOption { Pixel, Percent }

	/// <summary>
	/// The font at the caret: the legacy 1..7 size and the computed size with its unit.
	/// </summary>
	public class HtmlFontProperty
	{
		public string Name { get; }
		public HtmlFontSize Size { get; }
		public bool Bold { get; }
		public bool Italic { get; }
		public bool Underline { get; }
		public bool Strikeout { get; }
		public bool Superscript { get; }
		public bool Subscript { get; }
		public float RealSize { get; }
		public GraphicsUnit RealSizeUnit { get; }
		public HtmlTextAlignment TextAlignment { get; }
		public HtmlTextDirection TextDirection { get; }

		public HtmlFontProperty(string name, HtmlFontSize size, bool bold, bool italic, bool underline, bool strikeout,
			bool superscript, bool subscript, float realSize, GraphicsUnit realSizeUnit, HtmlTextAlignment textAlignment,
			HtmlTextDirection textDirection)
		{
			Name = name;
			Size = size;
			Bold = bold;
			Italic = italic;
			Underline = underline;
			Strikeout = strikeout;
			Superscript = superscript;
			Subscript = subscript;
			RealSize = realSize;
			RealSizeUnit = realSizeUnit;
			TextAlignment = textAlignment;
			TextDirection = textDirection;
		}
	}

	public class HtmlSelectionProperty
	{
		public bool TableSelected { get; set; }
		public string CurrentWord { get; set; }
		public int PositionInsideWord { get; set; }
	}

	/// <summary>
	/// The selected image: the preset its shown size matches, and the largest preset its natural
	/// size reaches.
	/// </summary>
	public class HtmlImageProperty
	{
		public ImageSize Size { get; }
		public Size RealSize { get; }
		public Size OriginalSize { get; }
		public ImageSize SmallerSize { get; }
		public string Src { get; }
		public string Alt { get; }

		public HtmlImageProperty(ImageSize size, Size realSize, Size originalSize, ImageSize smallerSize, string src, string alt)
		{
			Size = size;
			RealSize = realSize;
			OriginalSize = originalSize;
			SmallerSize = smallerSize;
			Src = src;
			Alt = alt;
		}
	}

	public class HtmlTableProperty
	{
		/// <summary>
		/// CaptionText, Title and Summary start empty, so even HtmlTableProperty(false) holds no
		/// null strings until one is assigned.
		/// </summary>
		public string CaptionText { get; set; } = string.Empty;
		public HorizontalAlignOption CaptionAlignment { get; set; }
		public VerticalAlignOption CaptionLocation { get; set; }
		public HorizontalAlignOption TableAlignment { get; set; }
		public byte BorderSize { get; set; }
		public byte TableColumns { get; set; }
		public byte TableRows { get; set; }
		public byte CellPadding { get; set; }
		public byte CellSpacing { get; set; }
		public ushort TableWidth { get; set; }
		public MeasurementOption TableWidthMeasurement { get; set; }
		public string Title { get; set; } = string.Empty;
		public string Summary { get; set; } = string.Empty;

		/// <summary>
		/// With defaults, a new table is 3 by 3, full width, with a one-pixel border; without,
		/// every number is 0.
		/// </summary>
		public HtmlTableProperty(bool defaults)
		{
			if (defaults)
			{
				// Both are byte, so the chained assignment sets both to 3. CellSpacing stays 0,
				// and TableWidth 100 is read as a percent.
				TableRows = TableColumns = 3;
				BorderSize = 1;
				CellPadding = 2;
				TableWidth = 100;
				TableWidthMeasurement = MeasurementOption.Percent;
			}
		}
	}
}

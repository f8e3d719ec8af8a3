/*
 * Maps every HtmlTableProperty value onto one control and back. Numbers go through fields whose
 * limit is the property's byte or ushort maximum, and enum values are stored as the combo boxes'
 * selected indexes. The getter starts from HtmlTableProperty(false) and overwrites every property,
 * so none of the constructor defaults survive. The setter writes each property into its control.
 */
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	public class FormTableProperties : DialogForm
	{
		private readonly NumericUpDown rows, columns, width, border, padding, spacing;
		private readonly ComboBox widthUnit, tableAlignment, captionAlignment, captionLocation;
		private readonly TextBox caption, title, summary;

		public FormTableProperties()
			: base(R.TableProperties, 360, 420)
		{
			// Shared by both alignment lists, so their indexes match HorizontalAlignOption: Left
			// 0, Right 1, Center 2.
			string[] align = { R.Left, R.Right, R.Center };
			rows = Number(R.Rows, byte.MaxValue);
			columns = Number(R.Columns, byte.MaxValue);
			width = Number(R.TableWidth, ushort.MaxValue);
			// Item order matches MeasurementOption, so index 0 reads back as Pixel and 1 as
			// Percent.
			widthUnit = Choice(R.WidthUnit, R.Pixels, R.Percent);
			tableAlignment = Choice(R.TableAlignment, align);
			border = Number(R.BorderSize, byte.MaxValue);
			padding = Number(R.CellPadding, byte.MaxValue);
			spacing = Number(R.CellSpacing, byte.MaxValue);
			caption = Field(R.Caption, new TextBox());
			captionAlignment = Choice(R.CaptionAlignment, align);
			// Order matches VerticalAlignOption: Default maps to Unspecified (0), Top to 1 and
			// Bottom to 2.
			captionLocation = Choice(R.CaptionLocation, R.Default, R.Top, R.Bottom);
			title = Field(R.Title, new TextBox());
			summary = Field(R.Summary, new TextBox());
			AddOkCancel(DialogResult.OK);
		}

		public HtmlTableProperty TableProperties
		{
			get
			{
				return new HtmlTableProperty(false)
				{
					TableRows = (byte)rows.Value,
					TableColumns = (byte)columns.Value,
					TableWidth = (ushort)width.Value,
					TableWidthMeasurement = (MeasurementOption)widthUnit.SelectedIndex,
					TableAlignment = (HorizontalAlignOption)tableAlignment.SelectedIndex,
					BorderSize = (byte)border.Value,
					CellPadding = (byte)padding.Value,
					CellSpacing = (byte)spacing.Value,
					CaptionText = caption.Text,
					CaptionAlignment = (HorizontalAlignOption)captionAlignment.SelectedIndex,
					CaptionLocation = (VerticalAlignOption)captionLocation.SelectedIndex,
					Title = title.Text,
					Summary = summary.Text
				};
			}
			set
			{
				rows.Value = value.TableRows;
				columns.Value = value.TableColumns;
				width.Value = value.TableWidth;
				widthUnit.SelectedIndex = (int)value.TableWidthMeasurement;
				tableAlignment.SelectedIndex = (int)value.TableAlignment;
				border.Value = value.BorderSize;
				padding.Value = value.CellPadding;
				spacing.Value = value.CellSpacing;
				caption.Text = value.CaptionText;
				captionAlignment.SelectedIndex = (int)value.CaptionAlignment;
				captionLocation.SelectedIndex = (int)value.CaptionLocation;
				title.Text = value.Title;
				summary.Text = value.Summary;
			}
		}
	}
}

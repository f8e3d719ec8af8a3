/*
 * Round-trips an HtmlFontProperty through a dialog. The setter keeps the whole object and loads
 * its editable parts into the controls. The getter builds a new property from the controls plus
 * the kept object's computed size, unit, alignment and direction.
 */
using MailClient.HtmlConversion;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	/// <summary>
	/// Edits a font's name, its 1..7 size and its styles; the other values are kept.
	/// </summary>
	public class FormFontAttribute : DialogForm
	{
		private readonly ComboBox name;
		private readonly ComboBox size;
		private readonly CheckBox bold, italic, underline, strikeout, subscript, superscript;
		/// <summary>
		/// Assigned only by HtmlFont's setter and read by its getter without a null check, so
		/// HtmlFont must be set before it is read.
		/// </summary>
		private HtmlFontProperty font;

		public FormFontAttribute()
			: base(R.Font, 300, 270)
		{
			name = Field(R.Name, new ComboBox());
			name.Items.AddRange(FontFamily.Families.Select(f => f.Name).ToArray());
			// Item i holds the text of size i+1, so the getter casts SelectedIndex + 1; picking
			// "5" (index 4) yields HtmlFontSize value 5.
			size = Choice(R.Size, "1", "2", "3", "4", "5", "6", "7");
			bold = Check(R.Bold);
			italic = Check(R.Italic);
			underline = Check(R.Underline);
			strikeout = Check(R.Strikeout);
			subscript = Check(R.Subscript);
			superscript = Check(R.Superscript);
			AddOkCancel(DialogResult.OK);
		}

		public HtmlFontProperty HtmlFont
		{
			get
			{
				return new HtmlFontProperty(name.Text, (HtmlFontSize)(size.SelectedIndex + 1), bold.Checked, italic.Checked,
					underline.Checked, strikeout.Checked, superscript.Checked, subscript.Checked,
					font.RealSize, font.RealSizeUnit, font.TextAlignment, font.TextDirection);
			}
			set
			{
				font = value;
				name.Text = value.Name;
				// An unknown size (0) selects nothing.
				size.SelectedIndex = (int)value.Size - 1;
				bold.Checked = value.Bold;
				italic.Checked = value.Italic;
				underline.Checked = value.Underline;
				strikeout.Checked = value.Strikeout;
				subscript.Checked = value.Subscript;
				superscript.Checked = value.Superscript;
			}
		}
	}
}

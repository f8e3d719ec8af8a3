/*
 * Lets the user view or edit markup or text in a large, non-wrapping text box; the caller sets
 * HTML, ReadOnly and the caption before showing it, and reads HTML back after OK.
 */
using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// Shows HTML or text in a multi-line box for editing.
	/// </summary>
	public class FormEditHtml : DialogForm
	{
		private readonly TextBox html;

		public FormEditHtml()
			: base("", 640, 480)
		{
			html = Fill(new TextBox { Multiline = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = ScrollBars.Both, WordWrap = false });
			AddOkCancel(DialogResult.OK);
		}

		public string HTML
		{
			get { return html.Text; }
			set { html.Text = value; }
		}

		public bool ReadOnly
		{
			get { return html.ReadOnly; }
			set { html.ReadOnly = value; }
		}

		public void SetCaption(string caption)
		{
			Text = caption;
		}
	}
}

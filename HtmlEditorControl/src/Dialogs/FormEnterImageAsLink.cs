/*
 * Two labelled text boxes, added as rows by DialogForm's Field, hold the image address and
 * alternative text; the properties read and write those boxes directly, so values set before
 * showing appear prefilled.
 */
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	/// <summary>
	/// Asks for an image's address and alternative text; OK returns Yes.
	/// </summary>
	public class FormEnterImageAsLink : DialogForm
	{
		private readonly TextBox link;
		private readonly TextBox alt;

		public FormEnterImageAsLink()
			: base(R.InsertImageFromLink, 400, 100)
		{
			link = Field(R.Link, new TextBox());
			alt = Field(R.AlternativeText, new TextBox());
			// AddOkCancel makes OK the AcceptButton and Cancel the CancelButton, so Enter and
			// Escape press them.
			AddOkCancel(DialogResult.Yes);
		}

		public string HrefLink
		{
			get { return link.Text; }
			set { link.Text = value; }
		}

		public string AltText
		{
			get { return alt.Text; }
			set { alt.Text = value; }
		}
	}
}

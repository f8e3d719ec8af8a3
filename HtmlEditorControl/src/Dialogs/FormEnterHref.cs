using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	/// <summary>
	/// Asks for a link's text and address; OK returns Yes.
	/// </summary>
	public class FormEnterHref : DialogForm
	{
		private readonly TextBox text;
		private readonly TextBox link;

		public FormEnterHref(string hrefText, string hrefLink)
			: base(R.InsertLink, 400, 100)
		{
			text = Field(R.Text, new TextBox { Text = hrefText });
			link = Field(R.Link, new TextBox { Text = hrefLink });
			AddOkCancel(DialogResult.Yes);
		}

		public string HrefText => text.Text;
		public string HrefLink => link.Text;
	}
}

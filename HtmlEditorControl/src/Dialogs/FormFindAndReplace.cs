/*
 * Builds the find dialog, and when replace is true the replace dialog too. Each button calls a
 * delegate from the caller with the field text and the match-case state read at click time.
 */
using System;
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	/// <summary>
	/// Find and replace; the buttons call the editor's delegates, Close calls reset.
	/// </summary>
	public class FormFindAndReplace : DialogForm
	{
		public FormFindAndReplace(string findText, Action reset, Action<string, bool> findNext,
			Action<string, string, bool> replaceOne, Action<string, string, bool> replaceAll, bool replace)
			: base(R.FindAndReplace, 380, replace ? 130 : 100)
		{
			var find = Field(R.FindWhat, new TextBox { Text = findText });
			// replaceWith stays null without replace; only the replace buttons' lambdas read it,
			// and those buttons are added only in that case.
			var replaceWith = replace ? Field(R.ReplaceWith, new TextBox()) : null;
			var matchCase = Check(R.MatchCase);
			CancelButton = AddButton(R.Close, DialogResult.Cancel, (s, e) => reset());
			if (replace)
			{
				AddButton(R.ReplaceAll, DialogResult.None, (s, e) => replaceAll(find.Text, replaceWith.Text, matchCase.Checked));
				AddButton(R.Replace, DialogResult.None, (s, e) => replaceOne(find.Text, replaceWith.Text, matchCase.Checked));
			}
			AcceptButton = AddButton(R.FindNext, DialogResult.None, (s, e) => findNext(find.Text, matchCase.Checked));
		}
	}
}

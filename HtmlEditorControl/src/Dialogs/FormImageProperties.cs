/*
 * Collects a target width and height, each with 100000 passed as the field's limit, plus two
 * resize flags. Keep-proportions starts checked and can only be read back.
 */
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	public class FormImageProperties : DialogForm
	{
		private readonly NumericUpDown width;
		private readonly NumericUpDown height;
		private readonly CheckBox proportions;
		private readonly CheckBox enlarge;

		public FormImageProperties()
			: base(R.ImageProperties, 300, 160)
		{
			width = Number(R.Width, 100000);
			height = Number(R.Height, 100000);
			proportions = Check(R.KeepProportions);
			proportions.Checked = true;
			enlarge = Check(R.EnlargeSmallerImages);
			AddOkCancel(DialogResult.OK);
		}

		public int ImageWidth
		{
			get { return (int)width.Value; }
			// NumericUpDown.Value throws if the value lies outside the field's range.
			set { width.Value = value; }
		}

		public int ImageHeight
		{
			get { return (int)height.Value; }
			set { height.Value = value; }
		}

		public bool PreserveProportions => proportions.Checked;

		public bool EnlargeSmaller
		{
			get { return enlarge.Checked; }
			set { enlarge.Checked = value; }
		}
	}
}

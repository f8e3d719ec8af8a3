using System;
using System.Drawing;
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	/// <summary>
	/// Layout of the editor's dialogs: labelled fields in two columns above a row of buttons.
	/// </summary>
	public class DialogForm : Form
	{
		private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
		private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };

		protected DialogForm(string caption, int width, int height)
		{
			Text = caption;
			ClientSize = new Size(width, height);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			fields.ColumnStyles.Add(new ColumnStyle());
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Controls.Add(fields);
			Controls.Add(buttons);
		}

		/// <summary>
		/// Puts the control in place of the fields, filling the space above the buttons.
		/// </summary>
		protected T Fill<T>(T control) where T : Control
		{
			Controls.Remove(fields);
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
			control.BringToFront();
			return control;
		}

		/// <summary>
		/// Adds a row: the label, then the control filling the second column.
		/// </summary>
		protected T Field<T>(string label, T control) where T : Control
		{
			control.Dock = DockStyle.Fill;
			fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			fields.Controls.Add(control);
			return control;
		}

		protected CheckBox Check(string text)
		{
			return Field("", new CheckBox { Text = text });
		}

		/// <summary>
		/// A list of fixed choices whose index is the value of an enum.
		/// </summary>
		protected ComboBox Choice(string label, params string[] items)
		{
			var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			combo.Items.AddRange(items);
			return Field(label, combo);
		}

		protected NumericUpDown Number(string label, int maximum)
		{
			return Field(label, new NumericUpDown { Maximum = maximum });
		}

		/// <summary>
		/// Buttons are placed from the right, in the order added.
		/// </summary>
		protected Button AddButton(string text, DialogResult result, EventHandler click = null)
		{
			var button = new Button { Text = text, DialogResult = result, AutoSize = true };
			button.Click += click;
			buttons.Controls.Add(button);
			return button;
		}

		protected void AddOkCancel(DialogResult ok)
		{
			CancelButton = AddButton(R.Cancel, DialogResult.Cancel);
			AcceptButton = AddButton(R.OK, ok);
		}
	}
}

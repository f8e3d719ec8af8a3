using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using R = HtmlEditorControl.Resources.htmleditorcontrol_base;

namespace HtmlEditorControl
{
	/// <summary>
	/// A grid of symbols in the given font; Insert or a double-click raises SymbolSelected and
	/// leaves the window open.
	/// </summary>
	public class FormInsertSymbol : DialogForm
	{
		// First and last character of each block: Latin, punctuation, currency, letterlike, arrows
		// to technical, geometric shapes to dingbats.
		private static readonly int[] blocks = { 0x21, 0x7E, 0xA1, 0x24F, 0x2010, 0x205E, 0x20A0, 0x20BF, 0x2100, 0x214F, 0x2190, 0x23FF, 0x25A0, 0x27BF };
		private const int columns = 16;
		private readonly DataGridView grid;

		public class SymbolSelectedEventArgs : EventArgs
		{
			public string SelectedSymbol { get; }

			public SymbolSelectedEventArgs(string selectedSymbol)
			{
				SelectedSymbol = selectedSymbol;
			}
		}

		public event EventHandler<SymbolSelectedEventArgs> SymbolSelected;

		public FontFamily FontFamily { get; }

		public FormInsertSymbol(FontFamily fontFamily)
			: base(R.InsertSymbol, 560, 420)
		{
			FontFamily = fontFamily;
			grid = Fill(new DataGridView
			{
				Font = new Font(fontFamily, 14),
				ColumnCount = columns,
				RowTemplate = { Height = 32 },
				ReadOnly = true,
				MultiSelect = false,
				AllowUserToAddRows = false,
				RowHeadersVisible = false,
				ColumnHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
			});
			var symbols = new List<string>();
			for (int i = 0; i < blocks.Length; i += 2)
			{
				for (int c = blocks[i]; c <= blocks[i + 1]; c++)
				{
					// Leaves out separators, controls, format marks and unassigned points.
					var category = char.GetUnicodeCategory((char)c);
					if (category < UnicodeCategory.SpaceSeparator || category > UnicodeCategory.PrivateUse && category != UnicodeCategory.OtherNotAssigned)
						symbols.Add(((char)c).ToString());
				}
			}
			for (int i = 0; i < symbols.Count; i += columns)
				grid.Rows.Add(symbols.Skip(i).Take(columns).ToArray());
			grid.CellDoubleClick += (s, e) => selectSymbol();
			AcceptButton = AddButton(R.Insert, DialogResult.None, (s, e) => selectSymbol());
		}

		private void selectSymbol()
		{
			if (grid.CurrentCell?.Value is string symbol)
				SymbolSelected?.Invoke(this, new SymbolSelectedEventArgs(symbol));
		}

		/// <summary>
		/// Brings the window back from the task bar and to the front.
		/// </summary>
		public void Restore()
		{
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
		}
	}
}

// Table functions of the editor page: rows and columns at the caret, and the column resize bars.

// The table whose resize bars are shown, and the bars.
var barTable = null, bars = [];

// The table holding the selection, or null.
function getTable()
{
	return getSelectionParentElement().closest('table');
}

function currentCell()
{
	return getSelectionParentElement().closest('td,th');
}

function newCell(row, index)
{
	row.insertCell(index).innerHTML = '<br>';
}

// Gives the table the number of rows and columns, adding or removing them at the end.
function editTableRowColumns(table, rows, cols)
{
	while (table.rows.length > rows)
		table.deleteRow(-1);
	while (table.rows.length < rows)
		table.insertRow(-1);
	for (var r = 0; r < rows; r++)
	{
		var row = table.rows[r];
		while (row.cells.length > cols)
			row.deleteCell(-1);
		while (row.cells.length < cols)
			newCell(row, -1);
	}
	modified();
}

// Inserts a row below the caret's row.
function insertTableRow()
{
	var cell = currentCell();
	if (!cell)
		return;
	var row = cell.parentNode, added = row.parentNode.insertRow(row.sectionRowIndex + 1);
	for (var i = 0; i < row.cells.length; i++)
		newCell(added, -1);
	modified();
}

// Deletes the caret's row, and the table with its last row.
function deleteTableRow()
{
	var cell = currentCell();
	if (!cell)
		return;
	var table = cell.closest('table');
	cell.parentNode.remove();
	if (!table.rows.length)
		table.remove();
	modified();
}

// Inserts a column right of the caret's column.
function insertTableColumn()
{
	var cell = currentCell();
	if (!cell)
		return;
	var index = cell.cellIndex + 1, rows = cell.closest('table').rows;
	for (var r = 0; r < rows.length; r++)
		newCell(rows[r], Math.min(index, rows[r].cells.length));
	modified();
}

// Deletes the caret's column, and the table with its last column.
function deleteTableColumn()
{
	var cell = currentCell();
	if (!cell)
		return;
	var index = cell.cellIndex, table = cell.closest('table'), rows = table.rows;
	for (var r = 0; r < rows.length; r++)
		if (rows[r].cells[index])
			rows[r].deleteCell(index);
	if (!rows[0].cells.length)
		table.remove();
	modified();
}

// Replaces the bars by bars over the right borders of the table's columns (none for null).
function showBars(table)
{
	bars.forEach(function (bar) { bar.remove(); });
	bars = [];
	barTable = table;
	if (!table)
		return;
	var rect = table.getBoundingClientRect(), cells = table.rows[0].cells;
	for (var i = 0; i < cells.length; i++)
	{
		var bar = overlay(cells[i].getBoundingClientRect().right - 3, rect.top, 6, rect.height, 'cursor:col-resize');
		bar.cell = cells[i];
		bar.onmousedown = startBarDrag;
		bars.push(bar);
	}
}

// Drags a bar; on release the bar's column gets the new width.
function startBarDrag(e)
{
	e.preventDefault();
	e.stopPropagation();
	var bar = this, table = barTable, index = bar.cell.cellIndex, x = e.clientX, left = parseFloat(bar.style.left);
	var width = parseFloat(getComputedStyle(bar.cell).width);
	bar.classList.add('resize_bar_dragging');
	drag =
	{
		move: function (e)
		{
			bar.style.left = left + e.clientX - x + 'px';
		},
		end: function (e)
		{
			for (var r = 0; r < table.rows.length; r++)
				if (table.rows[r].cells[index])
					table.rows[r].cells[index].style.width = Math.max(1, width + e.clientX - x) + 'px';
			showBars(table);
			modified();
		}
	};
}

// Shows the bars of the table under the mouse.
function tableMouseMove(target)
{
	var table = target.closest('table');
	if (table != barTable && !target.classList.contains(RESIZE_BAR_CLASS))
		showBars(table);
}

// Removes every resize bar and the image's resize rectangle.
function clearBars()
{
	var list = document.querySelectorAll('.' + RESIZE_BAR_CLASS);
	for (var i = 0; i < list.length; i++)
		list[i].remove();
	bars = [];
	barTable = null;
	removeRect();
}

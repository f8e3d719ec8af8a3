// Image functions of the editor page: the selected image, its size and its resize rectangle.

// The frame and the corner handles around the selected image.
var rectParts = [];

// The selected image, or the image that the selection holds alone, or null.
function getImage()
{
	if (selectedElm && selectedElm.isConnected)
		return selectedElm;
	if (!selection.rangeCount)
		return null;
	var range = selection.getRangeAt(0), node = range.startContainer.childNodes[range.startOffset];
	return node && node.tagName == 'IMG' && range.endContainer == range.startContainer && range.endOffset == range.startOffset + 1 ? node : null;
}

// Selects the image and gives it the resize rectangle; the selection colour is hidden meanwhile.
function selectImage(img)
{
	var range = document.createRange();
	range.selectNode(img);
	selection.removeAllRanges();
	selection.addRange(range);
	selectedElm = img;
	if (!document.getElementById(transparentSelectionStyleName))
	{
		var style = document.createElement('style');
		style.id = transparentSelectionStyleName;
		style.textContent = '::selection { background: transparent }';
		document.head.appendChild(style);
	}
	placeRect();
}

function removeParts()
{
	rectParts.forEach(function (part) { part.remove(); });
	rectParts = [];
}

function placeRect()
{
	removeParts();
	var rect = selectedElm.getBoundingClientRect();
	rectParts.push(overlay(rect.left - 1, rect.top - 1, rect.width, rect.height, 'border:1px dashed black;pointer-events:none'));
	[[-1, -1], [1, -1], [-1, 1], [1, 1]].forEach(function (corner)
	{
		var handle = overlay((corner[0] < 0 ? rect.left : rect.right) - 4, (corner[1] < 0 ? rect.top : rect.bottom) - 4, 8, 8,
			'background:black;cursor:' + (corner[0] == corner[1] ? 'nwse' : 'nesw') + '-resize');
		handle.onmousedown = function (e)
		{
			startImageDrag(e, corner[0]);
		};
		rectParts.push(handle);
	});
}

// Drags a corner handle: the image's width follows the mouse, its height keeps the proportions.
function startImageDrag(e, side)
{
	e.preventDefault();
	e.stopPropagation();
	var img = selectedElm, width = img.width, height = img.height, x = e.clientX;
	drag =
	{
		move: function (e)
		{
			var newWidth = Math.max(1, width + side * (e.clientX - x));
			img.width = newWidth;
			img.height = Math.round(height * newWidth / width);
			placeRect();
		},
		end: modified
	};
}

function removeRect()
{
	removeParts();
	selectedElm = null;
	var style = document.getElementById(transparentSelectionStyleName);
	if (style)
		style.remove();
}

// Puts the resize rectangle of the selected image, or the bars of the shown table, in place.
function updateResizeRect(elm)
{
	if (elm && elm == selectedElm)
	{
		placeRect();
		elm.onload = function ()
		{
			updateResizeRect(this);
		};
	}
	else if (!elm || elm == barTable)
		showBars(elm);
}

// Sets the size (-1, -1: the natural size); proportions are kept and small images enlarged unless false is passed.
function setImageSize(img, width, height, keepProportions, enlargeSmaller)
{
	img.style.width = img.style.height = '';
	if (width < 0 && height < 0)
	{
		img.removeAttribute('width');
		img.removeAttribute('height');
	}
	else
	{
		var naturalWidth = img.naturalWidth, naturalHeight = img.naturalHeight;
		if (keepProportions !== false)
		{
			var scale = Math.min(width / naturalWidth, height / naturalHeight);
			width = naturalWidth * scale;
			height = naturalHeight * scale;
		}
		if (enlargeSmaller === false)
		{
			width = Math.min(width, naturalWidth);
			height = Math.min(height, naturalHeight);
		}
		img.width = Math.round(width);
		img.height = Math.round(height);
	}
	updateResizeRect(img);
	modified();
}

// Editor page functions: events, formatting, lists, links, direction and colours.

// Set by the editor after the scripts.
var allowModify = false, allowLinksDetect = false, capitalizeFirstLetter = false;
var transparentSelectionStyleName, dragDropSelectionId, RESIZE_BAR_CLASS, regex;
// Read by the editor.
var selection = document.getSelection(), selectedElm = null, resetResizeRectOnSelectionChange = false;
// The running mouse drag ({ move, end }), and the toggles made at the caret commandCaret.
var drag = null, commands = {}, commandCaret = null;
var BLOCKS = 'p,div,li,td,th,h1,h2,h3,h4,h5,h6,blockquote,pre';

// Calls a function that the editor registered.
function callback(name, arg)
{
	if (typeof(window[name]) === 'function')
		window[name](arg);
}

function modified()
{
	if (allowModify)
		callback('textModified');
}

function assignEvents()
{
	document.onselectionchange = function ()
	{
		if (selectedElm && (resetResizeRectOnSelectionChange || !selection.containsNode(selectedElm)))
			removeRect();
		resetResizeRectOnSelectionChange = false;
		callback('selectionChange');
	};
	document.oninput = modified;
	document.onkeydown = keyDown;
	document.onmousedown = function (e)
	{
		if (e.target.tagName == 'IMG' && document.body.contains(e.target))
		{
			e.preventDefault();
			selectImage(e.target);
		}
		else
			removeRect();
	};
	document.onmousemove = function (e)
	{
		if (drag)
			drag.move(e);
		else
			tableMouseMove(e.target);
	};
	document.onmouseup = function (e)
	{
		if (drag)
			drag.end(e);
		drag = null;
		callback('mouseUp');
	};
	window.onscroll = function ()
	{
		callback('windowScroll');
	};
	setLinksCallbacks();
}

function setLinksCallbacks()
{
	var links = document.body.getElementsByTagName('a');
	for (var i = 0; i < links.length; i++)
		setEventsToLink(links[i]);
}

function setEventsToLink(anchor)
{
	anchor.onmouseenter = function () { callback('linkMouseEnter', this); };
	anchor.onmouseleave = function () { callback('linkMouseLeave', this); };
	anchor.onclick = function () { callback('linkClick', this); };
}

// A positioned element over the page (outside the body), in viewport coordinates.
function overlay(x, y, width, height, css)
{
	var elm = document.createElement('div');
	elm.className = RESIZE_BAR_CLASS;
	elm.style.cssText = 'position:absolute;z-index:1000;left:' + (x + scrollX) + 'px;top:' + (y + scrollY) + 'px;width:' +
		width + 'px;height:' + height + 'px;' + css;
	document.documentElement.appendChild(elm);
	return elm;
}

// Link detection on space and Enter, capitalization of a sentence's first letter.
function keyDown(e)
{
	if (!selection.rangeCount || !selection.isCollapsed)
		return;
	if (e.key == ' ' || e.key == 'Enter')
	{
		if (allowLinksDetect)
			detectLink();
	}
	else if (capitalizeFirstLetter && e.key.length == 1 && e.key != e.key.toUpperCase() && !e.ctrlKey && !e.altKey && !e.metaKey)
	{
		var range = selection.getRangeAt(0).cloneRange();
		range.setStart(blockOf(range.startContainer), 0);
		if (/(^\s*|[.!?]\s+)$/.test(range.toString()))
		{
			e.preventDefault();
			document.execCommand('insertText', false, e.key.toUpperCase());
		}
	}
}

// Makes the word before the caret a link when it matches regex.
function detectLink()
{
	var range = selection.getRangeAt(0), node = range.startContainer, offset = range.startOffset;
	if (node.nodeType != Node.TEXT_NODE || node.parentNode.closest('a'))
		return;
	var word = node.data.substring(0, offset).match(/\S+$/);
	if (!word || !regex.test(word[0]))
		return;
	range = document.createRange();
	range.setStart(node, offset - word[0].length);
	range.setEnd(node, offset);
	selection.removeAllRanges();
	selection.addRange(range);
	document.execCommand('createLink', false, (/^www\./i.test(word[0]) ? 'http://' : '') + word[0]);
	var anchor = getLink(false);
	if (anchor)
		setEventsToLink(anchor);
	selection.collapseToEnd();
}

function blockOf(node)
{
	return (node.nodeType == Node.ELEMENT_NODE ? node : node.parentNode).closest(BLOCKS) || document.body;
}

// The element holding the whole selection (the body without a selection).
function getSelectionParentElement()
{
	if (!selection.rangeCount)
		return document.body;
	var node = selection.getRangeAt(0).commonAncestorContainer;
	return node.nodeType == Node.ELEMENT_NODE ? node : node.parentNode;
}

function scrollToSelectionElement()
{
	removeRect();
	getSelectionParentElement().scrollIntoViewIfNeeded();
}

// Removes the characters in chars from both ends of str.
function trim(str, chars)
{
	var start = 0, end = str.length;
	while (start < end && chars.indexOf(str[start]) >= 0)
		start++;
	while (end > start && chars.indexOf(str[end - 1]) >= 0)
		end--;
	return str.substring(start, end);
}

function getAlignment()
{
	var names = ['justifyCenter', 'justifyRight', 'justifyFull'];
	for (var i = 0; i < names.length; i++)
		if (document.queryCommandState(names[i]))
			return names[i];
	return 'justifyLeft';
}

function sameCaret()
{
	return commandCaret && selection.isCollapsed && selection.anchorNode == commandCaret[0] && selection.anchorOffset == commandCaret[1];
}

// Runs a command; a toggle at a collapsed caret that queryCommandState does not show is counted.
function execCommandText(cmd, value)
{
	var state = document.queryCommandState(cmd);
	document.execCommand(cmd, false, value);
	if (selection.rangeCount && selection.isCollapsed && document.queryCommandState(cmd) == state)
	{
		if (!sameCaret())
			commands = {};
		commands[cmd] = (commands[cmd] || 0) + 1;
		commandCaret = [selection.anchorNode, selection.anchorOffset];
	}
}

// The toggles of cmd counted at the caret; they are dropped once the caret moves.
function countCommands(cmd)
{
	if (!sameCaret())
		commands = {};
	return commands[cmd] || 0;
}

function removeFormatting()
{
	document.execCommand('removeFormat', false, null);
	commands = {};
}

// Applies the exact size (unit 'pt' or 'px') to the selected text.
function setFontSize(htmlSize, realSize, unit)
{
	if (!selection.rangeCount || selection.isCollapsed)
	{
		document.execCommand('fontSize', false, htmlSize);
		return;
	}
	// Size 7 gives every selected part a font element, which then gets the exact size.
	document.execCommand('fontSize', false, 7);
	var range = selection.getRangeAt(0), fonts = document.body.querySelectorAll('font[size]');
	for (var i = 0; i < fonts.length; i++)
		if (range.intersectsNode(fonts[i]))
		{
			fonts[i].removeAttribute('size');
			fonts[i].style.fontSize = realSize + unit;
		}
}

// The list-style-type of the list at the selection, or null.
function getListType()
{
	var list = getSelectionParentElement().closest('ol,ul');
	return list ? getComputedStyle(list).listStyleType : null;
}

// Makes a list of the type, changes the type of the list, or removes a list of the same type.
function insertList(tag, cmd, type)
{
	var list = getSelectionParentElement().closest('ol,ul');
	if (!list || list.tagName != tag || getListType() == type)
		document.execCommand(cmd, false, null);
	else
		modified();
	list = getSelectionParentElement().closest('ol,ul');
	if (list && list.tagName == tag && type)
		list.style.listStyleType = type;
}

function insertOrderedList(type)
{
	insertList('OL', 'insertOrderedList', type);
}

function insertUnorderedList(type)
{
	insertList('UL', 'insertUnorderedList', type);
}

// Sets dir on the selected block; text directly in the body gets a block first.
function setDir(dir)
{
	var block = document.body;
	if (selection.rangeCount)
	{
		block = blockOf(selection.getRangeAt(0).startContainer);
		if (block == document.body)
		{
			document.execCommand('formatBlock', false, 'div');
			block = blockOf(selection.getRangeAt(0).startContainer);
		}
	}
	block.dir = dir;
	modified();
}

function formatLtr()
{
	setDir('ltr');
}

function formatRtl()
{
	setDir('rtl');
}

function getDir()
{
	var elm = getSelectionParentElement().closest('[dir]');
	return elm ? elm.dir.toLowerCase() : '';
}

function isLtr()
{
	return getDir() == 'ltr';
}

function isRtl()
{
	return getDir() == 'rtl';
}

// The anchor at or in the selection; with select, the selection becomes the anchor's content.
function getLink(select)
{
	if (!selection.rangeCount)
		return null;
	var range = selection.getRangeAt(0), anchor = getSelectionParentElement().closest('a');
	var links = document.body.getElementsByTagName('a');
	for (var i = 0; !anchor && i < links.length; i++)
		if (range.intersectsNode(links[i]))
			anchor = links[i];
	if (anchor && select)
	{
		range = document.createRange();
		range.selectNodeContents(anchor);
		selection.removeAllRanges();
		selection.addRange(range);
	}
	return anchor;
}

// True when the selection holds all of the element's content.
function isFullySelected(elm)
{
	if (!selection.rangeCount || selection.isCollapsed)
		return false;
	var range = selection.getRangeAt(0), before = document.createRange(), after = document.createRange();
	before.setStart(elm, 0);
	before.setEnd(range.startContainer, range.startOffset);
	after.setStart(range.endContainer, range.endOffset);
	after.setEnd(elm, elm.childNodes.length);
	return before.toString() == '' && after.toString() == '';
}

// Removes the link at the caret, or the links in the selection.
function removeLink()
{
	if (selection.isCollapsed)
		getLink(true);
	document.execCommand('unlink', false, null);
}

// Shows a caret marker (id dragDropSelectionId) where a drop at x, y would go.
function showDragCaretOnPosition(x, y)
{
	var marker = document.getElementById(dragDropSelectionId);
	if (marker)
		marker.remove();
	var range = document.caretRangeFromPoint(x, y);
	if (!range || !document.body.contains(range.startContainer))
		return;
	var rect = range.getClientRects()[0] || blockOf(range.startContainer).getBoundingClientRect();
	overlay(rect.left, rect.top, 1, rect.height || 16, 'background:black').id = dragDropSelectionId;
}

// [r, g, b] or [r, g, b, a] of any CSS colour.
function ColorToColorArray(color)
{
	var elm = document.createElement('i');
	elm.style.color = color;
	document.documentElement.appendChild(elm);
	var computed = getComputedStyle(elm).color;
	elm.remove();
	return computed.match(/[\d.]+/g).map(Number);
}

function ColorArraysEqual(a, b)
{
	for (var i = 0; i < 4; i++)
		if ((i < a.length ? a[i] : 1) != (i < b.length ? b[i] : 1))
			return false;
	return true;
}

assignEvents();
var isLoaded = true;

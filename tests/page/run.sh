#!/usr/bin/env bash
# Runs tests/page/page.html in headless Chromium with the page scripts injected as the editor does.
set -u
cd "$(dirname "$0")"
dir=$(mktemp -d)
src=../../HtmlEditorControl/src/HtmlEditorBrowser
{
	echo "$(cat ${src}_table.js) $(cat ${src}_main.js) $(cat ${src}_image.js) "
	cat <<'JS'
		transparentSelectionStyleName = 'transparentSelection';
		allowModify = false;
		dragDropSelectionId = 'dragDropSelection';
		tableDesignStyleName = 'tableDesignStyle';
		RESIZE_BAR_CLASS = 'table_resize_bar';
		regex = /^(https?:\/\/|ftp:\/\/|www\.|mailto:)\S+$/i;
		fontUnits = 'pt';
JS
} > "$dir/editor.js"
cp page.html "$dir/"
result=$(chromium --headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking \
	--disable-component-update --disable-sync --user-data-dir="$dir/profile" --virtual-time-budget=5000 \
	--dump-dom "file://$dir/page.html" 2>/dev/null | sed -n '/<pre id="result">/,/<\/pre>/p' | sed 's/<[^>]*>//g')
rm -rf "$dir"
if [ -z "$result" ]; then echo "no result from the page"; exit 1; fi
echo "$result"
echo "$result" | grep -q ' 0 failed$'

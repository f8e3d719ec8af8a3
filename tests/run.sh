#!/usr/bin/env bash
# Builds everything and runs all tests; needs an X display (run under xvfb-run).
set -e
cd "$(dirname "$0")/.."
bash build.sh
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Debug/net48/HtmlEditor.Tests.dll -parallel none -noshadow
bash tests/page/run.sh
# The examples: the ESENT one prints the caught error, the editor window is still up after 5 seconds.
mono examples/EsentExample/bin/Debug/net48/EsentExample.exe | grep -x "The record was not found. (error -1601)"
timeout 5 mono examples/HtmlEditorExample/bin/Debug/net48/HtmlEditorExample.exe || [ $? = 124 ]

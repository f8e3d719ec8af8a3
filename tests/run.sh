#!/usr/bin/env bash
# Builds everything and runs all tests; needs an X display (run under xvfb-run).
set -e
cd "$(dirname "$0")/.."
bash build.sh
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Debug/net48/HtmlEditor.Tests.dll -parallel none -noshadow
bash tests/page/run.sh

#!/usr/bin/env bash
# Builds the solution, then the user32 replacement (stubs/user32) beside every WinApi.dll.
set -e
cd "$(dirname "$0")"
dotnet build HtmlEditor.slnx
for d in $(find . -name WinApi.dll -path '*/bin/*' -exec dirname {} \;); do
  gcc -shared -fPIC -O2 -o "$d/libuser32.so" stubs/user32/user32.c -lX11
done

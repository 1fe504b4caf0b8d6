#!/bin/sh
# Builds the patcher_lib stand-in (patcher_lib.c) into <output folder>/patcher_lib.dll, the file name
# Mono probes for [DllImport("patcher_lib.dll")]; it is an ELF shared object despite the .dll suffix.
set -e
mkdir -p "$1"
gcc -shared -fPIC -O2 -o "$1/patcher_lib.dll" "$(dirname "$0")/patcher_lib.c"

#!/bin/sh
# Builds the modem-line stand-in for pseudo-terminals (see ptyshim.c) to libptyshim.so next to
# this script. Run before the tests; the test process must start with
# LD_PRELOAD=<this folder>/libptyshim.so.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libptyshim.so ptyshim.c -ldl

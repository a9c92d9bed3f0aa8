#!/bin/bash
# Builds the stand-ins into FOLDER, beside Middleware.exe: bash stubs/build.sh FOLDER
set -e
mkdir -p "$1"
gcc -shared -fPIC -o "$1/libkernel32.so" "$(dirname "$0")/stubs.c"
gcc -o "$1/ZenneVioMusicPlayer.exe" "$(dirname "$0")/stubs.c"
cp "$1/libkernel32.so" "$1/libwtsapi32.so"
cp "$1/ZenneVioMusicPlayer.exe" "$1/UpdateTool.exe"
